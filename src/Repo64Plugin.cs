/*
 * Bootstraps the mod when BepInEx loads it. It reads the config, registers the hub level, starts
 * audio, applies every Harmony patch in the assembly and creates the runtime host, in that order.
 * It also owns the multiplayer plumbing: one Photon event hook routes four custom event codes to
 * matching receive methods on the runtime instance, and the raise helpers send those payloads as
 * object arrays. Repo64Settings binds the config entries that the patches read before deciding
 * whether to swap in the hub.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Alranix.REPO.Repo64;

[BepInDependency("REPOLib")]
[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public sealed class Repo64Plugin : BaseUnityPlugin
{
    public const string PluginGuid = "com.alranix.repo.repo64";
    public const string PluginName = "Alranix REPO 64";
    public const string PluginVersion = "1.0.0";
    public const string LevelName = "Level - Alranix Hub World";
    public const string DisplayName = "Alranix Hub World";

    /// <summary>
    /// These are the custom Photon event codes. Dispatch ignores any other code that reaches the
    /// shared hook, so a new message type needs both a code here and a case there.
    /// </summary>
    internal const byte VoteEventCode = 180;
    internal const byte TallyEventCode = 181;
    internal const byte WinnerEventCode = 182;
    internal const byte TallyRequestEventCode = 183;

    internal static Repo64Plugin Instance { get; private set; }
    internal static ManualLogSource Log { get; private set; }
    internal static Repo64Settings Settings { get; private set; }
    internal static Level HubLevel { get; private set; }
    internal static string PluginDirectory { get; private set; }

    private Harmony _harmony;

    private void Awake()
    {
        Instance = this;
        Log = Logger;
        PluginDirectory = System.IO.Path.GetDirectoryName(Info.Location);
        // Settings must exist before patching, because patched methods read Settings and return
        // early while it is null.
        Settings = new Repo64Settings(Config);
        // Detaching, hiding and marking the object DontDestroyOnLoad keeps this plugin instance
        // alive across scene loads.
        gameObject.transform.parent = null;
        gameObject.hideFlags = HideFlags.HideAndDontSave;
        DontDestroyOnLoad(gameObject);

        // The level is registered before patches are applied, so HubLevel is already set when the
        // SetRunLevel postfix first compares against it.
        HubLevel = Repo64LevelRegistry.RegisterLevel();
        Repo64Audio.Initialize();
        _harmony = new Harmony(PluginGuid);
        _harmony.PatchAll(typeof(Repo64Plugin).Assembly);

        Repo64Runtime.EnsureHost();

        Logger.LogInfo($"{PluginName} v{PluginVersion} loaded. Level registered: {LevelName}");
    }

    private void OnDestroy()
    {
        RemovePhotonHook();
    }

    internal static bool IsHubLevel(Level level)
    {
        // Matches by name rather than by reference, so any Level object carrying the registered
        // name counts as the hub.
        return level != null && level.name == LevelName;
    }

    private static bool _photonHooked;

    internal static void EnsurePhotonHooked()
    {
        if (_photonHooked)
        {
            return;
        }
        var client = PhotonNetwork.NetworkingClient;
        // With no networking client yet, the flag stays false, so the next RaiseToOthers or
        // RaiseToAll call tries the hook again.
        if (client == null)
        {
            return;
        }
        // Unsubscribing first keeps it to a single subscription even if the handler is already
        // attached.
        client.EventReceived -= OnPhotonEvent;
        client.EventReceived += OnPhotonEvent;
        _photonHooked = true;
    }

    internal static void RemovePhotonHook()
    {
        if (!_photonHooked)
        {
            return;
        }
        var client = PhotonNetwork.NetworkingClient;
        if (client != null)
        {
            client.EventReceived -= OnPhotonEvent;
        }
        _photonHooked = false;
    }

    private static void OnPhotonEvent(ExitGames.Client.Photon.EventData ev)
    {
        // Only events whose payload is an object array are forwarded; events with any other
        // payload type stop here.
        if (!(ev.CustomData is object[] data))
        {
            return;
        }
        Dispatch(ev.Code, data);
    }

    private static void Dispatch(byte code, object[] data)
    {
        // Messages that arrive before the runtime exists, or with a null payload, are dropped
        // rather than queued.
        var runtime = Repo64Runtime.Instance;
        if (runtime == null || data == null)
        {
            return;
        }
        switch (code)
        {
            case VoteEventCode:
                runtime.ReceiveVote(data);
                break;
            case WinnerEventCode:
                runtime.ReceiveWinner(data);
                break;
            case TallyEventCode:
                runtime.ReceiveTally(data);
                break;
            case TallyRequestEventCode:
                runtime.ReceiveTallyRequest(data);
                break;
        }
    }

    internal static void DebugLog(string message)
    {
        if (Settings != null && Settings.DebugLogs.Value)
        {
            Log.LogInfo(message);
        }
    }

    internal static void RaiseToOthers(byte code, object[] data, bool reliable = true)
    {
        EnsurePhotonHooked();
        // Outside a room nothing is sent and, unlike RaiseToAll, nothing is applied locally.
        // ReceiverGroup.Others never returns the event to the sender either, so callers must apply
        // the change themselves.
        if (!PhotonNetwork.InRoom)
        {
            return;
        }
        var options = new RaiseEventOptions { Receivers = ReceiverGroup.Others };
        PhotonNetwork.RaiseEvent(code, data, options, reliable ? ExitGames.Client.Photon.SendOptions.SendReliable : ExitGames.Client.Photon.SendOptions.SendUnreliable);
    }

    internal static void RaiseToAll(byte code, object[] data)
    {
        EnsurePhotonHooked();
        if (!PhotonNetwork.InRoom)
        {
            // Offline, the payload is dispatched directly, so single-player runs through the same
            // receive methods as a networked game.
            Dispatch(code, data);
            return;
        }
        // ReceiverGroup.All echoes the event back to the sender, so the local copy is applied only
        // when it returns through OnPhotonEvent.
        var options = new RaiseEventOptions { Receivers = ReceiverGroup.All };
        PhotonNetwork.RaiseEvent(code, data, options, ExitGames.Client.Photon.SendOptions.SendReliable);
    }
}

internal sealed class Repo64Settings
{
    public readonly ConfigEntry<bool> HubTakeover;
    public readonly ConfigEntry<bool> ForceLevel;
    public readonly ConfigEntry<float> VoteSeconds;
    public readonly ConfigEntry<int> MaxPaintings;
    public readonly ConfigEntry<float> MasterVolume;
    public readonly ConfigEntry<float> MusicVolume;
    public readonly ConfigEntry<bool> DebugLogs;

    public Repo64Settings(ConfigFile config)
    {
        DebugLogs = config.Bind("Debug", "DebugLogs", false,
            "Logs verbose Repo64 diagnostics. Off by default.");
        ForceLevel = config.Bind("Debug", "ForceLevel", false,
            "Forces every run level to load the Repo64 hub even if HubTakeover is off.");
        HubTakeover = config.Bind("Hub", "HubTakeover", true,
            "The Alranix Hub World loads before every run level and the crew votes on which registered level to play.");
        VoteSeconds = config.Bind("Hub", "VoteSeconds", 45f,
            new ConfigDescription("Seconds the crew has to vote before the gallery auto-picks the leading level.",
                new AcceptableValueRange<float>(10f, 180f)));
        MaxPaintings = config.Bind("Hub", "MaxPaintings", 24,
            new ConfigDescription("Maximum number of level paintings to hang in the gallery.",
                new AcceptableValueRange<int>(3, 40)));
        MasterVolume = config.Bind("Audio", "MasterVolume", 0.85f,
            new ConfigDescription("Volume of Repo64 sound effects.",
                new AcceptableValueRange<float>(0f, 1f)));
        MusicVolume = config.Bind("Audio", "MusicVolume", 0.6f,
            new ConfigDescription("Volume of Repo64 music tracks (drop your own .ogg files beside the dll).",
                new AcceptableValueRange<float>(0f, 1f)));
    }
}
