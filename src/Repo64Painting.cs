/*
 * Builds and animates one wall painting, with a gold frame, scrolling glowing canvas, tinted
 * light, nameplate and vote label as children of an object whose local +Z faces into the hall.
 * Create sets LevelIndex before Build, because Build uses it for the texture and palette. Each
 * frame Update animates the canvas and, unless MarkClaimed was called or a cooldown runs, reports
 * a vote to Repo64Runtime.Instance when the player stands in front.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Alranix.REPO.Repo64
{
    /// <summary>
    /// One painting on the wall: a framed portal-art canvas with a gold nameplate above it
    /// and a vote counter below. Whole-player proximity casts the vote.
    /// </summary>
    internal sealed class Repo64Painting : MonoBehaviour
    {
        public int LevelIndex { get; private set; }
        public string Title { get; private set; }

        private Material _canvasMaterial;
        private TextMeshPro _voteLabel;
        private Vector3 _front;
        private float _cooldown;
        private int _votes;
        private bool _claimed;

        public static Repo64Painting Create(Transform parent, int levelIndex, string title, Vector3 position, Vector3 faceDir, float labelWidth)
        {
            GameObject go = new GameObject("Repo64 Painting " + levelIndex);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            // LookRotation points local +Z along faceDir, the inward wall normal, so the
            // children's +Z offsets step out into the room.
            go.transform.localRotation = Quaternion.LookRotation(faceDir, Vector3.up);

            Repo64Painting p = go.AddComponent<Repo64Painting>();
            p.LevelIndex = levelIndex;
            p.Title = title;
            p._front = faceDir;
            p.Build(title, labelWidth);
            return p;
        }

        private void Build(string title, float labelWidth)
        {
            float width = 2.6f;
            float height = 3.2f;

            // Plain gold picture frame.
            Repo64Builder.Box(transform, "Frame Top", new Vector3(0, height * 0.5f + 0.25f, 0), new Vector3(width + 0.8f, 0.5f, 0.35f), Repo64Materials.GoldMaterial, false);
            Repo64Builder.Box(transform, "Frame Bottom", new Vector3(0, -height * 0.5f - 0.25f, 0), new Vector3(width + 0.8f, 0.5f, 0.35f), Repo64Materials.GoldMaterial, false);
            Repo64Builder.Box(transform, "Frame Left", new Vector3(-width * 0.5f - 0.25f, 0, 0), new Vector3(0.5f, height + 1.1f, 0.35f), Repo64Materials.GoldMaterial, false);
            Repo64Builder.Box(transform, "Frame Right", new Vector3(width * 0.5f + 0.25f, 0, 0), new Vector3(0.5f, height + 1.1f, 0.35f), Repo64Materials.GoldMaterial, false);

            Texture2D texture = Repo64Materials.LoadPaintingTexture(LevelIndex + 1);
            _canvasMaterial = Repo64Materials.CreatePortalMaterial(texture, PaletteTop(LevelIndex), PaletteBottom(LevelIndex));
            // At z 0.2 and 0.12 deep the canvas spans 0.14 to 0.26, in front of the frame bars,
            // which end at 0.175.
            Repo64Builder.Box(transform, "Canvas", new Vector3(0, 0, 0.2f), new Vector3(width, height, 0.12f), _canvasMaterial, false);

            // Point light tinted with the painting's palette so the wall reads as an artwork.
            Light glow = new GameObject("Glow").AddComponent<Light>();
            glow.transform.SetParent(transform, false);
            glow.transform.localPosition = new Vector3(0, 0, 1f);
            glow.type = LightType.Point;
            // The glow color sits 40% of the way from the top palette color to the bottom one.
            glow.color = Color.Lerp(PaletteTop(LevelIndex), PaletteBottom(LevelIndex), 0.4f);
            glow.intensity = 1.6f;
            glow.range = 6f;

            // Nameplate above the frame, vote count below it.
            Label(new Vector3(0, height * 0.5f + 1.15f, 0.25f), title.ToUpperInvariant(), 0.8f, labelWidth, 1.9f, new Color(1f, 0.92f, 0.6f));
            _voteLabel = Label(new Vector3(0, -height * 0.5f - 0.85f, 0.25f), "", 0.6f, labelWidth, 1.0f, new Color(0.7f, 1f, 0.8f));

            _front = transform.forward;
        }

        /// <summary>
        /// Turned 180° about Y because TextMeshPro text faces its own -Z, so it reads from the
        /// room. Auto-sizing shrinks the font from 4 × fontSize down to 0.5 to fit width ×
        /// boxHeight, with an ellipsis beyond that.
        /// </summary>
        private TextMeshPro Label(Vector3 localPosition, string text, float fontSize, float width, float boxHeight, Color color)
        {
            GameObject go = new GameObject("Label");
            TextMeshPro tmp = go.AddComponent<TextMeshPro>();

            RectTransform rect = tmp.rectTransform;
            rect.SetParent(transform, false);
            rect.localPosition = localPosition;
            rect.localRotation = Quaternion.Euler(0f, 180f, 0f);
            rect.sizeDelta = new Vector2(width, boxHeight);

            TMP_FontAsset font = Repo64Fonts.Get();
            if (font != null)
            {
                tmp.font = font;
            }

            tmp.text = text;
            tmp.fontSize = fontSize * 4f;
            tmp.fontSizeMax = fontSize * 4f;
            tmp.fontSizeMin = 0.5f;
            tmp.enableAutoSizing = true;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.color = color;
            tmp.fontStyle = FontStyles.Bold;
            tmp.enableWordWrapping = true;
            tmp.overflowMode = TextOverflowModes.Ellipsis;
            return tmp;
        }

        public void SetVotes(int votes)
        {
            _votes = votes;
            if (_voteLabel != null)
            {
                // Zero or negative counts clear the label rather than showing VOTES: 0.
                _voteLabel.text = votes > 0 ? ("VOTES: " + votes) : "";
            }
        }

        public void PlayRipple()
        {
            // The ripple is an unparented object 0.2 in front of the painting with its rotation,
            // and it removes itself once faded.
            Repo64Ripple.Play(transform.position + transform.forward * 0.2f, transform.rotation);
            // Flash the canvas white.
            if (_canvasMaterial != null && _canvasMaterial.HasProperty("_EmissionColor"))
            {
                // Update rewrites _EmissionColor every frame, so this 1.6 value holds only until
                // the next Update.
                _canvasMaterial.SetColor("_EmissionColor", Color.white * 1.6f);
            }
        }

        private void Update()
        {
            if (_cooldown > 0f)
            {
                _cooldown -= Time.deltaTime;
            }

            // Two layered drifts: a sine on X for a gentle sway, and a linear one on Y
            // so the picture keeps moving.
            if (_canvasMaterial != null && _canvasMaterial.HasProperty("_MainTex"))
            {
                // The sway has amplitude 0.03 and a period of 4π, about 12.6 s, while the Y offset
                // grows 0.05 per second; LevelIndex shifts the phase so neighbours move out of
                // step.
                float sway = Mathf.Sin(Time.time * 0.5f + LevelIndex) * 0.03f;
                _canvasMaterial.SetTextureOffset("_MainTex", new Vector2(sway, Time.time * 0.05f));
            }

            // Breathing glow.
            if (_canvasMaterial != null && _canvasMaterial.HasProperty("_EmissionColor"))
            {
                // Emission breathes between 0.55 and 0.85 with a period of π, about 3.1 s.
                float breathe = 0.7f + 0.15f * Mathf.Sin(Time.time * 2f + LevelIndex);
                _canvasMaterial.SetColor("_EmissionColor", Color.white * breathe);
            }

            // The animation above keeps running; only voting stops here.
            if (_claimed || _cooldown > 0f || Repo64Runtime.Instance == null)
            {
                return;
            }

            PlayerAvatar player = PlayerController.instance != null ? PlayerController.instance.playerAvatarScript : null;
            if (player == null)
            {
                return;
            }

            // Whole-player proximity is the vote: this radius is the platform in front of the painting.
            Vector3 aim = transform.position + transform.forward * 1f;
            // Uses full 3D distance to a point 1 in front of the painting. Inside 2.6 a vote is
            // sent, and the 3 s cooldown keeps it from repeating every frame while the player
            // stays.
            if (Vector3.Distance(player.transform.position, aim) < 2.6f)
            {
                _cooldown = 3f;
                Repo64Runtime.Instance.OnVote(LevelIndex);
            }
        }

        public void MarkClaimed()
        {
            _claimed = true;
        }

        private static Color PaletteTop(int index)
        {
            // Hue steps 0.137 per index and wraps with % 1, so index 3 gives 0.411; the bottom
            // color adds 0.08 to the hue and is more saturated and darker.
            return Color.HSVToRGB((index * 0.137f) % 1f, 0.55f, 0.95f);
        }

        private static Color PaletteBottom(int index)
        {
            return Color.HSVToRGB((index * 0.137f + 0.08f) % 1f, 0.75f, 0.4f);
        }
    }
}
