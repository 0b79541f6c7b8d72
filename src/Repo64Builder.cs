/*
 * Builds the gallery scene from unit-cube primitives and point lights, all parented under a
 * caller-supplied transform and placed from a Repo64Layout. BuildHall makes the shell, pillars,
 * chandelier and lights, and refills the world's spawn list. BuildPaintings separately places one
 * Repo64Painting per level around the four walls. Every light goes into world.Torches and every
 * painting into world.Paintings, so the Repo64World passed in collects what the scene holds; Box
 * is the shared primitive helper, also used for painting frames and canvases.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alranix.REPO.Repo64
{
    /// <summary>
    /// Builds the museum gallery: a square great hall lined with level paintings.
    /// Geometry is simple primitives parented under the given transform.
    /// </summary>
    internal static class Repo64Builder
    {
        /// <summary>
        /// Depth of the floor, ceiling and wall slabs; each slab's inner face lies half of this
        /// from its center.
        /// </summary>
        private const float Thickness = 0.4f;

        /// <summary>
        /// Works in root's local space with the hall centered on the origin: the floor slab
        /// centered at -0.2 puts its top at y 0, and the ceiling's underside lands at height, so
        /// the walls span 0 to height.
        /// </summary>
        public static void BuildHall(Transform parent, Repo64World world, Repo64Layout layout)
        {
            float half = layout.HallHalf;
            float height = layout.Height;

            GameObject root = new GameObject("Repo64 Gallery");
            root.transform.SetParent(parent, false);
            Transform r = root.transform;

            // Floor + ceiling
            Box(r, "Floor", new Vector3(0, -0.2f, 0), new Vector3(half * 2f, Thickness, half * 2f), Repo64Materials.StoneFloorMaterial, true);
            Box(r, "Ceiling", new Vector3(0, height + 0.2f, 0), new Vector3(half * 2f, Thickness, half * 2f), Repo64Materials.StoneBrickMaterial, true);

            // Four walls boxing the hall
            Box(r, "Wall South", new Vector3(0, height * 0.5f, -half), new Vector3(half * 2f, height, Thickness), Repo64Materials.StoneBrickMaterial, true);
            Box(r, "Wall North", new Vector3(0, height * 0.5f, half), new Vector3(half * 2f, height, Thickness), Repo64Materials.StoneBrickMaterial, true);
            Box(r, "Wall West", new Vector3(-half, height * 0.5f, 0), new Vector3(Thickness, height, half * 2f), Repo64Materials.StoneBrickMaterial, true);
            Box(r, "Wall East", new Vector3(half, height * 0.5f, 0), new Vector3(Thickness, height, half * 2f), Repo64Materials.StoneBrickMaterial, true);

            // Square rug in the center
            Box(r, "Rug", new Vector3(0, 0.02f, 0), new Vector3(6f, 0.04f, 6f), Repo64Materials.CarpetMaterial, false);

            // Four corner pillars
            for (int sx = -1; sx <= 1; sx += 2)
            {
                for (int sz = -1; sz <= 1; sz += 2)
                {
                    // Pillars sit at (±(half-1), ±(half-1)); at 1.2 wide they end at half - 0.4,
                    // which is 0.2 short of the wall's inner face at half - 0.2.
                    Box(r, "Pillar", new Vector3(sx * (half - 1f), height * 0.5f, sz * (half - 1f)), new Vector3(1.2f, height, 1.2f), Repo64Materials.MarbleMaterial, true);
                }
            }

            BuildChandelier(r, world, new Vector3(0, height - 0.5f, 0));
            BuildGalleryLights(r, world, layout);

            // Spawn points: a small grid near the center so players don't overlap
            world.SpawnPositions.Clear();
            // The list was just cleared, so calling BuildHall again replaces the spawn points
            // instead of adding six more; all sit 1.4 above the floor top at y 0.
            world.SpawnPositions.Add(new Vector3(0f, 1.4f, 0f));
            world.SpawnPositions.Add(new Vector3(-2f, 1.4f, 0f));
            world.SpawnPositions.Add(new Vector3(2f, 1.4f, 0f));
            world.SpawnPositions.Add(new Vector3(0f, 1.4f, -2f));
            world.SpawnPositions.Add(new Vector3(-2f, 1.4f, -2f));
            world.SpawnPositions.Add(new Vector3(2f, 1.4f, -2f));
            world.PlayerStart = new Vector3(0, 1.4f, 0);
        }

        /// <summary>
        /// The central light's range of 2.6 × HallHalf, 26 for a half of 10, reaches past the
        /// corners at about 14.1 from center. Wall lights sit 2 in from each wall and 1 above RowY.
        /// </summary>
        private static void BuildGalleryLights(Transform root, Repo64World world, Repo64Layout layout)
        {
            Light floorLight = new GameObject("Floor Light").AddComponent<Light>();
            floorLight.transform.SetParent(root, false);
            floorLight.transform.localPosition = new Vector3(0f, 3f, 0f);
            floorLight.type = LightType.Point;
            floorLight.color = new Color(0.96f, 0.9f, 0.78f);
            floorLight.intensity = 1.5f;
            floorLight.range = layout.HallHalf * 2.6f;
            world.Torches.Add(floorLight);

            // One point light near each wall, just above the painting row
            float farOffset = layout.HallHalf - 2f;
            Vector3[] spots = new Vector3[]
            {
                new Vector3(0f, layout.RowY + 1f, farOffset),
                new Vector3(0f, layout.RowY + 1f, -farOffset),
                new Vector3(farOffset, layout.RowY + 1f, 0f),
                new Vector3(-farOffset, layout.RowY + 1f, 0f)
            };

            for (int i = 0; i < spots.Length; i++)
            {
                Light wallLight = new GameObject("Wall Light").AddComponent<Light>();
                wallLight.transform.SetParent(root, false);
                wallLight.transform.localPosition = spots[i];
                wallLight.type = LightType.Point;
                wallLight.color = new Color(1f, 0.86f, 0.62f);
                wallLight.intensity = 0.9f;
                wallLight.range = layout.HallHalf + 4f;
                world.Torches.Add(wallLight);
            }
        }

        /// <summary>
        /// Returns at once on a null or empty list. Level i becomes painting i, so a painting's
        /// LevelIndex is its position in this list; the loop stops at the slot count, so levels
        /// beyond 4 × PerWall get no painting.
        /// </summary>
        public static void BuildPaintings(Transform parent, Repo64World world, List<Level> levels, Repo64Layout layout)
        {
            if (levels == null || levels.Count == 0)
            {
                return;
            }

            GameObject root = new GameObject("Repo64 Paintings");
            root.transform.SetParent(parent, false);
            Transform r = root.transform;

            // Spacing is the distance between neighbouring painting centers on one wall, so a
            // nameplate 0.7 narrower leaves a 0.7 gap; Spacing 4 gives width 3.3.
            float labelWidth = layout.Spacing - 0.7f;

            List<KeyValuePair<Vector3, Vector3>> slots = GenerateSlots(layout, levels.Count);
            for (int i = 0; i < levels.Count && i < slots.Count; i++)
            {
                // Falls back to the Unity object name when the level has no narrative name.
                string name = !string.IsNullOrEmpty(levels[i].NarrativeName) ? levels[i].NarrativeName : levels[i].name;
                Repo64Painting painting = Repo64Painting.Create(r, i, name, slots[i].Key, slots[i].Value, labelWidth);
                world.Paintings.Add(painting);
            }
        }

        /// <summary>
        /// Returns (position, inward facing) pairs. Columns are filled round-robin over north,
        /// east, south and west, stopping even mid-column once count is reached, so a few levels
        /// spread over all four walls instead of crowding one.
        /// </summary>
        private static List<KeyValuePair<Vector3, Vector3>> GenerateSlots(Repo64Layout layout, int count)
        {
            List<KeyValuePair<Vector3, Vector3>> slots = new List<KeyValuePair<Vector3, Vector3>>();

            float half = layout.HallHalf;
            float rowY = layout.RowY;
            // Centers the row of columns on the wall: PerWall 3 and Spacing 4 give start -4 and
            // offsets -4, 0, 4.
            float start = -(layout.PerWall - 1) * layout.Spacing * 0.5f;

            for (int i = 0; i < layout.PerWall && slots.Count < count; i++)
            {
                // East and south use -offset so each wall's slot is the north slot turned in 90°
                // steps about the center, keeping column order matched as seen facing each wall.
                // The 0.45 inset puts the painting origin 0.25 in front of the wall's inner face,
                // so the 0.35-deep frame still clears it.
                float offset = start + i * layout.Spacing;

                // North wall (painting faces -Z inward)
                if (slots.Count < count) { slots.Add(new KeyValuePair<Vector3, Vector3>(new Vector3(offset, rowY, half - 0.45f), new Vector3(0, 0, -1))); }

                // East wall (faces -X inward)
                if (slots.Count < count) { slots.Add(new KeyValuePair<Vector3, Vector3>(new Vector3(half - 0.45f, rowY, -offset), new Vector3(-1, 0, 0))); }

                // South wall (faces +Z inward)
                if (slots.Count < count) { slots.Add(new KeyValuePair<Vector3, Vector3>(new Vector3(-offset, rowY, -half + 0.45f), new Vector3(0, 0, 1))); }

                // West wall (faces +X inward)
                if (slots.Count < count) { slots.Add(new KeyValuePair<Vector3, Vector3>(new Vector3(-half + 0.45f, rowY, offset), new Vector3(1, 0, 0))); }
            }

            return slots;
        }

        /// <summary>
        /// Six candles at 60° steps on radius 1.8 fit inside the ring's half-width of 2; the light
        /// hangs 0.5 below the ring.
        /// </summary>
        private static void BuildChandelier(Transform root, Repo64World world, Vector3 position)
        {
            Box(root, "Chandelier Ring", position, new Vector3(4f, 0.2f, 4f), Repo64Materials.GoldMaterial, false);
            for (int i = 0; i < 6; i++)
            {
                float a = i * Mathf.PI / 3f;
                Box(root, "Candle", position + new Vector3(Mathf.Cos(a) * 1.8f, -0.2f, Mathf.Sin(a) * 1.8f), new Vector3(0.18f, 0.5f, 0.18f), Repo64Materials.TorchMaterial, false);
            }

            Light light = new GameObject("Chandelier Light").AddComponent<Light>();
            light.transform.SetParent(root, false);
            light.transform.localPosition = position + Vector3.down * 0.5f;
            light.type = LightType.Point;
            light.color = new Color(1f, 0.85f, 0.6f);
            light.intensity = 2.2f;
            light.range = 30f;
            world.Torches.Add(light);
        }

        /// <summary>
        /// A cube primitive is one unit on each side, so localScale equals the requested size. The
        /// material is set as sharedMaterial, so boxes share that asset. Non-solid boxes lose their
        /// collider, which Object.Destroy removes at the end of the frame.
        /// </summary>
        public static GameObject Box(Transform parent, string name, Vector3 localPosition, Vector3 size, Material material, bool solid)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            go.transform.localScale = size;

            Renderer renderer = go.GetComponent<Renderer>();
            if (renderer != null && material != null)
            {
                renderer.sharedMaterial = material;
            }

            if (!solid)
            {
                Collider collider = go.GetComponent<Collider>();
                if (collider != null)
                {
                    Object.Destroy(collider);
                }
            }

            return go;
        }
    }
}
