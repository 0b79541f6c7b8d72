/*
 * Runs the hub gallery and its level vote. GenerateLevel drives the LevelGenerator through its
 * states, builds one start-room module with spawn points, linked level points and a painting per
 * level, and does nav mesh and player spawn on the master before Activate. Update drops everything
 * on a scene change or when the current level is not the hub, counts the vote down, and pins
 * players who have voted to a spectate camera. Votes reach the master directly or by raised event,
 * and the master keeps one per actor, recounts them and raises the tally. The master resolves once
 * everyone has voted or the timer ends, raises the winner, and after a delay sets levelCurrent and
 * changes level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.AI.Navigation;

namespace Alranix.REPO.Repo64
{
    // Builds a gallery hall with one painting per level and runs a crew vote on which
    // level comes next. The master tallies the votes, picks the winner and loads it.
    internal sealed class Repo64Runtime : MonoBehaviour
    {
        /// <summary>
        /// Set both by EnsureHost and by Awake, so it points at the last component created.
        /// </summary>
        public static Repo64Runtime Instance { get; private set; }

        private Repo64World _world;
        private Transform _root;
        private Transform _moduleRoot;
        /// <summary>
        /// Handle of the scene the gallery was built in. HandleSceneTransition deactivates when the
        /// active scene's handle differs from it, and it starts at -1 before any build.
        /// </summary>
        private int _sceneHandle = -1;
        private bool _active;
        /// <summary>
        /// Set by ComputeSeed just before BuildLevel and passed to Repo64World.Build.
        /// </summary>
        private int _seed;

        // The vote. Votes tally on the master and ride a raise to everyone.
        private readonly List<Level> _levels = new List<Level>();
        /// <summary>
        /// Votes per painting, indexed like _levels and sized in BuildLevel. On clients the
        /// master's tally replaces it.
        /// </summary>
        private int[] _voteCounts = Array.Empty<int>();
        /// <summary>
        /// Maps actor number to chosen level index, filled on the master only. A second vote from
        /// the same actor overwrites the first, so each actor counts once.
        /// </summary>
        private readonly Dictionary<int, int> _votes = new Dictionary<int, int>();
        /// <summary>
        /// Moves from Loading to Voting to Resolving, and Deactivate puts it back to Loading.
        /// </summary>
        private Repo64Phase _phase;
        private bool _localVoted;
        private int _localChoice = -1;
        /// <summary>
        /// Counts down on every machine for the on-screen seconds, but only the master's copy
        /// triggers ResolveVote.
        /// </summary>
        private float _voteTimer;
        /// <summary>
        /// Guards ResolveVote so a winner is picked at most once per activation.
        /// </summary>
        private bool _resolved;
        /// <summary>
        /// Seconds until the next reminder text.
        /// </summary>
        private float _voteNag;
        /// <summary>
        /// After a vote, further painting entries are ignored for 1.5 seconds.
        /// </summary>
        private float _enterCooldown;

        public static Repo64Runtime EnsureHost()
        {
            if (Instance != null)
            {
                return Instance;
            }
            // The object must be a root object, because DontDestroyOnLoad only keeps root
            // GameObjects across scene loads.
            GameObject host = new GameObject("Repo64 Runtime") { transform = { parent = null } };
            // Keeps the host out of the hierarchy view and out of saved scenes.
            host.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(host);
            Instance = host.AddComponent<Repo64Runtime>();
            return Instance;
        }

        public static IEnumerator EmptyCoroutine()
        {
            yield break;
        }

        private void Awake()
        {
            Instance = this;
            Repo64Audio.LoadMusicAsync(this);
        }

        private void Update()
        {
            // Runs before the _active check so the scene handle is tracked even while the gallery
            // is idle.
            HandleSceneTransition();
            if (!_active)
            {
                return;
            }
            // Leaving the hub level tears the vote down even when the scene handle has not
            // changed.
            if (!Repo64Plugin.IsHubLevel(RunManager.instance != null ? RunManager.instance.levelCurrent : null))
            {
                Deactivate();
                return;
            }
            float dt = Time.deltaTime;
            // Read every frame because the master role can move between players mid-session.
            bool host = SemiFunc.IsMasterClientOrSingleplayer();
            if (_enterCooldown > 0f)
            {
                _enterCooldown -= dt;
            }

            // Walked past the gallery? Keep them watching until the vote decides.
            if (_localVoted && _phase != Repo64Phase.Loading)
            {
                // Each call renews a 0.25s input lock and a 0.3s camera override, so both lapse
                // shortly after this stops being called. That happens once Deactivate clears
                // _localVoted or the phase returns to Loading.
                HoldSpectate();
            }
            UpdateVoting(dt, host);
        }

        // ----- vote -----

        private void HoldSpectate()
        {
            if (PlayerController.instance != null)
            {
                PlayerController.instance.InputDisable(0.25f);
            }
            if (CameraPosition.instance != null && _moduleRoot != null)
            {
                // TransformPoint turns the local spot into world space relative to the module, so
                // the camera follows wherever the module was placed.
                CameraPosition.instance.OverridePosition(_moduleRoot.TransformPoint(SpectateLocal()), 0.3f);
            }
        }

        // A safe standing spot in the middle of the hall, facing the paintings.
        private Vector3 SpectateLocal()
        {
            return new Vector3(0f, 5.5f, 0f);
        }

        private void UpdateVoting(float dt, bool host)
        {
            if (_phase != Repo64Phase.Voting)
            {
                return;
            }
            _voteNag -= dt;
            // Reminders show every 2.5 seconds. CeilToInt rounds the seconds left up, so 3.2s
            // shows as 4, and a negative timer shows 0.
            if (_voteNag <= 0f)
            {
                _voteNag = 2.5f;
                int left = Mathf.CeilToInt(Mathf.Max(0f, _voteTimer));
                if (_localVoted)
                {
                    SemiFunc.UIFocusText("You voted for " + ChoiceTitle() + ". Watching the crew decide... " + left + "s",
                        new Color(0.7f, 0.9f, 1f), Color.white, 2.5f);
                }
                else
                {
                    SemiFunc.UIFocusText("Walk into a painting to vote for a level. " + left + "s left.",
                        new Color(0.95f, 0.9f, 0.5f), Color.white, 2.5f);
                }
            }
            _voteTimer -= dt;
            if (host)
            {
                // This runs every frame after expiry, but ResolveVote returns early once _resolved
                // is set, so only the first call acts.
                if (_voteTimer <= 0f)
                {
                    ResolveVote();
                }
            }
        }

        /// <summary>
        /// Takes over level generation for the hub. It waits for all players to be ready, resets
        /// the generator's fields, builds the gallery, sets up the environment and music, and then
        /// does nav mesh and spawning on the master while clients wait for Generated. Only then
        /// does it call Activate.
        /// </summary>
        public IEnumerator GenerateLevel(LevelGenerator generator)
        {
            // Hooked before any vote or tally event can arrive.
            Repo64Plugin.EnsurePhotonHooked();
            yield return new WaitForSeconds(0.2f);
            // Singleplayer marks itself ready, while multiplayer waits on the other players in the
            // loop below.
            if (!SemiFunc.IsMultiplayer())
            {
                Repo64Access.SetAllPlayersReady(generator, true);
            }
            while (!Repo64Access.GetAllPlayersReady(generator))
            {
                // The generator's State is held at Load for as long as the loop waits.
                generator.State = LevelGenerator.LevelState.Load;
                yield return new WaitForSeconds(0.1f);
            }
            yield return new WaitForSeconds(0.2f);

            generator.Level = RunManager.instance.levelCurrent;
            Repo64Access.SetLevelPrevious(RunManager.instance, generator.Level);
            generator.Generated = false;
            Repo64Access.SetEnemyReady(generator, true);
            Repo64Access.SetModulesSpawned(generator, 0);
            Repo64Access.SetPlayerSpawnedCount(generator, 0);
            generator.LevelPathPoints = new List<LevelPoint>();
            generator.LevelPathTruck = null;
            generator.State = LevelGenerator.LevelState.Tiles;

            // The seed must exist before BuildLevel, because Repo64World.Build seeds Unity's
            // random generator with it.
            _seed = ComputeSeed();
            BuildLevel(generator);

            // Records this scene as the current one so the next HandleSceneTransition does not see
            // it as a change and deactivate.
            _sceneHandle = SceneManager.GetActiveScene().handle;
            yield return new WaitForSeconds(0.2f);

            // Game systems that react to the generated level.
            if (EnvironmentDirector.Instance)
            {
                EnvironmentDirector.Instance.Setup();
            }
            if (PostProcessing.Instance)
            {
                PostProcessing.Instance.Setup();
            }
            if (LevelMusic.instance)
            {
                LevelMusic.instance.Setup();
            }
            if (ConstantMusic.instance)
            {
                ConstantMusic.instance.Setup();
            }

            // Navigation and player spawn are master work; clients wait for generation to finish.
            if (SemiFunc.IsMasterClientOrSingleplayer())
            {
                NavMeshSurface surface = generator.GetComponent<NavMeshSurface>();
                if (surface != null)
                {
                    // Bakes from the physics colliders of every object on every layer, since a
                    // layerMask of -1 has all bits set, and uses area 0 as the default.
                    surface.collectObjects = CollectObjects.All;
                    surface.useGeometry = UnityEngine.AI.NavMeshCollectGeometry.PhysicsColliders;
                    surface.layerMask = -1;
                    surface.defaultArea = 0;
                }
                generator.NavMeshSetup();
                yield return null;

                while (GameDirector.instance == null || GameDirector.instance.PlayerList.Count == 0)
                {
                    generator.State = LevelGenerator.LevelState.PlayerSetup;
                    yield return new WaitForSeconds(0.1f);
                }
                generator.PlayerSpawn();
                yield return null;
                // Waits until the spawned count reaches the number of listed players, keeping
                // State at PlayerSpawn meanwhile.
                while (Repo64Access.GetPlayerSpawnedCount(generator) < GameDirector.instance.PlayerList.Count)
                {
                    generator.State = LevelGenerator.LevelState.PlayerSpawn;
                    yield return new WaitForSeconds(0.1f);
                }

                if (SemiFunc.IsMultiplayer())
                {
                    // AllBuffered also delivers GenerateDone to players who join after it was
                    // sent.
                    generator.PhotonView.RPC("GenerateDone", RpcTarget.AllBuffered);
                }
                else
                {
                    Repo64Access.GenerateDone(generator);
                }
            }
            else
            {
                // Clients do no nav mesh or spawn work and simply poll until the master's
                // GenerateDone marks the level generated.
                while (!generator.Generated)
                {
                    yield return new WaitForSeconds(0.1f);
                }
            }
            yield return new WaitForSeconds(0.5f);
            Activate();
        }

        /// <summary>
        /// Clears the generator's level parent and builds the root and module objects, with the
        /// module set up as the start room. It then adds a trigger room volume, gathers levels,
        /// sizes the vote counts, builds the world and places spawn and level points.
        /// </summary>
        private void BuildLevel(LevelGenerator generator)
        {
            Repo64Materials.EnsureCreated();
            if (generator.LevelParent != null)
            {
                // Destroy takes effect at the end of the frame, so the children are still present
                // while this loop walks them backward.
                for (int i = generator.LevelParent.transform.childCount - 1; i >= 0; i--)
                {
                    UnityEngine.Object.Destroy(generator.LevelParent.transform.GetChild(i).gameObject);
                }
            }

            GameObject root = new GameObject("Repo64 Root");
            root.transform.SetParent(generator.LevelParent.transform, false);
            _root = root.transform;

            GameObject module = new GameObject("Repo64 Module");
            module.transform.SetParent(root.transform, false);
            _moduleRoot = module.transform;
            PhotonView view = module.AddComponent<PhotonView>();
            view.ObservedComponents = new List<Component>();
            // The module is configured through Repo64Access.ConfigureStartRoomModule with 0 and 0,
            // and a StartRoom component is added alongside it.
            Repo64Access.ConfigureStartRoomModule(module.AddComponent<Module>(), 0, 0);
            module.AddComponent<StartRoom>();

            GameObject volumeObject = new GameObject("Repo64 Room Volume");
            volumeObject.transform.SetParent(module.transform, false);
            RoomVolume roomVolume = volumeObject.AddComponent<RoomVolume>();
            BoxCollider box = volumeObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // Locally this covers x from -35 to 35, y from -12 to 28 and z from -30 to 30.
            box.size = new Vector3(70f, 40f, 60f);
            box.center = new Vector3(0f, 8f, 0f);

            // The order matters here: painting indices, _levels indices and _voteCounts indices
            // all come from this one list.
            GatherLevels();
            _voteCounts = new int[_levels.Count];
            _world = Repo64World.Build(module.transform, _seed, _levels);

            // Must follow Build, because it reads _world's spawn positions and player start.
            BuildSpawnPoints(module.transform, roomVolume, generator);
        }

        /// <summary>
        /// Fills _levels from the run's level list, skipping nulls, the hub and duplicates. It
        /// stops at MaxPaintings, or at 24 without settings. For example, [A, Hub, A, B] becomes
        /// [A, B].
        /// </summary>
        private void GatherLevels()
        {
            _levels.Clear();
            int max = Repo64Plugin.Settings != null ? Repo64Plugin.Settings.MaxPaintings.Value : 24;
            if (RunManager.instance == null || RunManager.instance.levels == null)
            {
                return;
            }
            foreach (Level level in RunManager.instance.levels)
            {
                if (level == null || level == Repo64Plugin.HubLevel || _levels.Contains(level))
                {
                    continue;
                }
                _levels.Add(level);
                // The count is checked after each Add, so exactly max levels are kept, and a max
                // of 0 or below still keeps one.
                if (_levels.Count >= max)
                {
                    break;
                }
            }
            Repo64Plugin.DebugLog("Repo64 gallery hung " + _levels.Count + " level painting(s).");
        }

        private void BuildSpawnPoints(Transform parent, RoomVolume roomVolume, LevelGenerator generator)
        {
            foreach (Vector3 position in _world.SpawnPositions)
            {
                GameObject spawn = new GameObject("Repo64 Spawn");
                spawn.transform.SetParent(parent, false);
                spawn.transform.localPosition = position;
                // Every spawn point faces local +Z.
                spawn.transform.localRotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
                spawn.AddComponent<SpawnPoint>();
            }

            // Adds a truck point at the player start and a plain point 4 units further along z.
            // Each lists the other as connected, so the path graph gets one edge.
            LevelPoint truck = CreateLevelPoint(parent, roomVolume, generator, _world.PlayerStart, truck: true);
            LevelPoint back = CreateLevelPoint(parent, roomVolume, generator, _world.PlayerStart + new Vector3(0f, 0f, 4f), truck: false);
            truck.ConnectedPoints = new List<LevelPoint> { back };
            back.ConnectedPoints = new List<LevelPoint> { truck };
        }

        private static LevelPoint CreateLevelPoint(Transform parent, RoomVolume roomVolume,
            LevelGenerator generator, Vector3 localPosition, bool truck)
        {
            GameObject pointObject = new GameObject("Repo64 Level Point");
            pointObject.layer = LayerMask.NameToLayer("Other");
            pointObject.transform.SetParent(parent, false);
            pointObject.transform.localPosition = localPosition;
            SphereCollider trigger = pointObject.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = 0.35f;
            LevelPoint point = pointObject.AddComponent<LevelPoint>();
            point.ConnectedPoints = new List<LevelPoint>();
            point.Room = roomVolume;
            point.Truck = truck;
            point.ModuleConnect = false;
            Repo64Access.MarkLevelPointInStartRoom(point, true);
            // Creates the path list if it is missing, so that Add below has a list to work on.
            if (generator.LevelPathPoints == null)
            {
                generator.LevelPathPoints = new List<LevelPoint>();
            }
            generator.LevelPathPoints.Add(point);
            return point;
        }

        // ----- lifecycle -----

        private void Activate()
        {
            _active = true;
            _phase = Repo64Phase.Loading;
            _localVoted = false;
            _localChoice = -1;
            _resolved = false;
            _votes.Clear();
            for (int i = 0; i < _voteCounts.Length; i++)
            {
                _voteCounts[i] = 0;
            }
            StartCoroutine(BeginVotingWhenReady());
            Repo64Plugin.DebugLog("Repo64 gallery active with " + _levels.Count + " level(s).");
        }

        // Hold off until the game is in play and the local player exists, with a 25s
        // failsafe so a stalled session cannot trap everyone.
        private IEnumerator BeginVotingWhenReady()
        {
            float waited = 0f;
            while (waited < 25f &&
                   (GameDirector.instance == null ||
                    GameDirector.instance.currentState != GameDirector.gameState.Main ||
                    PlayerController.instance == null ||
                    PlayerController.instance.playerAvatarScript == null))
            {
                // Accumulates frame time, so the 25 second limit is measured in real frames rather
                // than loop passes.
                waited += Time.deltaTime;
                yield return null;
            }
            yield return new WaitForSeconds(0.6f);
            // Rechecked after the waits because a deactivation in the meantime must not start a
            // vote.
            if (_active && _phase == Repo64Phase.Loading)
            {
                BeginVoting();
            }
        }

        private void BeginVoting()
        {
            _phase = Repo64Phase.Voting;
            // Uses VoteSeconds from settings, or 45 seconds without settings.
            _voteTimer = Repo64Plugin.Settings != null ? Repo64Plugin.Settings.VoteSeconds.Value : 45f;
            // The first reminder comes 1.5 seconds in, and after that every 2.5 seconds.
            _voteNag = 1.5f;
            Repo64Audio.PlayMusic(Repo64MusicTrack.Hub, true);
            SemiFunc.UIBigMessage("THE GALLERY OF REPO 64", "{!}", 32f,
                new Color(0.95f, 0.85f, 0.4f), Color.white);
            SemiFunc.UIFocusText("Walk into a painting to VOTE for the level. Most votes wins.",
                new Color(0.9f, 0.85f, 0.6f), Color.white, 5f);

            if (!SemiFunc.IsMasterClientOrSingleplayer())
            {
                // A client that starts late asks the master for the current tally. The master
                // answers through ReceiveTallyRequest and RecountAndBroadcast, so paintings show
                // the votes already cast.
                Repo64Plugin.RaiseToOthers(Repo64Plugin.TallyRequestEventCode, new object[] { 0 }, true);
            }
        }

        // Called on the walking client when a painting is entered.
        public void OnVote(int levelIndex)
        {
            // Each player gets one vote per activation, and only during Voting and outside the
            // entry cooldown.
            if (_phase != Repo64Phase.Voting || _localVoted || _enterCooldown > 0f)
            {
                return;
            }
            if (levelIndex < 0 || levelIndex >= _levels.Count)
            {
                return;
            }
            _enterCooldown = 1.5f;
            _localVoted = true;
            _localChoice = levelIndex;
            Repo64Audio.PlayWhoosh(LocalWorldPosition());
            if (levelIndex < _world.Paintings.Count)
            {
                _world.Paintings[levelIndex].MarkClaimed();
            }

            // The master records its own vote directly. A client raises [0, level, actor], which
            // the master handles in ReceiveVote.
            if (SemiFunc.IsMasterClientOrSingleplayer())
            {
                RegisterVote(LocalActor(), levelIndex);
            }
            else
            {
                Repo64Plugin.RaiseToOthers(Repo64Plugin.VoteEventCode, new object[] { 0, levelIndex, LocalActor() }, true);
            }
        }

        /// <summary>
        /// Runs on the master. It rejects out-of-range levels and votes outside Voting, stores or
        /// overwrites the actor's choice, then recounts and checks whether everyone has voted.
        /// </summary>
        private void RegisterVote(int actor, int levelIndex)
        {
            if (_phase != Repo64Phase.Voting || levelIndex < 0 || levelIndex >= _levels.Count)
            {
                return;
            }
            _votes[actor] = levelIndex;
            RecountAndBroadcast();
            CheckResolve();
        }

        /// <summary>
        /// Rebuilds the counts from _votes instead of adding to them, so a replaced vote moves
        /// cleanly. For example, votes {1:0, 2:2, 3:2} over three levels give [1, 0, 2]. The ints
        /// are boxed into an object array for the event, and the master applies the tally itself
        /// because the raise goes only to others.
        /// </summary>
        private void RecountAndBroadcast()
        {
            for (int i = 0; i < _voteCounts.Length; i++)
            {
                _voteCounts[i] = 0;
            }
            foreach (KeyValuePair<int, int> vote in _votes)
            {
                if (vote.Value >= 0 && vote.Value < _voteCounts.Length)
                {
                    _voteCounts[vote.Value]++;
                }
            }
            object[] raise = new object[_voteCounts.Length];
            for (int i = 0; i < _voteCounts.Length; i++)
            {
                raise[i] = _voteCounts[i];
            }
            Repo64Plugin.RaiseToOthers(Repo64Plugin.TallyEventCode, raise, true);
            ApplyTally(_voteCounts);
        }

        private void ApplyTally(int[] counts)
        {
            if (_world == null)
            {
                return;
            }
            // Stops at the shorter of the painting list and the counts.
            for (int i = 0; i < _world.Paintings.Count && i < counts.Length; i++)
            {
                _world.Paintings[i].SetVotes(counts[i]);
            }
        }

        private void CheckResolve()
        {
            if (!SemiFunc.IsMasterClientOrSingleplayer() || _resolved)
            {
                return;
            }
            // The player count is taken as the number of voters needed, with a floor of 1. With
            // four players, the fourth distinct actor's vote resolves the vote early.
            int needed = GameDirector.instance != null && GameDirector.instance.PlayerList != null
                ? GameDirector.instance.PlayerList.Count
                : 1;
            if (_votes.Count >= Mathf.Max(1, needed))
            {
                ResolveVote();
            }
        }

        // Master only. Raise the winner to the rest and apply locally.
        private void ResolveVote()
        {
            if (_resolved || !SemiFunc.IsMasterClientOrSingleplayer() || _levels.Count == 0)
            {
                return;
            }
            // Set before raising, so a second call in the same frame does nothing.
            _resolved = true;
            int winner = PickWinner();
            Repo64Plugin.RaiseToOthers(Repo64Plugin.WinnerEventCode, new object[] { winner }, true);
            ApplyResolve(winner);
        }

        // Most votes wins; a tie, or a vote nobody joined, is decided at random.
        private int PickWinner()
        {
            // Starts at -1 so the first count always becomes the best. For counts [2, 3, 3], best
            // becomes 3 and tied becomes [1, 2], and one of those is picked at random.
            int best = -1;
            List<int> tied = new List<int>();
            for (int i = 0; i < _voteCounts.Length; i++)
            {
                if (_voteCounts[i] > best)
                {
                    best = _voteCounts[i];
                    tied.Clear();
                    tied.Add(i);
                }
                else if (_voteCounts[i] == best)
                {
                    tied.Add(i);
                }
            }
            // This branch is reached only when every count is 0 or there are no counts, and it
            // then draws from all levels. ResolveVote has already ensured _levels is not empty.
            if (best <= 0)
            {
                return UnityEngine.Random.Range(0, _levels.Count);
            }
            return tied[UnityEngine.Random.Range(0, tied.Count)];
        }

        /// <summary>
        /// Runs on the master from ResolveVote and on clients from ReceiveWinner. Each machine
        /// shows the ripple, fanfare and message, but only the master loads the level.
        /// </summary>
        private void ApplyResolve(int winner)
        {
            if (winner < 0 || winner >= _levels.Count)
            {
                return;
            }
            _phase = Repo64Phase.Resolving;
            // Falls back to the asset name when the level has no narrative name.
            string name = !string.IsNullOrEmpty(_levels[winner].NarrativeName) ? _levels[winner].NarrativeName : _levels[winner].name;

            if (winner < _world.Paintings.Count)
            {
                _world.Paintings[winner].PlayRipple();
            }
            Repo64Audio.PlayFanfare(LocalWorldPosition());
            SemiFunc.UIBigMessage("THE CREW CHOSE: " + name.ToUpperInvariant(), "{!}", 36f,
                new Color(0.6f, 1f, 0.7f), Color.white);

            if (SemiFunc.IsMasterClientOrSingleplayer())
            {
                StartCoroutine(LoadWinnerRoutine(winner));
            }
        }

        private IEnumerator LoadWinnerRoutine(int winner)
        {

            // The 3.5 second wait lets the result play out first. The bounds are rechecked
            // afterwards because Deactivate can clear _levels during the wait.
            yield return new WaitForSeconds(3.5f);
            if (RunManager.instance != null && winner >= 0 && winner < _levels.Count)
            {
                RunManager.instance.levelCurrent = _levels[winner];
                RunManager.instance.ChangeLevel(false, false, RunManager.ChangeLevelType.Normal);
            }
        }

        private string ChoiceTitle()
        {
            if (_localChoice < 0 || _localChoice >= _levels.Count)
            {
                return "a level";
            }
            return string.IsNullOrEmpty(_levels[_localChoice].NarrativeName) ? _levels[_localChoice].name : _levels[_localChoice].NarrativeName;
        }

        /// <summary>
        /// Counts voters the same way CheckResolve does: the listed players, at least 1.
        /// </summary>
        public int ExpectedVoters()
        {
            int players = GameDirector.instance != null && GameDirector.instance.PlayerList != null
                ? GameDirector.instance.PlayerList.Count
                : 1;
            return Mathf.Max(1, players);
        }

        private Vector3 LocalWorldPosition()
        {
            PlayerAvatar avatar = LocalAvatar();
            return avatar != null ? avatar.transform.position : Vector3.zero;
        }

        private static PlayerAvatar LocalAvatar()
        {
            return PlayerController.instance != null ? PlayerController.instance.playerAvatarScript : null;
        }

        private static int LocalActor()
        {
            // Returns 1 outside a Photon room, so a singleplayer vote is stored under actor 1.
            return PhotonNetwork.InRoom && PhotonNetwork.LocalPlayer != null ? PhotonNetwork.LocalPlayer.ActorNumber : 1;
        }

        /// <summary>
        /// Mixes the game seed, levels completed, current level name and room name with a
        /// multiply-by-397-and-xor step. Strings go through StableHash, so the result depends only
        /// on these inputs.
        /// </summary>
        private int ComputeSeed()
        {
            int hash = 64;
            if (GameDirector.instance != null)
            {
                hash = (hash * 397) ^ GameDirector.instance.Seed;
            }
            if (RunManager.instance != null)
            {
                hash = (hash * 397) ^ RunManager.instance.levelsCompleted;
                if (RunManager.instance.levelCurrent != null)
                {
                    hash = (hash * 397) ^ StableHash(RunManager.instance.levelCurrent.name);
                }
            }
            if (PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom != null)
            {
                hash = (hash * 397) ^ StableHash(PhotonNetwork.CurrentRoom.Name);
            }
            // Clears the sign bit so the seed is never negative. For example, -5 becomes
            // 2147483643.
            return hash & int.MaxValue;
        }

        /// <summary>
        /// Unlike string.GetHashCode, this depends only on the characters. For "ab" it gives
        /// 23*31+97 = 810, then 810*31+98 = 25208, and longer strings wrap around on overflow in an
        /// unchecked context.
        /// </summary>
        private static int StableHash(string text)
        {
            int hash = 23;
            if (text == null)
            {
                return hash;
            }
            for (int i = 0; i < text.Length; i++)
            {
                hash = (hash * 31) + text[i];
            }
            return hash;
        }

        private void HandleSceneTransition()
        {
            // Any change of the active scene's handle counts as a transition, and it deactivates a
            // running gallery.
            int handle = SceneManager.GetActiveScene().handle;
            if (handle == _sceneHandle)
            {
                return;
            }
            _sceneHandle = handle;
            if (_active)
            {
                Deactivate();
            }
        }

        /// <summary>
        /// Stops the music and clears vote state, levels and world references. The next
        /// GenerateLevel builds all of them again.
        /// </summary>
        private void Deactivate()
        {
            if (!_active)
            {
                return;
            }
            _active = false;
            Repo64Audio.StopMusic();
            _phase = Repo64Phase.Loading;
            _localVoted = false;
            _resolved = false;
            _votes.Clear();
            _levels.Clear();
            _world = null;
            _root = null;
            _moduleRoot = null;
        }

        // ----- event receivers -----

        internal void ReceiveVote(object[] data)
        {
            if (data == null || data.Length < 3)
            {
                return;
            }
            // The payload is [sub, level, actor]. Any entry that is not a boxed int drops the
            // whole message.
            if (!(data[0] is int sub) || !(data[1] is int level) || !(data[2] is int actor))
            {
                return;
            }
            // Only sub 0 is handled, and only the master registers votes.
            if (sub == 0 && SemiFunc.IsMasterClientOrSingleplayer())
            {
                RegisterVote(actor, level);
            }
        }

        internal void ReceiveWinner(object[] data)
        {
            if (data == null || data.Length < 1 || !(data[0] is int winner))
            {
                return;
            }
            // ApplyResolve rejects out-of-range winners, so a winner outside this client's _levels
            // is ignored.
            ApplyResolve(winner);
        }

        internal void ReceiveTally(object[] data)
        {
            if (data == null)
            {
                return;
            }
            // The length is fixed to the local count array, so extra entries are dropped and
            // missing or non-int entries become 0. For example, with three paintings, data [2, 1]
            // becomes [2, 1, 0].
            int[] counts = new int[_voteCounts.Length];
            for (int i = 0; i < counts.Length && i < data.Length; i++)
            {
                counts[i] = data[i] is int number ? number : 0;
            }
            _voteCounts = counts;
            ApplyTally(counts);
        }

        internal void ReceiveTallyRequest(object[] data)
        {
            if (data == null || data.Length < 1 || !(data[0] is int sub))
            {
                return;
            }
            // Only the master answers, by recounting and raising the tally to everyone.
            if (sub == 0 && SemiFunc.IsMasterClientOrSingleplayer())
            {
                RecountAndBroadcast();
            }
        }

        public Color CurrentFogColor { get; private set; } = new Color(0.06f, 0.05f, 0.12f);
        public Color CurrentAmbientColor { get; private set; } = new Color(0.34f, 0.32f, 0.45f);
    }
}
