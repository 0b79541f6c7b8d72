/*
 * Builds and registers an enemy-free level with no modules and no valuables at runtime.
 * RegisterLevel creates the Level asset and fills its settings by name through reflection with
 * SetLevelField. It gives selected reference-type fields a blank object through
 * EnsureLevelFieldInstance. It then builds a LevelContent whose private fields are written through
 * cached Harmony field references, and hands that content to REPOLib's Levels.RegisterLevel.
 * Nothing is kept between calls, so each call creates and registers a fresh Level and LevelContent
 * pair.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using REPOLib.Modules;
using REPOLib.Objects.Sdk;
using UnityEngine;

namespace Alranix.REPO.Repo64
{
    internal static class Repo64LevelRegistry
    {
        /// <summary>
        /// Field references resolved once when the class is initialised; each reads or writes the
        /// named private field of a LevelContent directly, with no reflection lookup on each
        /// assignment.
        /// </summary>
        private static readonly AccessTools.FieldRef<LevelContent, Level> LevelContentLevelRef = AccessTools.FieldRefAccess<LevelContent, Level>("_level");
        private static readonly AccessTools.FieldRef<LevelContent, List<GameObject>> LevelContentStartRoomsRef = AccessTools.FieldRefAccess<LevelContent, List<GameObject>>("_startRooms");
        private static readonly AccessTools.FieldRef<LevelContent, List<GameObject>> LevelContentModulesNormal1Ref = AccessTools.FieldRefAccess<LevelContent, List<GameObject>>("_modulesNormal1");
        private static readonly AccessTools.FieldRef<LevelContent, List<GameObject>> LevelContentModulesNormal2Ref = AccessTools.FieldRefAccess<LevelContent, List<GameObject>>("_modulesNormal2");
        private static readonly AccessTools.FieldRef<LevelContent, List<GameObject>> LevelContentModulesNormal3Ref = AccessTools.FieldRefAccess<LevelContent, List<GameObject>>("_modulesNormal3");
        private static readonly AccessTools.FieldRef<LevelContent, List<GameObject>> LevelContentModulesPassage1Ref = AccessTools.FieldRefAccess<LevelContent, List<GameObject>>("_modulesPassage1");
        private static readonly AccessTools.FieldRef<LevelContent, List<GameObject>> LevelContentModulesPassage2Ref = AccessTools.FieldRefAccess<LevelContent, List<GameObject>>("_modulesPassage2");
        private static readonly AccessTools.FieldRef<LevelContent, List<GameObject>> LevelContentModulesPassage3Ref = AccessTools.FieldRefAccess<LevelContent, List<GameObject>>("_modulesPassage3");
        private static readonly AccessTools.FieldRef<LevelContent, List<GameObject>> LevelContentModulesDeadEnd1Ref = AccessTools.FieldRefAccess<LevelContent, List<GameObject>>("_modulesDeadEnd1");
        private static readonly AccessTools.FieldRef<LevelContent, List<GameObject>> LevelContentModulesDeadEnd2Ref = AccessTools.FieldRefAccess<LevelContent, List<GameObject>>("_modulesDeadEnd2");
        private static readonly AccessTools.FieldRef<LevelContent, List<GameObject>> LevelContentModulesDeadEnd3Ref = AccessTools.FieldRefAccess<LevelContent, List<GameObject>>("_modulesDeadEnd3");
        private static readonly AccessTools.FieldRef<LevelContent, List<GameObject>> LevelContentModulesExtraction1Ref = AccessTools.FieldRefAccess<LevelContent, List<GameObject>>("_modulesExtraction1");
        private static readonly AccessTools.FieldRef<LevelContent, List<GameObject>> LevelContentModulesExtraction2Ref = AccessTools.FieldRefAccess<LevelContent, List<GameObject>>("_modulesExtraction2");
        private static readonly AccessTools.FieldRef<LevelContent, List<GameObject>> LevelContentModulesExtraction3Ref = AccessTools.FieldRefAccess<LevelContent, List<GameObject>>("_modulesExtraction3");
        private static readonly AccessTools.FieldRef<LevelContent, GameObject> LevelContentConnectObjectRef = AccessTools.FieldRefAccess<LevelContent, GameObject>("_connectObject");
        private static readonly AccessTools.FieldRef<LevelContent, GameObject> LevelContentBlockObjectRef = AccessTools.FieldRefAccess<LevelContent, GameObject>("_blockObject");

        /// <summary>
        /// Returns the same Level instance that the registered content points to through its _level
        /// field.
        /// </summary>
        public static Level RegisterLevel()
        {
            Level level = ScriptableObject.CreateInstance<Level>();
            level.name = Repo64Plugin.LevelName;
            level.NarrativeName = Repo64Plugin.DisplayName;

            // One valuables preset whose every size list is empty, so the level offers no valuable
            // prefabs of any size; the lists are allocated rather than left null.
            LevelValuables valuables = ScriptableObject.CreateInstance<LevelValuables>();
            valuables.name = "Valuables - Repo64";
            valuables.tiny = new List<PrefabRef>();
            valuables.small = new List<PrefabRef>();
            valuables.medium = new List<PrefabRef>();
            valuables.big = new List<PrefabRef>();
            valuables.wide = new List<PrefabRef>();
            valuables.tall = new List<PrefabRef>();
            valuables.veryTall = new List<PrefabRef>();

            // Each setting goes through SetLevelField, which skips a name missing on Level or a
            // value of the wrong type without any error, so a misspelt name leaves the field at
            // its default.
            SetLevelField(level, "ModuleAmount", 0);
            SetLevelField(level, "PassageMaxAmount", 0);
            SetLevelField(level, "HasEnemies", false);
            SetLevelField(level, "ValuablePresets", new List<LevelValuables> { valuables });
            SetLevelField(level, "AmbiencePresets", new List<LevelAmbience>());
            // Fog, ambient and post-processing values fixed for this level; colours built without
            // an alpha get an alpha of 1.
            SetLevelField(level, "FogColor", new Color(0.06f, 0.05f, 0.12f));
            SetLevelField(level, "FogStartDistance", 12f);
            SetLevelField(level, "FogEndDistance", 95f);
            SetLevelField(level, "AmbientColor", new Color(0.34f, 0.32f, 0.45f));
            SetLevelField(level, "AmbientColorAdaptation", new Color(0.16f, 0.15f, 0.22f));
            SetLevelField(level, "ColorTemperature", 5f);
            SetLevelField(level, "ColorFilter", new Color(1f, 0.95f, 0.85f, 1f));
            SetLevelField(level, "BloomIntensity", 1.35f);
            SetLevelField(level, "BloomThreshold", 0.9f);
            SetLevelField(level, "VignetteColor", new Color(0.03f, 0.02f, 0.06f, 1f));
            SetLevelField(level, "VignetteIntensity", 0.32f);
            SetLevelField(level, "VignetteSmoothness", 0.85f);
            SetLevelField(level, "DiscordIcon", "level");
            // These fields get a blank object only when they are still null on the fresh Level, so
            // any value it already holds is kept.
            EnsureLevelFieldInstance(level, "LoadingGraphic01");
            EnsureLevelFieldInstance(level, "LoadingGraphic02");
            EnsureLevelFieldInstance(level, "LoadingGraphic03");
            EnsureLevelFieldInstance(level, "ConnectObject");
            EnsureLevelFieldInstance(level, "BlockObject");

            LevelContent content = ScriptableObject.CreateInstance<LevelContent>();
            content.name = "Alranix Hub World Content";
            // The content is tied back to its Level here; the level and every list below are
            // written through the private-field references because the fields are not public.
            LevelContentLevelRef(content) = level;
            // Every room list is an empty list rather than null, so the level has no start rooms
            // and no normal, passage, dead-end or extraction modules in any tier.
            LevelContentStartRoomsRef(content) = new List<GameObject>();
            LevelContentModulesNormal1Ref(content) = new List<GameObject>();
            LevelContentModulesNormal2Ref(content) = new List<GameObject>();
            LevelContentModulesNormal3Ref(content) = new List<GameObject>();
            LevelContentModulesPassage1Ref(content) = new List<GameObject>();
            LevelContentModulesPassage2Ref(content) = new List<GameObject>();
            LevelContentModulesPassage3Ref(content) = new List<GameObject>();
            LevelContentModulesDeadEnd1Ref(content) = new List<GameObject>();
            LevelContentModulesDeadEnd2Ref(content) = new List<GameObject>();
            LevelContentModulesDeadEnd3Ref(content) = new List<GameObject>();
            LevelContentModulesExtraction1Ref(content) = new List<GameObject>();
            LevelContentModulesExtraction2Ref(content) = new List<GameObject>();
            LevelContentModulesExtraction3Ref(content) = new List<GameObject>();
            // The content has no connect or block object; only the Level's own ConnectObject and
            // BlockObject fields were filled above.
            LevelContentConnectObjectRef(content) = null;
            LevelContentBlockObjectRef(content) = null;

            // Registration comes last, after both the content and its level are fully populated.
            Levels.RegisterLevel(content);
            return level;
        }

        /// <summary>
        /// Writes one field of Level by name. Returns unchanged when the field is missing, the
        /// value is null, or the value's runtime type is not assignable to the field type.
        /// IsInstanceOfType is strict about numbers, so a boxed int such as 0 is not accepted for a
        /// float field, and 12f is not accepted for an int field.
        /// </summary>
        private static void SetLevelField(Level level, string fieldName, object value)
        {
            FieldInfo field = AccessTools.Field(typeof(Level), fieldName);
            if (field == null || value == null)
            {
                return;
            }

            if (!field.FieldType.IsInstanceOfType(value))
            {
                return;
            }

            field.SetValue(level, value);
        }

        /// <summary>
        /// Puts a new object into a reference-type field of Level only when that field is currently
        /// null. A missing field, a value-type field or a string field is skipped.
        /// </summary>
        private static void EnsureLevelFieldInstance(Level level, string fieldName)
        {
            FieldInfo field = AccessTools.Field(typeof(Level), fieldName);
            if (field == null)
            {
                return;
            }

            Type fieldType = field.FieldType;
            if (!fieldType.IsClass || fieldType == typeof(string))
            {
                return;
            }

            // An existing value is never replaced, so calling this twice on the same field creates
            // at most one object.
            object? existing = field.GetValue(level);
            if (existing != null)
            {
                return;
            }

            // GetUninitializedObject runs no constructor and no field initialisers, so every field
            // of the new object starts as zero or null.
            object instance = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(fieldType);
            field.SetValue(level, instance);
        }
    }
}
