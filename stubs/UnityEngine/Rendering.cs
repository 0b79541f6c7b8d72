/*
 * Stand-in for Unity's rendering and physics components, kept as data that a run can read back:
 * shaders that know their properties, materials, lights, renderers, colliders, the main camera,
 * RenderSettings and layer names. Nothing is drawn or simulated.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum LightType
    {
        Spot,
        Directional,
        Point
    }

    public enum MaterialGlobalIlluminationFlags
    {
        None = 0,
        RealtimeEmissive = 1,
        BakedEmissive = 2,
        EmissiveIsBlack = 4
    }

    public sealed class Shader : Object
    {
        // The shaders that the game's build holds, each with the properties it has.
        private static readonly Dictionary<string, string[]> Known = new Dictionary<string, string[]>
        {
            ["Standard"] = new[] { "_Color", "_MainTex", "_Metallic", "_Glossiness", "_EmissionColor", "_EmissionMap", "_Mode", "_SrcBlend", "_DstBlend", "_ZWrite" },
            ["Legacy Shaders/Particles/Additive"] = new[] { "_TintColor", "_MainTex" },
            ["Sprites/Default"] = new[] { "_Color", "_MainTex" }
        };

        private static readonly Dictionary<string, Shader> Loaded = new Dictionary<string, Shader>();

        internal string[] Properties;

        public static Shader Find(string name)
        {
            if (!Loaded.TryGetValue(name, out Shader shader) && Known.TryGetValue(name, out string[] properties))
            {
                shader = Loaded[name] = new Shader { name = name, Properties = properties };
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; }
        public int renderQueue { get; set; } = 2000;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public bool HasProperty(string name)
        {
            return shader != null && shader.Properties.Contains(name);
        }

        public void SetFloat(string name, float value) => _values[name] = value;
        public float GetFloat(string name) => Get<float>(name);
        public void SetInt(string name, int value) => _values[name] = value;
        public int GetInt(string name) => Get<int>(name);
        public void SetColor(string name, Color value) => _values[name] = value;
        public Color GetColor(string name) => Get<Color>(name);
        public void SetTexture(string name, Texture value) => _values[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name);
        public void SetTextureOffset(string name, Vector2 value) => _values[name + "_Offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get<Vector2>(name + "_Offset");
        public void SetTextureScale(string name, Vector2 value) => _values[name + "_Scale"] = value;
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);

        private T Get<T>(string name)
        {
            return _values.TryGetValue(name, out object value) && value is T typed ? typed : default;
        }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
    }

    public sealed class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
    }

    public sealed class CapsuleCollider : Collider
    {
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Takes the first enabled camera on an active object in the order Engine.Objects lists
        /// them, whatever its tag, unlike Unity, which returns the first enabled camera tagged
        /// MainCamera. With two active cameras, the one picked here can differ from Unity's.
        /// </summary>
        public static Camera main => Engine.Objects<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.activeInHierarchy);
        public Color backgroundColor { get; set; }
        public float farClipPlane { get; set; } = 1000f;
    }

    public static class RenderSettings
    {
        public static Color fogColor { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Color ambientLight { get; set; }
    }

    public struct LayerMask
    {
        // The game project's layers, as its tag manager lists them.
        private static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Player", "Other" };

        public int value;

        public static implicit operator LayerMask(int intVal)
        {
            return new LayerMask { value = intVal };
        }

        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(Names, layerName);
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Engine.Objects<T>().ToArray();
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        DstColor = 2,
        SrcColor = 3,
        OneMinusDstColor = 4,
        SrcAlpha = 5,
        OneMinusSrcColor = 6,
        DstAlpha = 7,
        OneMinusDstAlpha = 8,
        SrcAlphaSaturate = 9,
        OneMinusSrcAlpha = 10
    }
}
