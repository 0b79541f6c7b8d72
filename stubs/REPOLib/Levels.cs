// Stands in for REPOLib.Modules.Levels: registered levels join the game's run levels (RunManager.levels).
using System;
using System.Collections.Generic;
using HarmonyLib;
using REPOLib.Objects.Sdk;

namespace REPOLib.Modules
{
    public static class Levels
    {
        private static readonly List<Level> _registered = new List<Level>();
        private static Harmony _harmony;

        public static void RegisterLevel(LevelContent levelContent)
        {
            if (_harmony == null)
            {
                // It hooks the game with Harmony: every RunManager that wakes gets the registered levels.
                _harmony = new Harmony("REPOLib");
                _harmony.Patch(AccessTools.Method(typeof(RunManager), "Awake"),
                    postfix: new HarmonyMethod(typeof(Levels), nameof(RunManagerAwakePostfix)));
            }
            Level level = levelContent.Level;
            // A level registered again under the same name replaces the earlier one.
            _registered.RemoveAll(l => l == null || l.name == level.name);
            _registered.Add(level);
            Console.WriteLine("[REPOLib] Registered level: " + level.name);
            if (RunManager.instance != null)
            {
                AddLevels(RunManager.instance);
            }
        }

        private static void RunManagerAwakePostfix(RunManager __instance)
        {
            AddLevels(__instance);
        }

        private static void AddLevels(RunManager runManager)
        {
            foreach (Level level in _registered)
            {
                if (!runManager.levels.Contains(level))
                {
                    runManager.levels.Add(level);
                }
            }
        }
    }
}
