// Stand-in for MasterServerToolkit: the one master server of the run. The host holds it outside the peers' load
// contexts; each peer's copy of the stand-in reaches it only through the plain .NET delegates handed over by Attach.
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Transporting;
using Names = MasterServerToolkit.MasterServer.Mst.Args.Names;

namespace MasterServerToolkit.MasterServer
{
    public sealed class Master
    {
        sealed class Room
        {
            public int Id, OnlinePlayers;
            public string Address;
            public Peer Peer;
            public Dictionary<string, string> Options;
            public string Option(string key) => Options.TryGetValue(key, out string value) ? value : null;
            public int MaxPlayers => int.TryParse(Option(Names.RoomMaxConnections), out int max) ? max : 0;
        }

        readonly List<Room> _rooms = new List<Room>();
        readonly Dictionary<string, Dictionary<string, string>> _starting = new Dictionary<string, Dictionary<string, string>>();
        int _spawned;

        /// <summary>When false, connecting fails and the master answers no request.</summary>
        public bool Reachable = true;

        /// <summary>The host's spawner: starts a room-server peer listening at the address (second argument) with these
        /// options, attaches it and loads its Room scene; false when it cannot.</summary>
        public Func<Dictionary<string, string>, string, bool> Spawner;

        /// <summary>Links a peer the host has started to the master. A room server passes the address it listens at
        /// (its name by default) and gets the options it was spawned with.</summary>
        public void Attach(Peer peer, string address = null)
        {
            address ??= peer.Name;
            Dictionary<string, string> options = null;
            if (peer.IsServer && !_starting.Remove(address, out options)) options = new Dictionary<string, string>();
            Func<bool> reachable = () => Reachable;
            Func<Dictionary<string, string>, string> create = CreateRoom;
            Func<List<(int, string, string, int, int, Dictionary<string, string>)>> rooms = ListRooms;
            Func<int, string, string> access = Access;
            Func<Dictionary<string, string>, int> save = peer.IsServer ? o => SaveRoom(peer, address, o) : null;
            peer.Call("Stubs:MasterServerToolkit.MasterServer.MstLink", "Attach", reachable, create, rooms, access, options, save);
        }

        /// <summary>The number of clients on the room server at that address (wire it to Peers.ClientCount).</summary>
        public void SetOnlinePlayers(string address, int count)
        {
            foreach (Room room in _rooms)
                if (room.Address == address) room.OnlinePlayers = count;
        }

        string CreateRoom(Dictionary<string, string> options)
        {
            string address = "room" + ++_spawned;
            _starting[address] = new Dictionary<string, string>(options);
            if (Spawner != null && Spawner(new Dictionary<string, string>(options), address)) return address;
            _starting.Remove(address);
            return null;
        }

        int SaveRoom(Peer peer, string address, Dictionary<string, string> options)
        {
            Room room = _rooms.Find(r => r.Peer == peer);
            if (room == null) _rooms.Add(room = new Room { Id = _rooms.Count, Address = address, Peer = peer });
            room.Options = new Dictionary<string, string>(options);
            return room.Id;
        }

        List<(int, string, string, int, int, Dictionary<string, string>)> ListRooms()
            => _rooms.Where(r => r.Peer.Running).Select(r => (r.Id, r.Option(Names.RoomName) ?? r.Address, r.Address, r.OnlinePlayers, r.MaxPlayers,
                r.Options.Where(o => o.Key != Names.RoomPassword).ToDictionary(o => o.Key, o => o.Value))).ToList();

        /// <summary>Null when access is granted, else why not.</summary>
        string Access(int roomId, string password)
        {
            Room room = _rooms.Find(r => r.Id == roomId && r.Peer.Running);
            if (room == null) return "the room is gone";
            if (room.MaxPlayers > 0 && room.OnlinePlayers >= room.MaxPlayers) return "the room is full";
            return (room.Option(Names.RoomPassword) ?? "") == (password ?? "") ? null : "wrong password";
        }
    }

    /// <summary>Inside a peer: the delegates into the master, set by Master.Attach.</summary>
    internal static class MstLink
    {
        static Func<bool> _reachable;
        static Func<Dictionary<string, string>, string> _createRoom;
        static Func<List<(int id, string name, string address, int online, int max, Dictionary<string, string> options)>> _rooms;
        static Func<int, string, string> _access;
        static Func<Dictionary<string, string>, int> _saveRoom;
        /// <summary>The options a room server was spawned with; null in a client.</summary>
        internal static Dictionary<string, string> RoomOptions;
        internal static bool Connected;

        static void Attach(Func<bool> reachable, Func<Dictionary<string, string>, string> createRoom,
            Func<List<(int, string, string, int, int, Dictionary<string, string>)>> rooms, Func<int, string, string> access,
            Dictionary<string, string> roomOptions, Func<Dictionary<string, string>, int> saveRoom)
        {
            (_reachable, _createRoom, _rooms, _access, RoomOptions, _saveRoom) = (reachable, createRoom, rooms, access, roomOptions, saveRoom);
        }

        internal static bool Reachable => _reachable != null && _reachable();
        static bool Online => Connected && Reachable;

        /// <summary>The address of the room server being started, or null.</summary>
        internal static string CreateRoom(MstProperties options) => Online ? _createRoom(options.ToDictionary()) : null;

        internal static List<GameInfoPacket> Rooms() => !Online ? new List<GameInfoPacket>() : _rooms().Select(r => new GameInfoPacket
        {
            Id = r.id, Name = r.name, Address = r.address, OnlinePlayers = r.online, MaxPlayers = r.max, Properties = new MstProperties(r.options)
        }).ToList();

        internal static string Access(int roomId, string password) => Online ? _access(roomId, password) : "not connected to the master";

        /// <summary>Registers this room server's room or updates its options; its id, or -1.</summary>
        internal static int SaveRoom(MstProperties options) => _saveRoom != null && Reachable ? _saveRoom(options.ToDictionary()) : -1;
    }
}
