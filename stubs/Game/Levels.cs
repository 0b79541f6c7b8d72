/*
 * Stand-in for the game's level assets and its run: Level and the presets it points to, and
 * RunManager, which picks the next run level, counts completed ones and loads a level as a new
 * scene whose objects it makes afresh (LevelScene). In a room the master's level change reaches
 * the others, who load the same level.
 */
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Level : ScriptableObject
{
    public string NarrativeName;
    public int ModuleAmount = 6;
    public int PassageMaxAmount = 2;
    public bool HasEnemies = true;
    public List<LevelValuables> ValuablePresets = new List<LevelValuables>();
    public List<LevelAmbience> AmbiencePresets = new List<LevelAmbience>();
    public Color FogColor = new Color(0.1f, 0.1f, 0.1f);
    public float FogStartDistance = 0f;
    public float FogEndDistance = 40f;
    public Color AmbientColor = new Color(0.2f, 0.2f, 0.2f);
    public Color AmbientColorAdaptation = new Color(0.1f, 0.1f, 0.1f);
    public float ColorTemperature;
    public Color ColorFilter = Color.white;
    public float BloomIntensity = 1f;
    public float BloomThreshold = 1f;
    public Color VignetteColor = Color.black;
    public float VignetteIntensity;
    public float VignetteSmoothness;
    public string DiscordIcon;
    public Sprite LoadingGraphic01;
    public Sprite LoadingGraphic02;
    public Sprite LoadingGraphic03;
    public GameObject ConnectObject;
    public GameObject BlockObject;
}

public class LevelValuables : ScriptableObject
{
    public List<PrefabRef> tiny;
    public List<PrefabRef> small;
    public List<PrefabRef> medium;
    public List<PrefabRef> big;
    public List<PrefabRef> wide;
    public List<PrefabRef> tall;
    public List<PrefabRef> veryTall;
}

public class PrefabRef
{
    public string PrefabName;
}

public class LevelAmbience : ScriptableObject
{
}

public class RunManager : MonoBehaviour
{
    public enum ChangeLevelType
    {
        Normal,
        RunLevel
    }

    public static RunManager instance;

    private const byte LevelEventCode = 1;

    public List<Level> levels = new List<Level>();
    public Level levelCurrent;
    public int levelsCompleted;
    private Level levelPrevious;
    private bool gameOver;

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
        LoadingUI.Create();
        PhotonNetwork.NetworkingClient.EventReceived += OnEvent;
    }

    private void OnDestroy()
    {
        PhotonNetwork.NetworkingClient.EventReceived -= OnEvent;
    }

    /// <summary>
    /// A member follows the master's level change unless it has already made that load.
    /// </summary>
    private void OnEvent(EventData ev)
    {
        if (ev.Code == LevelEventCode && ev.CustomData is object[] data && (int)data[1] > SceneManager.GetActiveScene().handle)
        {
            levelCurrent = levels.First(l => l.name == (string)data[0]);
            ChangeLevel(false, false);
        }
    }

    /// <summary>
    /// The game's pick: a run level at random, other than the current one.
    /// </summary>
    public void SetRunLevel()
    {
        List<Level> choices = levels.Where(l => l != levelCurrent).ToList();
        if (choices.Count > 0)
        {
            levelCurrent = choices[Random.Range(0, choices.Count)];
            System.Console.WriteLine("[game] picked the next run level: " + levelCurrent.name);
        }
    }

    public void ChangeLevel(bool _completedLevel, bool _levelFailed, ChangeLevelType _changeLevelType = ChangeLevelType.Normal)
    {
        levelPrevious = levelCurrent;
        if (_levelFailed)
        {
            gameOver = true;
        }
        if (_completedLevel)
        {
            levelsCompleted++;
            SetRunLevel();
        }
        System.Console.WriteLine("[game] loading level " + levelCurrent.name + " at " + Time.time.ToString("0.0") + " s");
        SceneManager.LoadScene(levelCurrent.name);
        LoadingUI.instance.StartLoading();
        LevelScene.Build();
        if (PhotonNetwork.IsMasterClient)
        {
            object[] load = { levelCurrent.name, SceneManager.GetActiveScene().handle };
            PhotonNetwork.RaiseEvent(LevelEventCode, load, new RaiseEventOptions { Receivers = ReceiverGroup.Others }, SendOptions.SendReliable);
        }
    }
}
