/*
 * Stand-in for the game's directors and players: EnvironmentDirector (fog and ambient light from
 * the level), PostProcessing and the music directors, GameDirector (the player list and the game
 * state, Main once the level is generated), the local PlayerController with its PlayerAvatar,
 * CameraPosition, and SemiFunc, whose UI messages print what a player reads.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class EnvironmentDirector : MonoBehaviour
{
    public static EnvironmentDirector Instance;

    private bool SetupDone;
    private Camera MainCamera;
    private Color AmbientColor;
    private Color AmbientColorNew;
    private Color AmbientColorPrevious;
    private Color AmbientColorAdaptation;
    private Color AmbientColorAdaptationNew;
    private Color AmbientColorAdaptationPrevious;
    private float DarkAdaptationLerp;
    private Color FogColor;
    private Color FogColorNew;
    private Color FogColorPrevious;
    private float FogStartDistance;
    private float FogStartDistanceNew;
    private float FogStartDistancePrevious;
    private float FogEndDistance;
    private float FogEndDistanceNew;
    private float FogEndDistancePrevious;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// The game's own setup: fog and ambient light from the level in play, the main camera's
    /// background and far clip to match.
    /// </summary>
    public void Setup()
    {
        Level level = LevelGenerator.Instance.Level;
        FogColor = FogColorNew = FogColorPrevious = level.FogColor;
        FogStartDistance = FogStartDistanceNew = FogStartDistancePrevious = level.FogStartDistance;
        FogEndDistance = FogEndDistanceNew = FogEndDistancePrevious = level.FogEndDistance;
        AmbientColor = AmbientColorNew = AmbientColorPrevious = level.AmbientColor;
        AmbientColorAdaptation = AmbientColorAdaptationNew = AmbientColorAdaptationPrevious = level.AmbientColorAdaptation;
        RenderSettings.fogColor = FogColor;
        RenderSettings.fogStartDistance = FogStartDistance;
        RenderSettings.fogEndDistance = FogEndDistance;
        RenderSettings.ambientLight = AmbientColor;
        MainCamera = Camera.main;
        MainCamera.backgroundColor = FogColor;
        MainCamera.farClipPlane = FogEndDistance;
        DarkAdaptationLerp = 1f;
        SetupDone = true;
        System.Console.WriteLine("[game] environment set up for " + level.name);
    }
}

public class PostProcessing : MonoBehaviour
{
    public static PostProcessing Instance;

    private void Awake()
    {
        Instance = this;
    }

    public void Setup()
    {
    }
}

public class LevelMusic : MonoBehaviour
{
    public static LevelMusic instance;

    private void Awake()
    {
        instance = this;
    }

    public void Setup()
    {
    }
}

public class ConstantMusic : MonoBehaviour
{
    public static ConstantMusic instance;

    private void Awake()
    {
        instance = this;
    }

    public void Setup()
    {
    }
}

public class GameDirector : MonoBehaviour
{
    public enum gameState
    {
        Load,
        Start,
        Main,
        End
    }

    public static GameDirector instance;

    public List<PlayerAvatar> PlayerList = new List<PlayerAvatar>();
    public gameState currentState = gameState.Load;
    public int Seed;

    private void Awake()
    {
        instance = this;
        Seed = Random.Range(0, int.MaxValue);
    }

    private void Update()
    {
        if (currentState == gameState.Load && LevelGenerator.Instance != null && LevelGenerator.Instance.Generated)
        {
            currentState = gameState.Main;
            System.Console.WriteLine("[game] " + LevelGenerator.Instance.Level.name + " is in play");
        }
    }
}

public class PlayerAvatar : MonoBehaviour
{
    private bool isDisabled;
    private bool deadSet;
    private PlayerTumble tumble;

    private void Awake()
    {
        tumble = gameObject.AddComponent<PlayerTumble>();
        GameDirector.instance.PlayerList.Add(this);
    }
}

public class PlayerTumble : MonoBehaviour
{
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;

    public PlayerAvatar playerAvatarScript;
    public float InputDisableTimer;

    private void Awake()
    {
        instance = this;
    }

    public void InputDisable(float time)
    {
        InputDisableTimer = time;
    }

    private void Update()
    {
        InputDisableTimer = Mathf.Max(0f, InputDisableTimer - Time.deltaTime);
    }
}

public class CameraPosition : MonoBehaviour
{
    public static CameraPosition instance;

    public Vector3 OverridePositionTarget;
    public float OverridePositionTimer;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Holds the camera at the position for the given seconds.
    /// </summary>
    public void OverridePosition(Vector3 position, float time)
    {
        OverridePositionTarget = position;
        OverridePositionTimer = time;
    }

    private void Update()
    {
        if (OverridePositionTimer > 0f)
        {
            OverridePositionTimer -= Time.deltaTime;
            transform.position = OverridePositionTarget;
        }
    }
}

public static class SemiFunc
{
    public static bool IsMultiplayer()
    {
        return PhotonNetwork.InRoom;
    }

    public static bool IsMasterClientOrSingleplayer()
    {
        return !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;
    }

    public static void UIBigMessage(string message, string emoji, float size, Color colorMain, Color colorFlash)
    {
        System.Console.WriteLine("[big message] " + message + " (at " + Time.time.ToString("0.0") + " s)");
    }

    public static void UIFocusText(string message, Color colorMain, Color colorFlash, float time)
    {
        System.Console.WriteLine("[focus] " + message);
    }
}
