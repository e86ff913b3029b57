/*
 * Reads the game's network types for FishNet. On load, InitializeOnce registers each Read method
 * with GenericReader<T>, so every RPC, broadcast or synced value of that type is read through it.
 * Each reader must read fields in exactly the order and width that its matching writer sends them,
 * or every later value in the packet shifts. Enums come as one byte or four, classes start with a
 * null flag, and structs are read field by field with no flag.
 */
using System.Runtime.InteropServices;
using FishNet.Serializing;
using UnityEngine;
namespace FishNet.Serializing.Generated
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public static class GeneratedReaders___Internal
    {

        /// <summary>
        /// Runs once on load, before the first packet needs these types; a type left out here has
        /// no registered reader.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void InitializeOnce()
        {
            GenericReader<General.Interface.ChatBroadcast>.SetRead((r) => { return ReadChatBroadcast(r); });
            GenericReader<General.Interface.ChatMessageType>.SetRead((r) => { return ReadChatMessageType(r); });
            GenericReader<General.TeamType>.SetRead((r) => { return ReadTeamType(r); });
            GenericReader<global::MatchMapType>.SetRead((r) => { return ReadMatchMapType(r); });
            GenericReader<global::MatchMapType[]>.SetRead((r) => { return ReadMatchMapTypeArray(r); });
            GenericReader<FishNet.Managing.Timing.PreciseTick>.SetRead((r) => { return ReadPreciseTick(r); });
            GenericReader<General.Interface.Interface_ChoseCharacter.CharacterInfo>.SetRead((r) => { return ReadCharacterInfo(r); });
            GenericReader<Game.Enemy.Enemy>.SetRead((r) => { return ReadEnemy(r); });
            GenericReader<Game.Loop.GamePlayerData>.SetRead((r) => { return ReadGamePlayerData(r); });
            GenericReader<global::MatchType>.SetRead((r) => { return ReadMatchType(r); });
            GenericReader<Game.Loop.TimerData>.SetRead((r) => { return ReadTimerData(r); });
            GenericReader<Game.Loop.CaptureData>.SetRead((r) => { return ReadCaptureData(r); });
            GenericReader<global::CapturePointInfo>.SetRead((r) => { return ReadCapturePointInfo(r); });
            GenericReader<System.Collections.Generic.List<global::CapturePointInfo>>.SetRead((r) => { return ReadCapturePointInfoList(r); });
            GenericReader<global::DamageData>.SetRead((r) => { return ReadDamageData(r); });
            GenericReader<UnityEngine.GameObject[]>.SetRead((r) => { return ReadGameObjectArray(r); });
            GenericReader<global::EffectType>.SetRead((r) => { return ReadEffectType(r); });
        }

        /// <summary>
        /// Reads two strings, then the message type as four bytes and the team as one byte, in
        /// WriteChatBroadcast's order.
        /// </summary>
        public static General.Interface.ChatBroadcast ReadChatBroadcast(Reader r)
        {
            return new General.Interface.ChatBroadcast()
            {
                Username = r.ReadStringAllocated()
            , Message = r.ReadStringAllocated()
            , MessageType = GeneratedReaders___Internal.ReadChatMessageType(r)
            , TeamType = GeneratedReaders___Internal.ReadTeamType(r)
            };
        }

        /// <summary>
        /// Read as a full Int32, four bytes, unlike the one-byte enums below.
        /// </summary>
        public static General.Interface.ChatMessageType ReadChatMessageType(Reader r) { return (General.Interface.ChatMessageType)r.ReadInt32(); }

        /// <summary>
        /// Reads one unpacked byte and casts it; nothing checks that the value is a defined
        /// TeamType member.
        /// </summary>
        public static General.TeamType ReadTeamType(Reader r) { return (General.TeamType)r.ReadUInt8Unpacked(); }

        /// <summary>
        /// Members 0 to 6 are defined, but any byte casts without error.
        /// </summary>
        public static global::MatchMapType ReadMatchMapType(Reader r) { return (global::MatchMapType)r.ReadUInt8Unpacked(); }

        /// <summary>
        /// Length and items come through FishNet's array helper, mirroring WriteArray on the
        /// sending side.
        /// </summary>
        public static global::MatchMapType[] ReadMatchMapTypeArray(Reader r) { return r.ReadArrayAllocated<global::MatchMapType>(); }

        /// <summary>
        /// Reads the tick, the double percent and the byte percent, in the order WritePreciseTick
        /// writes them.
        /// </summary>
        public static FishNet.Managing.Timing.PreciseTick ReadPreciseTick(Reader r)
        {
            return new FishNet.Managing.Timing.PreciseTick()
            {
                Tick = r.ReadUInt32()
            , PercentAsDouble = r.ReadDouble()
            , PercentAsByte = r.ReadUInt8Unpacked()
            };
        }

        public static General.Interface.Interface_ChoseCharacter.CharacterInfo ReadCharacterInfo(Reader r)
        {
            // A leading true means the sender had null and nothing else follows, so a null
            // CharacterInfo costs one boolean.
            if (r.ReadBoolean() == true)
                return null;
            // Only TeamType is read into the new instance.
            General.Interface.Interface_ChoseCharacter.CharacterInfo result = new General.Interface.Interface_ChoseCharacter.CharacterInfo();
            result.TeamType = GeneratedReaders___Internal.ReadTeamType(r);
            return result;
        }

        /// <summary>
        /// The Enemy comes as a reference to a NetworkBehaviour, not as its data, and is cast to
        /// Enemy.
        /// </summary>
        public static Game.Enemy.Enemy ReadEnemy(Reader r) { return (Game.Enemy.Enemy)r.ReadNetworkBehaviour(); }

        public static Game.Loop.GamePlayerData ReadGamePlayerData(Reader r)
        {
            // Same null flag as CharacterInfo: true ends the value at once.
            if (r.ReadBoolean() == true)
                return null;
            Game.Loop.GamePlayerData result = new Game.Loop.GamePlayerData();
            // Name, character index, level and score follow in writer order.
            result.Name = r.ReadStringAllocated();
            result.IndexCharacter = r.ReadInt32();
            result.Level = r.ReadInt32();
            result.Score = r.ReadInt32();
            return result;
        }

        /// <summary>
        /// One byte; members 0 to 5 are defined.
        /// </summary>
        public static global::MatchType ReadMatchType(Reader r) { return (global::MatchType)r.ReadUInt8Unpacked(); }

        public static Game.Loop.TimerData ReadTimerData(Reader r)
        {
            // Five floats and then three ints, in the fixed order of WriteTimerData.
            return new Game.Loop.TimerData()
            {
                TimePrepare = r.ReadSingle()
            , TimeFree = r.ReadSingle()
            , TimeKingOfTheHillBlue = r.ReadSingle()
            , TimeKingOfTheHillYellow = r.ReadSingle()
            , TimeMultiCapture = r.ReadSingle()
            , CountKillDeathmatchBlue = r.ReadInt32()
            , CountKillDeathmatchRed = r.ReadInt32()
            , MaxKillDeathmatch = r.ReadInt32()
            };
        }

        public static Game.Loop.CaptureData ReadCaptureData(Reader r)
        {
            // Unlike CapturePointInfo, the two team fields are separated by three others and
            // CaptureTime is included, so the two layouts cannot stand in for each other.
            return new Game.Loop.CaptureData()
            {
                ControllingTeam = GeneratedReaders___Internal.ReadTeamType(r)
            , CaptureProgress = r.ReadSingle()
            , MaxTimeToCapture = r.ReadSingle()
            , CaptureTime = r.ReadSingle()
            , IsCapturing = r.ReadBoolean()
            , CapturingTeam = GeneratedReaders___Internal.ReadTeamType(r)
            , PlayersInTriggerBlue = r.ReadInt32()
            , PlayersInTriggerYellow = r.ReadInt32()
            , IsBlocked = r.ReadBoolean()
            };
        }

        public static global::CapturePointInfo ReadCapturePointInfo(Reader r)
        {
            // A struct, so there is no null flag: both team bytes first, then progress, max time,
            // the capturing flag, the two player counts and the blocked flag.
            return new global::CapturePointInfo()
            {
                controllingTeam = GeneratedReaders___Internal.ReadTeamType(r)
            , capturingTeam = GeneratedReaders___Internal.ReadTeamType(r)
            , captureProgress = r.ReadSingle()
            , maxTimeToCapture = r.ReadSingle()
            , isCapturing = r.ReadBoolean()
            , bluePlayersInPoint = r.ReadInt32()
            , yellowPlayersInPoint = r.ReadInt32()
            , isBlocked = r.ReadBoolean()
            };
        }

        /// <summary>
        /// The list is read by FishNet's list helper; each item uses the CapturePointInfo layout.
        /// </summary>
        public static System.Collections.Generic.List<global::CapturePointInfo> ReadCapturePointInfoList(Reader r) { return r.ReadList<global::CapturePointInfo>(); }

        public static global::DamageData ReadDamageData(Reader r)
        {
            // EnemyObject is read as a reference to a NetworkObject, between the damage amount and
            // the flag.
            return new global::DamageData()
            {
                Damage = r.ReadInt32()
            , EnemyObject = r.ReadNetworkObject()
            , NeedApplayShooter = r.ReadBoolean()
            };
        }

        /// <summary>
        /// Length and items come through FishNet's array helper, using its GameObject reader for
        /// each item.
        /// </summary>
        public static UnityEngine.GameObject[] ReadGameObjectArray(Reader r) { return r.ReadArrayAllocated<UnityEngine.GameObject>(); }

        /// <summary>
        /// Four bytes, like ChatMessageType.
        /// </summary>
        public static global::EffectType ReadEffectType(Reader r) { return (global::EffectType)r.ReadInt32(); }
    }
}
