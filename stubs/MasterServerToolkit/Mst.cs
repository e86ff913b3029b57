// Stand-in for MasterServerToolkit: Mst (this peer's client of the master, the argument names), MstProperties and the
// packets the game reads.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MasterServerToolkit.MasterServer
{
    public static class Mst
    {
        public static class Client
        {
            public static class Auth
            {
                public static bool IsSignedIn { get; internal set; }
            }

            public static class Rooms
            {
                public static RoomAccessPacket ReceivedAccess { get; internal set; }
                public static bool HasAccess => ReceivedAccess != null;
            }

            /// <summary>
            /// FindGames runs its callback at once, before it returns, while MasterServerToolkit
            /// runs it only when the master answers the request.
            /// </summary>
            public static class Matchmaker
            {
                /// <summary>The registered rooms (none when not connected to the master).</summary>
                public static void FindGames(Action<List<GameInfoPacket>> callback) => callback(MstLink.Rooms());
            }
        }

        public static class Args
        {
            /// <summary>The option keys of a room.</summary>
            public static class Names
            {
                public const string RoomName = "-roomName", RoomPassword = "-roomPassword", RoomMaxConnections = "-roomMaxConnections",
                    MapName = "-mapName", MatchType = "-matchType", Version = "-version", Hash = "-hash";
            }
        }
    }

    /// <summary>String keys and values.</summary>
    public class MstProperties
    {
        readonly Dictionary<string, string> _values;

        public MstProperties() => _values = new Dictionary<string, string>();
        internal MstProperties(Dictionary<string, string> values) => _values = new Dictionary<string, string>(values);
        internal Dictionary<string, string> ToDictionary() => new Dictionary<string, string>(_values);

        public void Add(string key, string value) => _values.Add(key, value);
        public void Add(string key, int value) => Add(key, value.ToString());
        public void Set(string key, string value) => _values[key] = value;
        public string AsString(string key, string defValue = "") => _values.TryGetValue(key, out string value) ? value : defValue;
        public T AsEnum<T>(string key, T defValue) where T : struct, Enum => Enum.TryParse(AsString(key, null), true, out T value) ? value : defValue;
        public string ToReadableString(string itemsSeparator, string kvpSeparator) => string.Join(itemsSeparator, _values.Select(p => p.Key + kvpSeparator + p.Value));
    }

    public class GameInfoPacket
    {
        public int Id { get; set; }
        public string Name { get; set; }
        internal string Address;
        public int OnlinePlayers { get; set; }
        public int MaxPlayers { get; set; }
        public MstProperties Properties { get; set; }
    }

    public class RoomAccessPacket
    {
        public MstProperties CustomOptions { get; set; }
    }
}
