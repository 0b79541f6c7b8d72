/*
 * Stand-in for a level's scene in the game: LevelScene makes its objects when RunManager loads a
 * level, LevelGenerator runs the game's own plain generation (one module, one spawn point, the
 * environment, the players) and the pieces it places: Module, StartRoom, RoomVolume, SpawnPoint
 * and LevelPoint, whose Start runs a nav mesh check.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Unity.AI.Navigation;
using UnityEngine;

public static class LevelScene
{
    public static void Build()
    {
        new GameObject("Main Camera").AddComponent<Camera>();
        new GameObject("Camera Position").AddComponent<CameraPosition>();
        new GameObject("Environment Director").AddComponent<EnvironmentDirector>();
        new GameObject("Post Processing").AddComponent<PostProcessing>();
        new GameObject("Level Music").AddComponent<LevelMusic>();
        new GameObject("Constant Music").AddComponent<ConstantMusic>();
        new GameObject("Game Director").AddComponent<GameDirector>();

        GameObject generator = new GameObject("Level Generator");
        generator.AddComponent<PhotonView>().ViewID = 1;
        generator.AddComponent<NavMeshSurface>();
        GameObject levelParent = new GameObject("Level");
        levelParent.transform.SetParent(generator.transform, false);
        generator.AddComponent<LevelGenerator>().LevelParent = levelParent;

        int players = PhotonNetwork.InRoom ? PhotonNetwork.CurrentRoom.PlayerCount : 1;
        int local = PhotonNetwork.InRoom ? PhotonNetwork.LocalPlayer.ActorNumber : 1;
        for (int actor = 1; actor <= players; actor++)
        {
            PlayerAvatar avatar = new GameObject("Player " + actor).AddComponent<PlayerAvatar>();
            avatar.transform.position = new Vector3(0f, 1.4f, 0f);
            if (actor == local)
            {
                new GameObject("Player Controller").AddComponent<PlayerController>().playerAvatarScript = avatar;
            }
        }
    }
}

public class LevelGenerator : MonoBehaviour
{
    public enum LevelState
    {
        Start,
        Load,
        Tiles,
        StartRoom,
        PlayerSetup,
        PlayerSpawn,
        Done
    }

    public static LevelGenerator Instance;

    public Level Level;
    public LevelState State;
    public bool Generated;
    public GameObject LevelParent;
    public List<LevelPoint> LevelPathPoints = new List<LevelPoint>();
    public LevelPoint LevelPathTruck;
    public PhotonView PhotonView;
    private bool AllPlayersReady;
    private bool EnemyReady;
    private int ModulesSpawned;
    private int playerSpawned;
    private readonly HashSet<int> _readyPlayers = new HashSet<int>();

    private void Awake()
    {
        Instance = this;
        PhotonView = GetComponent<PhotonView>();
    }

    private void Start()
    {
        if (SemiFunc.IsMultiplayer())
        {
            PhotonView.RPC("PlayerReady", RpcTarget.AllBuffered);
        }
        StartCoroutine(Generate());
    }

    private void PlayerReady(PhotonMessageInfo info)
    {
        _readyPlayers.Add(info.Sender.ActorNumber);
        AllPlayersReady = _readyPlayers.Count >= PhotonNetwork.CurrentRoom.PlayerCount;
    }

    /// <summary>
    /// The game's own generation of a level: a start module with a spawn point and a level point.
    /// </summary>
    private IEnumerator Generate()
    {
        Level = RunManager.instance.levelCurrent;
        State = LevelState.Load;
        if (!SemiFunc.IsMultiplayer())
        {
            AllPlayersReady = true;
        }
        while (!AllPlayersReady)
        {
            yield return new WaitForSeconds(0.1f);
        }
        State = LevelState.Tiles;
        // The game's rooms take a while to lay out.
        yield return new WaitForSeconds(2f);
        GameObject module = new GameObject("Start Room Module");
        module.transform.SetParent(LevelParent.transform, false);
        module.AddComponent<Module>();
        module.AddComponent<StartRoom>();
        ModulesSpawned = 1;
        GameObject spawn = new GameObject("Spawn Point");
        spawn.transform.SetParent(module.transform, false);
        spawn.transform.localPosition = new Vector3(0f, 1.4f, 0f);
        spawn.AddComponent<SpawnPoint>();
        GameObject point = new GameObject("Level Point");
        point.transform.SetParent(module.transform, false);
        LevelPathPoints.Add(point.AddComponent<LevelPoint>());
        EnemyReady = true;
        System.Console.WriteLine("[game] generated " + Level.name + " the game's way");
        yield return new WaitForSeconds(0.2f);
        EnvironmentDirector.Instance.Setup();
        if (SemiFunc.IsMasterClientOrSingleplayer())
        {
            NavMeshSetup();
            PlayerSpawn();
            if (SemiFunc.IsMultiplayer())
            {
                PhotonView.RPC("GenerateDone", RpcTarget.AllBuffered);
            }
            else
            {
                GenerateDone(default);
            }
        }
    }

    private void GenerateDone(PhotonMessageInfo info)
    {
        Generated = true;
        State = LevelState.Done;
        System.Console.WriteLine("[game] level " + Level.name + " generated");
    }

    public void NavMeshSetup()
    {
        System.Console.WriteLine("[game] nav mesh built");
    }

    public void PlayerSpawn()
    {
        List<SpawnPoint> spawns = Engine.Objects<SpawnPoint>().ToList();
        foreach (PlayerAvatar player in GameDirector.instance.PlayerList)
        {
            if (spawns.Count > 0)
            {
                player.transform.position = spawns[playerSpawned % spawns.Count].transform.position;
            }
            playerSpawned++;
        }
    }
}

public class Module : MonoBehaviour
{
    private bool SetupDone;
    private bool StartRoom;
    private bool First;
    private int GridX;
    private int GridY;
    private bool _checklistDone;

    private void SetAllChecklist()
    {
        _checklistDone = true;
    }
}

public class StartRoom : MonoBehaviour
{
}

public class RoomVolume : MonoBehaviour
{
}

public class SpawnPoint : MonoBehaviour
{
}

public class LevelPoint : MonoBehaviour
{
    public List<LevelPoint> ConnectedPoints = new List<LevelPoint>();
    public RoomVolume Room;
    public bool Truck;
    public bool ModuleConnect;
    private bool inStartRoom;

    private void Start()
    {
        StartCoroutine(NavMeshCheck());
    }

    private IEnumerator NavMeshCheck()
    {
        yield return new WaitForSeconds(0.1f);
        System.Console.WriteLine("[game] level point " + name + " checked against the nav mesh");
    }
}
