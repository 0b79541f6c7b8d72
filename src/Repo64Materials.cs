/*
 * Builds every material the hub uses in code, with no asset files except optional painting images
 * beside the plugin. EnsureCreated fills the shared static materials once. Each one comes from a
 * 128-pixel procedural texture painted pixel by pixel with a deterministic integer noise hash
 * seeded by _seed, so the same patterns come out every run. The public factory methods make
 * per-use materials for torches, glass, ripples, portals and painting canvases, and
 * LoadPaintingTexture swaps in a user image when one exists. Every material uses the Standard
 * shader except the ripple, which falls back through additive particle shaders.
 */
using System;
using UnityEngine;

namespace Alranix.REPO.Repo64;

internal static class Repo64Materials
{
    public static Material StoneBrickMaterial { get; private set; }
    public static Material StoneFloorMaterial { get; private set; }
    public static Material CarpetMaterial { get; private set; }
    public static Material WoodMaterial { get; private set; }
    public static Material GoldMaterial { get; private set; }
    public static Material MarbleMaterial { get; private set; }
    public static Material GlassMaterial { get; private set; }
    public static Material TorchMaterial { get; private set; }

    public static void EnsureCreated()
    {
        // StoneBrickMaterial is the sentinel for the whole set, because all eight are assigned in
        // one pass; repeat calls reuse the same instances.
        if (StoneBrickMaterial != null)
        {
            return;
        }
        StoneBrickMaterial = OpaqueTextured(Bricks(new Color(0.40f, 0.40f, 0.46f), new Color(0.20f, 0.20f, 0.26f), 24), 0.05f, 0.20f);
        StoneFloorMaterial = OpaqueTextured(Tiles(new Color(0.46f, 0.43f, 0.40f), new Color(0.26f, 0.24f, 0.22f), 32), 0.10f, 0.35f);
        CarpetMaterial = OpaqueTextured(Carpet(new Color(0.55f, 0.12f, 0.13f), new Color(0.36f, 0.06f, 0.08f)), 0f, 0.08f);
        WoodMaterial = OpaqueTextured(Wood(new Color(0.32f, 0.19f, 0.10f), new Color(0.20f, 0.11f, 0.05f)), 0.05f, 0.25f);
        GoldMaterial = OpaqueColor(new Color(0.85f, 0.68f, 0.25f), 0.95f, 0.78f);
        MarbleMaterial = OpaqueTextured(Marble(new Color(0.82f, 0.80f, 0.78f), new Color(0.50f, 0.48f, 0.50f)), 0.20f, 0.60f);
        GlassMaterial = CreateTransparent(new Color(0.40f, 0.55f, 0.75f, 0.35f));
        TorchMaterial = CreateEmissive(new Color(1f, 0.6f, 0.2f), 3.2f);
    }

    public static Material CreateEmissive(Color color, float strength)
    {
        var material = new Material(Shader.Find("Standard"));
        // Albedo is halved so the glow comes from emission. With TorchMaterial's strength of 3.2,
        // the emission is (3.2, 1.92, 0.64), above 1 on red and green, so it renders overbright.
        material.color = new Color(color.r * 0.5f, color.g * 0.5f, color.b * 0.5f, 1f);
        if (material.HasProperty("_Metallic"))
        {
            material.SetFloat("_Metallic", 0f);
        }
        if (material.HasProperty("_Glossiness"))
        {
            material.SetFloat("_Glossiness", 0.4f);
        }
        if (material.HasProperty("_EmissionColor"))
        {
            material.EnableKeyword("_EMISSION");
            material.SetColor("_EmissionColor", color * strength);
            material.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
        }
        return material;
    }

    // Semi-transparent material (translucent glass).
    public static Material CreateTransparent(Color color)
    {
        var material = new Material(Shader.Find("Standard"));
        // Setting _Mode alone only affects the editor's material inspector. The blend factors,
        // disabled depth writes, keywords and queue 3000 below are what make the Standard shader
        // alpha-blend at runtime.
        material.SetFloat("_Mode", 3f);
        material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        material.SetInt("_ZWrite", 0);
        material.DisableKeyword("_ALPHATEST_ON");
        material.EnableKeyword("_ALPHABLEND_ON");
        material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        material.renderQueue = 3000;
        // The alpha in color sets the opacity, for example 0.35 for GlassMaterial.
        material.color = color;
        if (material.HasProperty("_Glossiness"))
        {
            material.SetFloat("_Glossiness", 0.8f);
        }
        if (material.HasProperty("_Metallic"))
        {
            material.SetFloat("_Metallic", 0f);
        }
        return material;
    }

    // Supplemental painting image: a PNG or JPG next to the dll named repo64_painting_<n> is loaded as the painting's texture.
    public static Texture2D LoadPaintingTexture(int paintingNumber)
    {
        var folder = Repo64Plugin.PluginDirectory;
        if (string.IsNullOrEmpty(folder))
        {
            return null;
        }
        // The .png name is tried first, so when both files exist for the same number the .jpg is
        // ignored.
        var path = System.IO.Path.Combine(folder, $"repo64_painting_{paintingNumber}.png");
        if (!System.IO.File.Exists(path))
        {
            path = System.IO.Path.Combine(folder, $"repo64_painting_{paintingNumber}.jpg");
            if (!System.IO.File.Exists(path))
            {
                return null;
            }
        }
        try
        {
            // The 2x2 size is only a starting size; LoadImage resizes the texture to the image's
            // dimensions. LoadImage returns false on unreadable data, which falls through to
            // return null, as does any thrown exception after it is logged.
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
            if (ImageConversion.LoadImage(texture, System.IO.File.ReadAllBytes(path)))
            {
                // Clamp stops opposite edges of the image from bleeding into each other under
                // bilinear filtering.
                texture.wrapMode = TextureWrapMode.Clamp;
                texture.filterMode = FilterMode.Bilinear;
                Repo64Plugin.DebugLog($"Repo64 loaded painting image: {System.IO.Path.GetFileName(path)}");
                return texture;
            }
        }
        catch (Exception ex)
        {
            Repo64Plugin.Log.LogWarning($"Repo64 painting image load failed: {ex.Message}");
        }
        return null;
    }

    // Additive material with a soft radial ring texture.
    public static Material CreateRippleMaterial()
    {
        // Shader names are tried from most to least preferred, with Sprites/Default as the last
        // resort. Both _TintColor and _Color are set below because the surviving shader may expose
        // either.
        var shader = Shader.Find("Legacy Shaders/Particles/Additive");
        if (shader == null)
        {
            shader = Shader.Find("Particles/Additive");
        }
        if (shader == null)
        {
            shader = Shader.Find("Sprites/Default");
        }
        var material = new Material(shader);
        material.mainTexture = Ring();
        if (material.HasProperty("_TintColor"))
        {
            material.SetColor("_TintColor", Color.white);
        }
        if (material.HasProperty("_Color"))
        {
            material.color = Color.white;
        }
        // Queue 3250 draws the ripple after queue 3000 materials such as the glass.
        material.renderQueue = 3250;
        return material;
    }

    private static Texture2D Ring()
    {
        const int size = 128;
        var texture = new Texture2D(size, size, TextureFormat.RGBA32, true)
        {
            wrapMode = TextureWrapMode.Clamp,
            filterMode = FilterMode.Bilinear
        };
        var pixels = new Color[size * size];
        for (int x = 0; x < size; x++)
        {
            for (int y = 0; y < size; y++)
            {
                // Pixel coordinates map to -1..1, so dist is 0 at the centre and 1 at the edge
                // midpoints. Alpha follows a Gaussian peaking at dist 0.78 with width 0.12: at
                // dist 0.90 it is exp(-1), about 0.37, and near the centre it is almost 0.
                float vy = y / (float)(size - 1) * 2f - 1f;
                float vx = x / (float)(size - 1) * 2f - 1f;
                float dist = Mathf.Sqrt(vy * vy + vx * vx);
                float v = Mathf.Exp(-Mathf.Pow((dist - 0.78f) / 0.12f, 2f));
                pixels[x * size + y] = new Color(1f, 1f, 1f, Mathf.Clamp01(v));
            }
        }
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }

    // Glowing portal material: emissive, using the given image or a generated gradient canvas.
    public static Material CreatePortalMaterial(Texture2D image, Color top, Color bottom)
    {
        var material = new Material(Shader.Find("Standard"));
        // A supplied image replaces the generated gradient and is also used as the emission map,
        // so the portal glows with the picture itself.
        material.mainTexture = image != null ? image : Canvas(top, bottom);
        material.color = Color.white;
        if (material.HasProperty("_Metallic"))
        {
            material.SetFloat("_Metallic", 0f);
        }
        if (material.HasProperty("_Glossiness"))
        {
            material.SetFloat("_Glossiness", 0.10f);
        }
        if (material.HasProperty("_EmissionColor"))
        {
            material.EnableKeyword("_EMISSION");
            material.SetColor("_EmissionColor", Color.white * 0.85f);
            material.SetTexture("_EmissionMap", material.mainTexture);
            material.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
        }
        return material;
    }

    // Painting canvas material: generated gradient with an emissive tint.
    public static Material CreatePaintingCanvas(Color top, Color bottom)
    {
        var material = new Material(Shader.Find("Standard"));
        material.mainTexture = Canvas(top, bottom);
        material.color = Color.white;
        if (material.HasProperty("_Metallic"))
        {
            material.SetFloat("_Metallic", 0f);
        }
        if (material.HasProperty("_Glossiness"))
        {
            material.SetFloat("_Glossiness", 0.30f);
        }
        if (material.HasProperty("_EmissionColor"))
        {
            material.EnableKeyword("_EMISSION");
            // Emission is one flat colour, the midpoint of the two gradient colours at 70 percent,
            // so the canvas glows evenly rather than following its texture.
            material.SetColor("_EmissionColor", Color.Lerp(bottom, top, 0.5f) * 0.7f);
            material.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
        }
        material.SetTextureScale("_MainTex", Vector2.one);
        return material;
    }

    public static Material OpaqueColor(Color color, float metallic, float gloss)
    {
        var material = new Material(Shader.Find("Standard"));
        material.color = color;
        if (material.HasProperty("_Metallic"))
        {
            material.SetFloat("_Metallic", metallic);
        }
        if (material.HasProperty("_Glossiness"))
        {
            material.SetFloat("_Glossiness", gloss);
        }
        return material;
    }

    private static Material OpaqueTextured(Texture2D texture, float metallic, float gloss)
    {
        var material = new Material(Shader.Find("Standard"));
        material.color = Color.white;
        material.mainTexture = texture;
        if (material.HasProperty("_Metallic"))
        {
            material.SetFloat("_Metallic", metallic);
        }
        if (material.HasProperty("_Glossiness"))
        {
            material.SetFloat("_Glossiness", gloss);
        }
        return material;
    }

    private static int _seed = 6464;

    /// <summary>
    /// Integer hash of (x, y, _seed). After masking to 31 bits and dividing by 2^30, the result
    /// lies in (-1, 1], and the same inputs always give the same value. Callers pass x / k and y /
    /// k with integer division, which holds the value constant over k-by-k blocks; that is how the
    /// coarser patterns below are made.
    /// </summary>
    private static float Noise(int x, int y)
    {
        int n = x + y * 57 + _seed * 131;
        n = (n << 13) ^ n;
        return 1f - ((n * (n * n * 15731 + 789221) + 1376312589) & 0x7fffffff) / 1073741824.0f;
    }

    private static Texture2D Bricks(Color brick, Color mortar, int cell)
    {
        const int size = 128;
        var texture = NewTexture(size);
        var pixels = new Color[size * size];
        for (int y = 0; y < size; y++)
        {
            // Rows form courses of cell / 2, and every second course shifts by half a brick to
            // stagger the joints. With cell 24, y = 15 is in the second course, so offset is 12; x
            // = 10 then gives localX 22 and localY 3, a brick pixel rather than mortar.
            int offset = (y / (cell / 2)) % 2 == 0 ? 0 : cell / 2;
            for (int x = 0; x < size; x++)
            {
                int localX = (x + offset) % cell;
                int localY = y % (cell / 2);
                bool mortarEdge = localX < 3 || localY < 3;
                // Noise in (-1, 1] puts shade at 0.48..1 after clamping. Blocks of 6x6 pixels
                // whose noise exceeds 0.82 are blended 40 percent toward mortar as stains.
                float shade = Mathf.Clamp01(Noise(x, y) * 0.3f + 0.78f);
                var color = mortarEdge ? mortar : brick * shade;
                if (!mortarEdge && Noise(x / 6, y / 6) > 0.82f)
                {
                    color = Color.Lerp(color, mortar, 0.4f);
                }
                pixels[y * size + x] = color;
            }
        }
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }

    private static Texture2D Tiles(Color tile, Color grout, int cell)
    {
        const int size = 128;
        var texture = NewTexture(size);
        var pixels = new Color[size * size];
        for (int x = 0; x < size; x++)
        {
            for (int y = 0; y < size; y++)
            {
                // A 2-pixel grout line runs along every multiple of cell in both directions. With
                // cell 32, a 128-pixel texture holds an exact 4x4 grid, so it tiles without a seam
                // under Repeat wrap.
                bool join = (y % cell) < 2 || (x % cell) < 2;
                float shade = Mathf.Clamp01(Noise(y / 3, x / 3) * 0.18f + 0.9f);
                pixels[x * size + y] = join ? grout : tile * shade;
            }
        }
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }

    private static Texture2D Carpet(Color baseColor, Color shade)
    {
        const int size = 128;
        var texture = NewTexture(size);
        var pixels = new Color[size * size];
        for (int x = 0; x < size; x++)
        {
            for (int y = 0; y < size; y++)
            {
                // weave lies in (0, 0.25], so each pixel sits 50 to 75 percent of the way from
                // shade to baseColor. pile darkens 12-pixel blocks to between 0.3 and 1.
                float weave = (Noise(y, x) * 0.5f + 0.5f) * 0.25f;
                float pile = Mathf.Clamp01(Noise(y / 12, x / 12) * 0.4f + 0.7f);
                // The index x * size + y makes y the column, so the gold border strips run down
                // the left and right edges.
                bool border = y < 8 || y > size - 8;
                var color = Color.Lerp(shade, baseColor, 0.5f + weave) * pile;
                if (border)
                {
                    color = Color.Lerp(color, new Color(0.85f, 0.68f, 0.25f), 0.6f);
                }
                pixels[x * size + y] = color;
            }
        }
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }

    private static Texture2D Wood(Color baseColor, Color shade)
    {
        const int size = 128;
        var texture = NewTexture(size);
        var pixels = new Color[size * size];
        for (int x = 0; x < size; x++)
        {
            for (int y = 0; y < size; y++)
            {
                // With y as the column, the sine makes vertical grain stripes about 18 pixels
                // apart (2π / 0.35), bent by noise over 8-column by 24-row blocks. Every 42nd
                // column starts a 2-pixel seam darkened to 60 percent.
                float grain = Mathf.Sin(y * 0.35f + Noise(y / 8, x / 24) * 3f) * 0.12f;
                float plank = (y % 42) < 2 ? 0.6f : 1f;
                pixels[x * size + y] = Color.Lerp(shade, baseColor, 0.6f + grain) * plank;
            }
        }
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }

    private static Texture2D Marble(Color baseColor, Color vein)
    {
        const int size = 128;
        var texture = NewTexture(size);
        var pixels = new Color[size * size];
        for (int x = 0; x < size; x++)
        {
            for (int y = 0; y < size; y++)
            {
                float n = Mathf.Abs(Mathf.Sin((y + x) * 0.08f + Noise(y / 5, x / 5) * 4f));
                // n is |sin| in [0, 1], and the sixth power keeps the veins thin: at n = 0.5 the
                // vein weight is only about 0.016. The weight reaches 1 only where the sine
                // crosses zero along the diagonal bands.
                pixels[x * size + y] = Color.Lerp(baseColor, vein, Mathf.Pow(1f - n, 6f));
            }
        }
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }

    private static Texture2D Canvas(Color top, Color bottom)
    {
        const int size = 128;
        var texture = NewTexture(size);
        var pixels = new Color[size * size];
        for (int x = 0; x < size; x++)
        {
            // x is the row here, because SetPixels fills rows from the bottom up, so t climbs from
            // bottom to top. That makes the gradient run from bottom to top, shifted by Perlin
            // noise scaled by 0.4 and offset by -0.2.
            float t = x / (float)size;
            for (int y = 0; y < size; y++)
            {
                float perlin = Mathf.PerlinNoise(y * 0.05f + _seed, x * 0.05f) * 0.4f;
                var color = Color.Lerp(bottom, top, Mathf.Clamp01(t + perlin - 0.2f));
                // 2x2 noise blocks above 0.86 get +0.4 on every channel as bright specks.
                float twinkle = Noise(y / 2, x / 2) > 0.86f ? 0.4f : 0f;
                color += new Color(twinkle, twinkle, twinkle);
                pixels[x * size + y] = color;
            }
        }
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }

    private static Texture2D NewTexture(int size)
    {
        // Repeat wrap lets these textures tile across large surfaces, and mipmaps are enabled to
        // reduce shimmer at a distance.
        return new Texture2D(size, size, TextureFormat.RGBA32, true)
        {
            wrapMode = TextureWrapMode.Repeat,
            filterMode = FilterMode.Bilinear
        };
    }
}
