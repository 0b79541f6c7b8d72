/*
 * Wraps reflective access to non-public state of the game's EnvironmentDirector, LevelGenerator,
 * RunManager, PlayerAvatar, Module and LevelPoint behind typed static helpers. Every FieldInfo and
 * MethodInfo is looked up once, when the class is first used, and the two methods are turned into
 * open-instance delegates at that same time. All public getters and setters go through SetField,
 * Get, GetBool and GetInt. These do nothing or return a default when a member was not found or the
 * instance is null, so a member missing from the game turns into a silent no-op instead of a
 * lookup exception.
 */
using System.Reflection;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace Alranix.REPO.Repo64
{
    internal static class Repo64Access
    {
        /// <summary>
        /// Each field is resolved by its exact name, including case (note the lowercase
        /// playerSpawned, levelPrevious, gameOver, isDisabled, deadSet and tumble). A lookup that
        /// fails stays null for the life of the process, and the matching accessors then quietly
        /// read defaults or skip their writes.
        /// </summary>
        private static readonly FieldInfo EnvironmentSetupDoneField = AccessTools.Field(typeof(EnvironmentDirector), "SetupDone");
        private static readonly FieldInfo EnvironmentMainCameraField = AccessTools.Field(typeof(EnvironmentDirector), "MainCamera");
        private static readonly FieldInfo EnvironmentAmbientColorField = AccessTools.Field(typeof(EnvironmentDirector), "AmbientColor");
        private static readonly FieldInfo EnvironmentAmbientColorNewField = AccessTools.Field(typeof(EnvironmentDirector), "AmbientColorNew");
        private static readonly FieldInfo EnvironmentAmbientColorPreviousField = AccessTools.Field(typeof(EnvironmentDirector), "AmbientColorPrevious");
        private static readonly FieldInfo EnvironmentAmbientColorAdaptationField = AccessTools.Field(typeof(EnvironmentDirector), "AmbientColorAdaptation");
        private static readonly FieldInfo EnvironmentAmbientColorAdaptationNewField = AccessTools.Field(typeof(EnvironmentDirector), "AmbientColorAdaptationNew");
        private static readonly FieldInfo EnvironmentAmbientColorAdaptationPreviousField = AccessTools.Field(typeof(EnvironmentDirector), "AmbientColorAdaptationPrevious");
        private static readonly FieldInfo EnvironmentDarkAdaptationLerpField = AccessTools.Field(typeof(EnvironmentDirector), "DarkAdaptationLerp");
        private static readonly FieldInfo EnvironmentFogColorField = AccessTools.Field(typeof(EnvironmentDirector), "FogColor");
        private static readonly FieldInfo EnvironmentFogColorNewField = AccessTools.Field(typeof(EnvironmentDirector), "FogColorNew");
        private static readonly FieldInfo EnvironmentFogColorPreviousField = AccessTools.Field(typeof(EnvironmentDirector), "FogColorPrevious");
        private static readonly FieldInfo EnvironmentFogStartDistanceField = AccessTools.Field(typeof(EnvironmentDirector), "FogStartDistance");
        private static readonly FieldInfo EnvironmentFogStartDistanceNewField = AccessTools.Field(typeof(EnvironmentDirector), "FogStartDistanceNew");
        private static readonly FieldInfo EnvironmentFogStartDistancePreviousField = AccessTools.Field(typeof(EnvironmentDirector), "FogStartDistancePrevious");
        private static readonly FieldInfo EnvironmentFogEndDistanceField = AccessTools.Field(typeof(EnvironmentDirector), "FogEndDistance");
        private static readonly FieldInfo EnvironmentFogEndDistanceNewField = AccessTools.Field(typeof(EnvironmentDirector), "FogEndDistanceNew");
        private static readonly FieldInfo EnvironmentFogEndDistancePreviousField = AccessTools.Field(typeof(EnvironmentDirector), "FogEndDistancePrevious");
        private static readonly FieldInfo LevelGeneratorAllPlayersReadyField = AccessTools.Field(typeof(LevelGenerator), "AllPlayersReady");
        private static readonly FieldInfo LevelGeneratorEnemyReadyField = AccessTools.Field(typeof(LevelGenerator), "EnemyReady");
        private static readonly FieldInfo LevelGeneratorModulesSpawnedField = AccessTools.Field(typeof(LevelGenerator), "ModulesSpawned");
        private static readonly FieldInfo LevelGeneratorPlayerSpawnedField = AccessTools.Field(typeof(LevelGenerator), "playerSpawned");
        private static readonly FieldInfo RunManagerLevelPreviousField = AccessTools.Field(typeof(RunManager), "levelPrevious");
        private static readonly FieldInfo RunManagerGameOverField = AccessTools.Field(typeof(RunManager), "gameOver");
        private static readonly FieldInfo PlayerAvatarIsDisabledField = AccessTools.Field(typeof(PlayerAvatar), "isDisabled");
        private static readonly FieldInfo PlayerAvatarDeadSetField = AccessTools.Field(typeof(PlayerAvatar), "deadSet");
        private static readonly FieldInfo PlayerAvatarTumbleField = AccessTools.Field(typeof(PlayerAvatar), "tumble");
        private static readonly FieldInfo ModuleSetupDoneField = AccessTools.Field(typeof(Module), "SetupDone");
        private static readonly FieldInfo ModuleStartRoomField = AccessTools.Field(typeof(Module), "StartRoom");
        private static readonly FieldInfo ModuleGridXField = AccessTools.Field(typeof(Module), "GridX");
        private static readonly FieldInfo ModuleGridYField = AccessTools.Field(typeof(Module), "GridY");
        private static readonly FieldInfo ModuleFirstField = AccessTools.Field(typeof(Module), "First");
        private static readonly FieldInfo LevelPointInStartRoomField = AccessTools.Field(typeof(LevelPoint), "inStartRoom");
        private static readonly MethodInfo ModuleSetAllChecklistMethod = AccessTools.Method(typeof(Module), "SetAllChecklist");
        /// <summary>
        /// GenerateDone is matched by its single PhotonMessageInfo parameter, so an overload with
        /// any other signature is not picked up.
        /// </summary>
        private static readonly MethodInfo LevelGeneratorGenerateDoneMethod = AccessTools.Method(typeof(LevelGenerator), "GenerateDone", new System.Type[] { typeof(PhotonMessageInfo) });
        /// <summary>
        /// These two must stay below the MethodInfo fields because static initializers run in
        /// textual order. Moved above them, CreateDelegate would receive null and both calls would
        /// stay null permanently.
        /// </summary>
        private static readonly ModuleSetAllChecklistDelegate ModuleSetAllChecklistCall = CreateDelegate<ModuleSetAllChecklistDelegate>(ModuleSetAllChecklistMethod);
        private static readonly LevelGeneratorGenerateDoneDelegate LevelGeneratorGenerateDoneCall = CreateDelegate<LevelGeneratorGenerateDoneDelegate>(LevelGeneratorGenerateDoneMethod);

        /// <summary>
        /// Open-instance shape: the Module argument becomes the instance SetAllChecklist runs on,
        /// so one delegate serves every module.
        /// </summary>
        private delegate void ModuleSetAllChecklistDelegate(Module module);

        /// <summary>
        /// Same open-instance shape, with the generator as the instance followed by the method's
        /// own PhotonMessageInfo parameter.
        /// </summary>
        private delegate void LevelGeneratorGenerateDoneDelegate(LevelGenerator instance, PhotonMessageInfo info);

        /// <summary>
        /// Writes the same color, start distance and end distance into the current, New and
        /// Previous variant of each, so none of the nine fields keeps an older value. Each write is
        /// independent, so a field that failed to resolve is skipped while the others still change.
        /// </summary>
        public static void SetEnvironmentFog(EnvironmentDirector director, Color color, float startDistance, float endDistance)
        {
            SetField(EnvironmentFogColorField, director, color);
            SetField(EnvironmentFogColorNewField, director, color);
            SetField(EnvironmentFogColorPreviousField, director, color);
            SetField(EnvironmentFogStartDistanceField, director, startDistance);
            SetField(EnvironmentFogStartDistanceNewField, director, startDistance);
            SetField(EnvironmentFogStartDistancePreviousField, director, startDistance);
            SetField(EnvironmentFogEndDistanceField, director, endDistance);
            SetField(EnvironmentFogEndDistanceNewField, director, endDistance);
            SetField(EnvironmentFogEndDistancePreviousField, director, endDistance);
        }

        /// <summary>
        /// Same three-way write for the ambient color and the adaptation color. The two colors are
        /// separate arguments and may differ.
        /// </summary>
        public static void SetEnvironmentAmbient(EnvironmentDirector director, Color ambient, Color adaptation)
        {
            SetField(EnvironmentAmbientColorField, director, ambient);
            SetField(EnvironmentAmbientColorNewField, director, ambient);
            SetField(EnvironmentAmbientColorPreviousField, director, ambient);
            SetField(EnvironmentAmbientColorAdaptationField, director, adaptation);
            SetField(EnvironmentAmbientColorAdaptationNewField, director, adaptation);
            SetField(EnvironmentAmbientColorAdaptationPreviousField, director, adaptation);
        }

        /// <summary>
        /// The value is stored as given, with no clamping to any range.
        /// </summary>
        public static void SetEnvironmentDarkAdaptation(EnvironmentDirector director, float value)
        {
            SetField(EnvironmentDarkAdaptationLerpField, director, value);
        }

        /// <summary>
        /// Returns null when the field is missing, the director is null, or the stored value is not
        /// a Camera.
        /// </summary>
        public static Camera GetEnvironmentMainCamera(EnvironmentDirector director)
        {
            return Get<Camera>(EnvironmentMainCameraField, director);
        }

        public static void SetEnvironmentMainCamera(EnvironmentDirector director, Camera camera)
        {
            SetField(EnvironmentMainCameraField, director, camera);
        }

        public static void SetEnvironmentSetupDone(EnvironmentDirector director, bool value)
        {
            SetField(EnvironmentSetupDoneField, director, value);
        }

        public static void SetAllPlayersReady(LevelGenerator generator, bool value)
        {
            SetField(LevelGeneratorAllPlayersReadyField, generator, value);
        }

        /// <summary>
        /// Returns false both when the flag is really false and when it cannot be read, so callers
        /// cannot tell the two cases apart.
        /// </summary>
        public static bool GetAllPlayersReady(LevelGenerator generator)
        {
            return GetBool(LevelGeneratorAllPlayersReadyField, generator);
        }

        public static void SetEnemyReady(LevelGenerator generator, bool value)
        {
            SetField(LevelGeneratorEnemyReadyField, generator, value);
        }

        public static void SetModulesSpawned(LevelGenerator generator, int value)
        {
            SetField(LevelGeneratorModulesSpawnedField, generator, value);
        }

        public static void SetPlayerSpawnedCount(LevelGenerator generator, int value)
        {
            SetField(LevelGeneratorPlayerSpawnedField, generator, value);
        }

        /// <summary>
        /// Returns 0 when the count cannot be read, the same as a real zero.
        /// </summary>
        public static int GetPlayerSpawnedCount(LevelGenerator generator)
        {
            return GetInt(LevelGeneratorPlayerSpawnedField, generator);
        }

        public static void SetLevelPrevious(RunManager manager, Level level)
        {
            SetField(RunManagerLevelPreviousField, manager, level);
        }

        public static bool GetGameOver(RunManager manager)
        {
            return GetBool(RunManagerGameOverField, manager);
        }

        public static bool GetIsDisabled(PlayerAvatar avatar)
        {
            return GetBool(PlayerAvatarIsDisabledField, avatar);
        }

        public static bool GetDeadSet(PlayerAvatar avatar)
        {
            return GetBool(PlayerAvatarDeadSetField, avatar);
        }

        /// <summary>
        /// Returns null under the same conditions as GetEnvironmentMainCamera.
        /// </summary>
        public static PlayerTumble GetPlayerTumble(PlayerAvatar avatar)
        {
            return Get<PlayerTumble>(PlayerAvatarTumbleField, avatar);
        }

        /// <summary>
        /// Calls SetAllChecklist first, then forces SetupDone, StartRoom and First to true and
        /// stores the grid cell. If the method was not found, the call is skipped and the fields
        /// are still written. Example: ConfigureStartRoomModule(m, 0, 0) leaves m flagged as set
        /// up, as the start room and as first, at cell (0, 0).
        /// </summary>
        public static void ConfigureStartRoomModule(Module module, int gridX, int gridY)
        {
            ModuleSetAllChecklistCall?.Invoke(module);
            SetField(ModuleSetupDoneField, module, true);
            SetField(ModuleStartRoomField, module, true);
            SetField(ModuleFirstField, module, true);
            SetField(ModuleGridXField, module, gridX);
            SetField(ModuleGridYField, module, gridY);
        }

        public static void MarkLevelPointInStartRoom(LevelPoint point, bool value)
        {
            SetField(LevelPointInStartRoomField, point, value);
        }

        /// <summary>
        /// Calls GenerateDone directly rather than through a Photon RPC, passing a
        /// PhotonMessageInfo with every field at its default value. Does nothing when the method
        /// was not found.
        /// </summary>
        public static void GenerateDone(LevelGenerator generator)
        {
            LevelGeneratorGenerateDoneCall?.Invoke(generator, default(PhotonMessageInfo));
        }

        /// <summary>
        /// Uses as, so a stored value of another type yields null instead of a cast exception. The
        /// class constraint on T is what lets as be used here.
        /// </summary>
        private static T Get<T>(FieldInfo field, object instance) where T : class
        {
            if (field == null || instance == null)
            {
                return default;
            }
            return field.GetValue(instance) as T;
        }

        /// <summary>
        /// Anything other than a boxed bool, including a null field value, reads as false.
        /// </summary>
        private static bool GetBool(FieldInfo field, object instance)
        {
            if (field == null || instance == null)
            {
                return false;
            }
            object value = field.GetValue(instance);
            return value is bool ? (bool)value : false;
        }

        /// <summary>
        /// Anything other than a boxed int reads as 0.
        /// </summary>
        private static int GetInt(FieldInfo field, object instance)
        {
            if (field == null || instance == null)
            {
                return 0;
            }
            object value = field.GetValue(instance);
            return value is int ? (int)value : 0;
        }

        /// <summary>
        /// A null instance or unresolved field makes the write a silent no-op. Exceptions thrown by
        /// SetValue itself are not caught here.
        /// </summary>
        private static void SetField(FieldInfo field, object instance, object value)
        {
            if (field == null || instance == null)
            {
                return;
            }
            field.SetValue(instance, value);
        }

        /// <summary>
        /// MethodDelegate with a null target and virtualCall true builds an open delegate that
        /// takes the instance as its first argument. It dispatches virtually, so an override on the
        /// instance's runtime type is the one run. A missing method gives null, which callers guard
        /// with ?.Invoke.
        /// </summary>
        private static TDelegate CreateDelegate<TDelegate>(MethodInfo method) where TDelegate : System.Delegate
        {
            if (method == null)
            {
                return default;
            }
            return AccessTools.MethodDelegate<TDelegate>(method, null, true);
        }
    }
}
