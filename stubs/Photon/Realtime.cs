// Stands in for Photon Realtime (Photon.Realtime): the client's event hook, event options, players and the room.
using System;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;

        internal void OnEvent(EventData eventData)
        {
            EventReceived?.Invoke(eventData);
        }
    }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
    }

    public enum ReceiverGroup
    {
        Others = 0,
        All = 1,
        MasterClient = 2
    }

    public class Player
    {
        internal Player(int actorNumber, bool isLocal)
        {
            ActorNumber = actorNumber;
            IsLocal = isLocal;
        }

        public int ActorNumber { get; }
        /// <summary>
        /// Fixed to actor 1 here; in Photon the room's master can change, such as when it leaves.
        /// </summary>
        public bool IsMasterClient => ActorNumber == 1;
        public bool IsLocal { get; }
    }

    public class Room
    {
        internal Room(string name, int playerCount)
        {
            Name = name;
            PlayerCount = playerCount;
        }

        public string Name { get; }
        public int PlayerCount { get; }
    }
}
