/*
 * Draws an animated overlay, built in code, on top of the game's LoadingUI and decides whether the
 * current load should use it. Show attaches this component to the LoadingUI object on first use
 * and builds the hierarchy once in EnsureBuilt. It blanks the three stock loading graphics and
 * moves the overlay, then the level texts, to the front; Hide deactivates it. While active, Update
 * animates everything with unscaled time and turns the overlay off once OwnsCurrentLoading returns
 * false. Two static fields shared by all instances record whether the overlay is showing and a
 * realtime deadline until which loading still counts as owned.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Alranix.REPO.Repo64
{
    internal sealed class Repo64LoadingScreen : MonoBehaviour
    {
        /// <summary>
        /// Counts used only in EnsureBuilt; Update walks whatever the lists hold.
        /// </summary>
        private const int StarCount = 48;
        private const int BarCount = 10;
        private static readonly Color BackgroundA = new Color(0.015f, 0.012f, 0.04f, 1f);
        private static readonly Color BackgroundB = new Color(0.06f, 0.025f, 0.11f, 1f);
        private static readonly Color Gold = new Color(1f, 0.72f, 0.18f, 0.75f);
        private static readonly Color Cyan = new Color(0.10f, 0.85f, 1f, 0.65f);
        private static readonly Color Magenta = new Color(1f, 0.18f, 0.75f, 0.55f);
        /// <summary>
        /// Static, so every instance and OwnsCurrentLoading see the same flag: set by ShowInternal,
        /// cleared by HideInternal or by Update.
        /// </summary>
        private static bool _repo64LoadingActive;
        /// <summary>
        /// Deadline in seconds since startup during which OwnsCurrentLoading returns true even with
        /// no overlay showing; a hide at t = 100 keeps ownership until t = 101.5.
        /// </summary>
        private static float _muteUntilRealtime;
        private GameObject? _root;
        private Image? _background;
        private Image? _ringA;
        private Image? _ringB;
        private Image? _ringC;
        private RectTransform? _ringARect;
        private RectTransform? _ringBRect;
        private RectTransform? _ringCRect;
        private RectTransform? _coreRect;
        private Image? _core;
        /// <summary>
        /// Unscaled seconds since the last ShowInternal, driving every animation, so motion
        /// continues even when the game's time scale is zero.
        /// </summary>
        private float _time;
        private readonly List<RectTransform> _stars = new List<RectTransform>();
        private readonly List<RectTransform> _bars = new List<RectTransform>();

        /// <summary>
        /// Reuses the component already on the LoadingUI object and adds one only the first time,
        /// so the overlay is built at most once per LoadingUI. A null ui does nothing.
        /// </summary>
        public static void Show(LoadingUI? ui)
        {
            if (ui == null)
            {
                return;
            }

            Repo64LoadingScreen screen = ui.GetComponent<Repo64LoadingScreen>();
            if (screen == null)
            {
                screen = ui.gameObject.AddComponent<Repo64LoadingScreen>();
            }

            screen.ShowInternal(ui);
        }

        /// <summary>
        /// Does nothing when no component has been added yet, so Hide before any Show has no
        /// effect.
        /// </summary>
        public static void Hide(LoadingUI? ui)
        {
            if (ui == null)
            {
                return;
            }

            Repo64LoadingScreen screen = ui.GetComponent<Repo64LoadingScreen>();
            if (screen != null)
            {
                screen.HideInternal();
            }
        }

        /// <summary>
        /// True while the overlay is showing or the mute window is open; otherwise it takes the
        /// level from LevelGenerator, falls back to RunManager's current level, and leaves the
        /// decision to Repo64Plugin.IsHubLevel. Both singletons may be absent, leaving level null.
        /// </summary>
        public static bool OwnsCurrentLoading()
        {
            if (_repo64LoadingActive || Time.realtimeSinceStartup < _muteUntilRealtime)
            {
                return true;
            }

            Level? level = null;
            if (LevelGenerator.Instance)
            {
                level = LevelGenerator.Instance.Level;
            }
            // Unity's bool conversion also treats a destroyed Level as missing, so that case falls
            // through to RunManager too.
            if (!level && RunManager.instance)
            {
                level = RunManager.instance.levelCurrent;
            }

            return Repo64Plugin.IsHubLevel(level);
        }

        private void ShowInternal(LoadingUI ui)
        {
            EnsureBuilt(ui.transform);
            // The stock graphics are blanked on every show, not only on the first build.
            ClearGraphic(ui.loadingGraphic01);
            ClearGraphic(ui.loadingGraphic02);
            ClearGraphic(ui.loadingGraphic03);
            _time = 0f;
            _repo64LoadingActive = true;
            _muteUntilRealtime = Time.realtimeSinceStartup + 18f;
            // _root cannot be null here because EnsureBuilt has just run.
            _root!.SetActive(true);
            PlaceLoadingLayers(ui);
        }

        private void HideInternal()
        {
            _repo64LoadingActive = false;
            _muteUntilRealtime = Time.realtimeSinceStartup + 1.5f;
            if (_root != null)
            {
                _root.SetActive(false);
            }
        }

        /// <summary>
        /// Runs only while the overlay is active. The ownership check comes first, so once it fails
        /// the overlay is hidden and this frame's animation is skipped.
        /// </summary>
        private void Update()
        {
            if (_root == null || !_root.activeSelf)
            {
                return;
            }

            if (!OwnsCurrentLoading())
            {
                _repo64LoadingActive = false;
                _root.SetActive(false);
                return;
            }

            _time += Time.unscaledDeltaTime;
            // pulse swings between 0 and 1 with a period of about 2.6 s; at _time = 0 it is 0.5,
            // halfway between the two colours.
            float pulse = 0.5f + Mathf.Sin(_time * 2.4f) * 0.5f;
            _background!.color = Color.Lerp(BackgroundA, BackgroundB, pulse);
            // Rings spin at 36, −58 and 92 degrees per second, the middle one the other way; after
            // 2 s ring A stands at 72 degrees.
            _ringARect!.localRotation = Quaternion.Euler(0f, 0f, _time * 36f);
            _ringBRect!.localRotation = Quaternion.Euler(0f, 0f, -_time * 58f);
            _ringCRect!.localRotation = Quaternion.Euler(0f, 0f, _time * 92f);
            // Core scale stays between 0.82 and 0.98.
            float coreScale = 0.9f + Mathf.Sin(_time * 5.8f) * 0.08f;
            _coreRect!.localScale = new Vector3(coreScale, coreScale, 1f);
            _core!.color = Color.Lerp(Cyan, Gold, pulse);

            for (int i = 0; i < _stars.Count; i++)
            {
                RectTransform star = _stars[i];
                Vector2 position = star.anchoredPosition;
                // Each spark falls at one of seven speeds, 24 to 78 units per second, chosen by i
                // % 7; spark 3 falls at 24 + 27 = 51. Below −420 it jumps back to 420, so sparks
                // wrap vertically.
                position.y -= Time.unscaledDeltaTime * (24f + (i % 7) * 9f);
                if (position.y < -420f)
                {
                    position.y = 420f;
                }
                star.anchoredPosition = position;
                // Adding i to the phase puts neighbouring sparks out of step; scale stays between
                // 0.45 and 0.95.
                float scale = 0.7f + Mathf.Sin(_time * 3f + i) * 0.25f;
                star.localScale = new Vector3(scale, scale, 1f);
            }

            for (int i = 0; i < _bars.Count; i++)
            {
                RectTransform bar = _bars[i];
                Vector2 position = bar.anchoredPosition;
                // Only x is overwritten, so each band keeps the height given in EnsureBuilt; band
                // i sways ±90 units at 0.7 + 0.05·i radians per second.
                position.x = Mathf.Sin(_time * (0.7f + i * 0.05f) + i) * 90f;
                bar.anchoredPosition = position;
            }
        }

        /// <summary>
        /// The overlay becomes the last sibling so it draws above the other LoadingUI children,
        /// then the level number, level name and stuck indicator are lifted above it again.
        /// </summary>
        private void PlaceLoadingLayers(LoadingUI ui)
        {
            if (_root == null || ui == null)
            {
                return;
            }

            _root.transform.SetAsLastSibling();
            if (ui.levelNumberText != null)
            {
                BringToFront(ui.levelNumberText.transform);
            }
            if (ui.levelNameText != null)
            {
                BringToFront(ui.levelNameText.transform);
            }
            if (ui.stuckTransform != null)
            {
                BringToFront(ui.stuckTransform);
            }
        }

        /// <summary>
        /// Lifts target above the overlay even when nested: it climbs to the ancestor sharing the
        /// overlay's parent, makes that ancestor last, then makes target last among its own
        /// siblings. If target is not under that parent, only the final step applies.
        /// </summary>
        private void BringToFront(Transform target)
        {
            if (target == null || _root == null)
            {
                return;
            }

            Transform parent = _root.transform.parent;
            Transform current = target;
            while (current.parent != null && current.parent != parent)
            {
                current = current.parent;
            }
            if (current.parent == parent)
            {
                current.SetAsLastSibling();
            }
            target.SetAsLastSibling();
        }

        /// <summary>
        /// Builds the hierarchy only once. Children draw in creation order, so the bands are behind
        /// the rings, the rings behind the core, and the sparks in front of all.
        /// </summary>
        private void EnsureBuilt(Transform parent)
        {
            if (_root != null)
            {
                return;
            }

            _root = CreateObject("Alranix Repo64 Loading", parent);
            Stretch(_root.GetComponent<RectTransform>());
            _background = _root.AddComponent<Image>();
            _background.raycastTarget = false;
            _background.color = BackgroundA;

            for (int i = 0; i < BarCount; i++)
            {
                // Colours cycle gold, cyan and magenta by i % 3, thickness alternates 12 and 5,
                // and bands sit 52 apart from y = −235, so band 9 is at 233.
                Image bar = CreateImage("Alranix Repo64 Band", _root.transform, i % 3 == 0 ? Gold : i % 3 == 1 ? Cyan : Magenta);
                RectTransform rect = bar.rectTransform;
                rect.anchorMin = new Vector2(0f, 0.5f);
                rect.anchorMax = new Vector2(1f, 0.5f);
                rect.pivot = new Vector2(0.5f, 0.5f);
                // The anchors span the full width, so a zero width delta makes each band exactly
                // as wide as the overlay.
                rect.sizeDelta = new Vector2(0f, i % 2 == 0 ? 12f : 5f);
                rect.anchoredPosition = new Vector2(0f, -235f + i * 52f);
                _bars.Add(rect);
            }

            // One sprite is shared by all three rings, which differ only in size and tint.
            Sprite ringSprite = CreateRingSprite();
            _ringA = CreateImage("Alranix Repo64 Ring A", _root.transform, Cyan);
            _ringB = CreateImage("Alranix Repo64 Ring B", _root.transform, Gold);
            _ringC = CreateImage("Alranix Repo64 Ring C", _root.transform, Magenta);
            _ringA.sprite = ringSprite;
            _ringB.sprite = ringSprite;
            _ringC.sprite = ringSprite;
            _ringARect = _ringA.rectTransform;
            _ringBRect = _ringB.rectTransform;
            _ringCRect = _ringC.rectTransform;
            Center(_ringARect, 360f);
            Center(_ringBRect, 250f);
            Center(_ringCRect, 150f);
            _core = CreateImage("Alranix Repo64 Core", _root.transform, Gold);
            _coreRect = _core.rectTransform;
            Center(_coreRect, 58f);

            for (int i = 0; i < StarCount; i++)
            {
                Image star = CreateImage("Alranix Repo64 Spark", _root.transform, i % 2 == 0 ? Gold : Cyan);
                RectTransform rect = star.rectTransform;
                rect.anchorMin = new Vector2(0.5f, 0.5f);
                rect.anchorMax = new Vector2(0.5f, 0.5f);
                rect.sizeDelta = new Vector2(i % 3 == 0 ? 5f : 3f, i % 3 == 0 ? 5f : 3f);
                // DeterministicRange gives the same start positions on every build; the y seed i *
                // 7 + 3 differs from the x seed, so x and y are not the same fraction of their
                // ranges.
                rect.anchoredPosition = new Vector2(DeterministicRange(i, -560f, 560f), DeterministicRange(i * 7 + 3, -400f, 400f));
                _stars.Add(rect);
            }

            // Stays inactive until ShowInternal turns it on.
            _root.SetActive(false);
        }

        private static GameObject CreateObject(string name, Transform? parent)
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer));
            // Passing false keeps the local layout relative to the new parent instead of
            // preserving world position.
            go.transform.SetParent(parent, false);
            return go;
        }

        private static Image CreateImage(string name, Transform? parent, Color color)
        {
            GameObject go = CreateObject(name, parent);
            Image image = go.AddComponent<Image>();
            // The images ignore raycasts, so they never block clicks on the UI beneath.
            image.raycastTarget = false;
            image.color = color;
            return image;
        }

        private static void Stretch(RectTransform rect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            rect.pivot = new Vector2(0.5f, 0.5f);
        }

        private static void Center(RectTransform rect, float size)
        {
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(size, size);
            rect.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Hides a stock graphic by removing its sprite and making it fully transparent, leaving
        /// its object active.
        /// </summary>
        private static void ClearGraphic(Image? image)
        {
            if (image == null)
            {
                return;
            }
            image.sprite = null;
            image.color = Color.clear;
        }

        /// <summary>
        /// Maps an integer seed to a repeatable value in [min, max]. The seed is scrambled by
        /// multiplies, shifts and xors in unchecked uint arithmetic, so overflow wraps, and the low
        /// 16 bits give a fraction from 0 to 1. With 32767/65535 ≈ 0.5, a range of −560 to 560
        /// gives about 0.
        /// </summary>
        private static float DeterministicRange(int seed, float min, float max)
        {
            unchecked
            {
                uint x = (uint)(seed * 747796405 + 2891336453);
                x = ((x >> (int)((x >> 28) + 4)) ^ x) * 277803737u;
                x = (x >> 22) ^ x;
                return Mathf.Lerp(min, max, (x & 65535u) / 65535f);
            }
        }

        /// <summary>
        /// Draws a 128-pixel white ring between radii 45 and 52, cut into dashes: a pixel is kept
        /// when it lies in the ring and either x % 17 &lt; 9 or y % 19 &lt; 11. Point filtering
        /// keeps the dash edges hard when scaled.
        /// </summary>
        private static Sprite CreateRingSprite()
        {
            const int size = 128;
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Point;
            // A centre at 63.5 lies between the two middle pixels, so the ring is symmetric on an
            // even-sized texture.
            Vector2 center = new Vector2(size * 0.5f - 0.5f, size * 0.5f - 0.5f);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float distance = Vector2.Distance(new Vector2(x, y), center);
                    bool ring = distance > 45f && distance < 52f;
                    bool segment = (x % 17) < 9 || (y % 19) < 11;
                    texture.SetPixel(x, y, ring && segment ? Color.white : Color.clear);
                }
            }
            // Passing true uploads the pixels and drops the CPU copy, so the texture can no longer
            // be read or written from script.
            texture.Apply(false, true);
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
