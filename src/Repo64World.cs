/*
 * Sizes and builds the gallery hall. Repo64Layout.Compute derives hall dimensions from the
 * painting count. Repo64World.Build seeds Unity's random generator with the run seed, then hands a
 * world object, with its lists for spawns, paintings and torches, to Repo64Builder for the hall
 * and paintings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alranix.REPO.Repo64
{
    internal sealed class Repo64Layout
    {
        public float HallHalf;
        public float Height;
        public int PerWall;
        public float Spacing;
        public float RowY;

        public static Repo64Layout Compute(int count)
        {
            int n = Mathf.Max(1, count);
            // Paintings are split over four walls. Ten levels give ceil(2.5) = 3 per wall, so the
            // half-length is 3*4.8*0.5+4 = 11.2. One level gives 6.4, which is clamped up to 8.
            int perWall = Mathf.Max(1, Mathf.CeilToInt(n / 4f));
            float spacing = 4.8f;
            float lengthHalf = Mathf.Clamp(perWall * spacing * 0.5f + 4f, 8f, 40f);
            return new Repo64Layout { HallHalf = lengthHalf, Height = 8f, PerWall = perWall, Spacing = spacing, RowY = 3.4f };
        }
    }

    internal sealed class Repo64World
    {
        public Vector3 PlayerStart = new Vector3(0f, 1.4f, 0f);
        public readonly List<Vector3> SpawnPositions = new List<Vector3>();
        public readonly List<Repo64Painting> Paintings = new List<Repo64Painting>();
        public readonly List<Light> Torches = new List<Light>();

        public static Repo64World Build(Transform parent, int seed, List<Level> levels)
        {
            Repo64Materials.EnsureCreated();
            UnityEngine.Random.InitState(seed);
            Repo64Layout layout = Repo64Layout.Compute(levels != null ? levels.Count : 0);
            Repo64World world = new Repo64World();
            Repo64Builder.BuildHall(parent, world, layout);
            Repo64Builder.BuildPaintings(parent, world, levels, layout);
            return world;
        }
    }
}
