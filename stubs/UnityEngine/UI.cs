/*
 * Stand-in for Unity's UI (UnityEngine.UI.Image), TextMeshPro (TMPro) and the navigation package
 * (Unity.AI.Navigation): the members that are set are kept. A TMP text prints itself when its text
 * changes, so a run shows what a player reads.
 */
using System;
using UnityEngine;

namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Center = 514,
        Left = 513
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1,
        Truncate = 3
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class TMP_Text : Behaviour
    {
        private string _text = "";

        public string text
        {
            get => _text;
            set
            {
                // This stub prints a changed, non-empty text to the console, under the parent's
                // name when there is a parent; TextMeshPro's setter writes nothing to the console.
                if (value != _text && !string.IsNullOrEmpty(value))
                {
                    Transform owner = transform.parent != null ? transform.parent : transform;
                    Console.WriteLine("[text] " + owner.name + ": " + value);
                }
                _text = value ?? "";
            }
        }

        public Color color { get; set; } = Color.white;
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
        public bool enableAutoSizing { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public FontStyles fontStyle { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}

namespace UnityEngine.AI
{
    public enum NavMeshCollectGeometry
    {
        RenderMeshes = 0,
        PhysicsColliders = 1
    }
}

namespace Unity.AI.Navigation
{
    public enum CollectObjects
    {
        All = 0,
        Volume = 1,
        Children = 2
    }

    public class NavMeshSurface : UnityEngine.Behaviour
    {
        public CollectObjects collectObjects { get; set; }
        public UnityEngine.AI.NavMeshCollectGeometry useGeometry { get; set; }
        public UnityEngine.LayerMask layerMask { get; set; } = -1;
        public int defaultArea { get; set; }
    }
}
