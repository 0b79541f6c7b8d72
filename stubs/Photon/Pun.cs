// Stands in for Photon PUN (Photon.Pun): PhotonNetwork, PhotonView and RPCs. Photon's servers can't be had here,
// so a room is a text file that every member appends its events and RPCs to (one line each) and reads each frame.
// Line: kind, sender actor, receivers/target, then for "event" the code and content, for "rpc" the view id, the
// sender's scene handle, the method and its parameters; all tab-separated. Values are tagged: n (null), i<int>,
// s<escaped string>, a<count> followed by that many values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Photon.Pun
{
    /// <summary>
    /// Lacks PUN's AllViaServer and AllBufferedViaServer targets.
    /// </summary>
    public enum RpcTarget
    {
        All,
        Others,
        MasterClient,
        AllBuffered,
        OthersBuffered
    }

    /// <summary>
    /// Carries only the sender, while PUN's PhotonMessageInfo also gives the PhotonView and the
    /// send time.
    /// </summary>
    public struct PhotonMessageInfo
    {
        public readonly Player Sender;

        public PhotonMessageInfo(Player sender)
        {
            Sender = sender;
        }
    }

    public static class PhotonNetwork
    {
        private static readonly LoadBalancingClient _client = new LoadBalancingClient();
        private static readonly List<PendingRpc> _pending = new List<PendingRpc>();
        private static string _path;
        private static long _joinPos;
        private static long _readPos;
        private static int _actor;
        private static GameObject _mono;

        public static LoadBalancingClient NetworkingClient => _client;
        public static bool InRoom => CurrentRoom != null;
        public static Player LocalPlayer { get; private set; }
        /// <summary>
        /// Fixed to actor 1 here; in PUN the master client can change, such as when the master
        /// leaves the room.
        /// </summary>
        public static bool IsMasterClient => InRoom && _actor == 1;
        public static Room CurrentRoom { get; private set; }

        /// <summary>Stand-in only: joins the room kept in roomFile as actor actorNumber of playerCount.</summary>
        public static void JoinRoom(string roomFile, int actorNumber, int playerCount)
        {
            LeaveRoom();
            _path = Path.GetFullPath(roomFile);
            using (FileStream file = new FileStream(_path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
            {
                _joinPos = file.Length;
            }
            _readPos = 0;
            _actor = actorNumber;
            LocalPlayer = new Player(actorNumber, true);
            // The room is set at once and no callback follows, unlike PUN, where JoinRoom only
            // asks the server and the room comes later with OnJoinedRoom.
            CurrentRoom = new Room(Path.GetFileNameWithoutExtension(roomFile), playerCount);
            _mono = new GameObject("PhotonMono");
            _mono.AddComponent<PhotonHandler>();
            UnityEngine.Object.DontDestroyOnLoad(_mono);
            Console.WriteLine($"[photon] joined room {CurrentRoom.Name} as actor {actorNumber} of {playerCount}");
        }

        /// <summary>Stand-in only: leaves the room and goes back offline.</summary>
        public static void LeaveRoom()
        {
            // Leaving happens within this call, unlike PUN's LeaveRoom, which returns a bool and
            // finishes later through OnLeftRoom.
            if (!InRoom)
            {
                return;
            }
            Console.WriteLine($"[photon] actor {_actor} left room {CurrentRoom.Name}");
            if (_mono != null)
            {
                UnityEngine.Object.Destroy(_mono);
            }
            _mono = null;
            CurrentRoom = null;
            LocalPlayer = null;
            _pending.Clear();
        }

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom)
            {
                return false;
            }
            ReceiverGroup to = raiseEventOptions != null ? raiseEventOptions.Receivers : ReceiverGroup.Others;
            Console.WriteLine($"[photon] actor {_actor} sends event {eventCode} to {to}: {Format(eventContent)}");
            Write($"event\t{_actor}\t{to}\t{eventCode}\t{Encode(eventContent)}");
            return true;
        }

        internal static void SendRpc(PhotonView view, string method, RpcTarget target, object[] args)
        {
            bool local = target == RpcTarget.All || target == RpcTarget.AllBuffered;
            if (InRoom)
            {
                Console.WriteLine($"[photon] actor {_actor} sends RPC {method} to {target} on view {view.ViewID}{Shown(args)}");
                Write($"rpc\t{_actor}\t{target}\t{view.ViewID}\t{SceneManager.GetActiveScene().handle}\t{method}\t{Encode(args)}");
                local |= target == RpcTarget.MasterClient && _actor == 1;
            }
            if (local)
            {
                Deliver(view, method, args, LocalPlayer);
            }
        }

        /// <summary>Reads the lines appended since the last read and hands on those meant for this member.</summary>
        internal static void Poll()
        {
            if (!InRoom)
            {
                return;
            }
            byte[] bytes;
            using (FileStream file = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                bytes = new byte[file.Length - _readPos];
                file.Position = _readPos;
                file.ReadExactly(bytes);
            }
            int start = 0;
            for (int i = 0; i < bytes.Length && InRoom; i++)
            {
                if (bytes[i] == (byte)'\n')
                {
                    bool old = _readPos + start < _joinPos;
                    Receive(Encoding.UTF8.GetString(bytes, start, i - start).Split('\t'), old);
                    start = i + 1;
                }
            }
            _readPos += start;

            // An RPC waits for its view: kept while its scene is current or still ahead, dropped once it is past.
            int scene = SceneManager.GetActiveScene().handle;
            foreach (PendingRpc rpc in _pending.ToArray())
            {
                PhotonView view = Engine.Objects<PhotonView>().FirstOrDefault(v => v != null && v.ViewID == rpc.ViewId && v.SceneHandle == rpc.Scene);
                if (view == null && rpc.Scene >= scene)
                {
                    continue;
                }
                _pending.Remove(rpc);
                if (view != null)
                {
                    Deliver(view, rpc.Method, rpc.Args, new Player(rpc.Sender, false));
                }
            }
        }

        private static void Receive(string[] f, bool old)
        {
            int sender = int.Parse(f[1]);
            int at = 4;
            if (f[0] == "event")
            {
                ReceiverGroup to = Enum.Parse<ReceiverGroup>(f[2]);
                if (old || to == ReceiverGroup.Others && sender == _actor || to == ReceiverGroup.MasterClient && _actor != 1)
                {
                    return;
                }
                byte code = byte.Parse(f[3]);
                object content = Decode(f, ref at);
                Console.WriteLine($"[photon] actor {_actor} receives event {code} from actor {sender}: {Format(content)}");
                _client.OnEvent(new EventData { Code = code, CustomData = content });
                return;
            }
            RpcTarget target = Enum.Parse<RpcTarget>(f[2]);
            bool buffered = target == RpcTarget.AllBuffered || target == RpcTarget.OthersBuffered;
            if (sender == _actor || old && !buffered || target == RpcTarget.MasterClient && _actor != 1)
            {
                return;
            }
            at = 6;
            _pending.Add(new PendingRpc { Sender = sender, ViewId = int.Parse(f[3]), Scene = int.Parse(f[4]), Method = f[5], Args = (object[])Decode(f, ref at) });
        }

        private static void Deliver(PhotonView view, string method, object[] args, Player sender)
        {
            if (sender != null)
            {
                Console.WriteLine($"[photon] actor {_actor} receives RPC {method} on view {view.ViewID} from actor {sender.ActorNumber}{Shown(args)}");
            }
            foreach (MonoBehaviour behaviour in view.gameObject.GetComponents<MonoBehaviour>())
            {
                // Any method with this name and a fitting parameter count is called, with no
                // [PunRPC] attribute needed, unlike PUN, which calls only methods marked with it.
                foreach (MethodInfo m in behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (m.Name != method)
                    {
                        continue;
                    }
                    object[] call = args;
                    if (ps.Length == args.Length + 1 && ps[args.Length].ParameterType == typeof(PhotonMessageInfo))
                    {
                        call = args.Append(new PhotonMessageInfo(sender)).ToArray();
                    }
                    else if (ps.Length != args.Length)
                    {
                        continue;
                    }
                    m.Invoke(behaviour, call);
                    break;
                }
            }
        }

        private static void Write(string line)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
            using (FileStream file = new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                file.Write(bytes, 0, bytes.Length);
                file.Flush();
            }
        }

        private static string Encode(object value)
        {
            switch (value)
            {
                case null:
                    return "n";
                case int i:
                    return "i" + i;
                case string s:
                    return "s" + Uri.EscapeDataString(s);
                case object[] a:
                    return "a" + a.Length + string.Concat(a.Select(e => "\t" + Encode(e)));
            }
            // Other types throw here, while Photon also serializes types such as bool, byte,
            // float, byte[] and Hashtable.
            throw new NotSupportedException("The Photon stand-in sends null, int, string and object[] only: " + value.GetType());
        }

        private static object Decode(string[] f, ref int at)
        {
            string token = f[at++];
            switch (token[0])
            {
                case 'i':
                    return int.Parse(token.Substring(1));
                case 's':
                    return Uri.UnescapeDataString(token.Substring(1));
                case 'a':
                    object[] a = new object[int.Parse(token.Substring(1))];
                    for (int k = 0; k < a.Length; k++)
                    {
                        a[k] = Decode(f, ref at);
                    }
                    return a;
            }
            return null;
        }

        private static string Format(object value)
        {
            return value is object[] a ? string.Join(", ", a.Select(Format)) : value == null ? "null" : value.ToString();
        }

        private static string Shown(object[] args)
        {
            return args.Length > 0 ? ": " + Format(args) : "";
        }

        private sealed class PendingRpc
        {
            public int Sender;
            public int ViewId;
            public int Scene;
            public string Method;
            public object[] Args;
        }
    }

    /// <summary>Sits on the "PhotonMono" object while in a room and reads the room every frame.</summary>
    internal sealed class PhotonHandler : MonoBehaviour
    {
        private void Update()
        {
            PhotonNetwork.Poll();
        }
    }

    public class PhotonView : MonoBehaviour
    {
        public List<Component> ObservedComponents;

        /// <summary>The scene this view was made in; an RPC reaches it only from a sender in that scene.</summary>
        internal readonly int SceneHandle = SceneManager.GetActiveScene().handle;

        public int ViewID { get; set; }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            PhotonNetwork.SendRpc(this, methodName, target, parameters ?? new object[0]);
        }
    }
}
