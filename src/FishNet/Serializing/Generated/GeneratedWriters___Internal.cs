/*
 * Writes the same network types for FishNet and mirrors the readers. InitializeOnce registers each
 * Write method with GenericWriter<T>, and each method can also be called as a Writer extension.
 * Field order and width here set the wire format. If a field, its order or an enum's width changes
 * on one side but not in the matching reader, everything after it in the packet is misread.
 * Classes start with a boolean null flag; structs and enums are written directly.
 */
using System.Runtime.InteropServices;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Transporting;
using FishNet.Serializing;
using System.Collections.Generic;
using FishNet.Broadcast;
using FishNet.Object.Synchronizing;
using UnityEngine;
using FishNet.Object;
using System.Runtime.CompilerServices;
namespace FishNet.Serializing.Generated
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public static class GeneratedWriters___Internal
    {
        /// <summary>
        /// Runs once on load, so every writer is registered before the first RPC or broadcast is
        /// sent.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void InitializeOnce()
        {
            GenericWriter<General.Interface.ChatBroadcast>.SetWrite((w, v) => { WriteChatBroadcast(w, v); });
            GenericWriter<General.Interface.ChatMessageType>.SetWrite((w, v) => { WriteChatMessageType(w, v); });
            GenericWriter<General.TeamType>.SetWrite((w, v) => { WriteTeamType(w, v); });
            GenericWriter<global::MatchMapType>.SetWrite((w, v) => { WriteMatchMapType(w, v); });
            GenericWriter<global::MatchMapType[]>.SetWrite((w, v) => { WriteMatchMapTypeArray(w, v); });
            GenericWriter<FishNet.Managing.Timing.PreciseTick>.SetWrite((w, v) => { WritePreciseTick(w, v); });
            GenericWriter<General.Interface.Interface_ChoseCharacter.CharacterInfo>.SetWrite((w, v) => { WriteCharacterInfo(w, v); });
            GenericWriter<Game.Enemy.Enemy>.SetWrite((w, v) => { WriteEnemy(w, v); });
            GenericWriter<Game.Loop.GamePlayerData>.SetWrite((w, v) => { WriteGamePlayerData(w, v); });
            GenericWriter<global::MatchType>.SetWrite((w, v) => { WriteMatchType(w, v); });
            GenericWriter<Game.Loop.TimerData>.SetWrite((w, v) => { WriteTimerData(w, v); });
            GenericWriter<Game.Loop.CaptureData>.SetWrite((w, v) => { WriteCaptureData(w, v); });
            GenericWriter<global::CapturePointInfo>.SetWrite((w, v) => { WriteCapturePointInfo(w, v); });
            GenericWriter<System.Collections.Generic.List<global::CapturePointInfo>>.SetWrite((w, v) => { WriteCapturePointInfoList(w, v); });
            GenericWriter<global::DamageData>.SetWrite((w, v) => { WriteDamageData(w, v); });
            GenericWriter<UnityEngine.GameObject[]>.SetWrite((w, v) => { WriteGameObjectArray(w, v); });
            GenericWriter<global::EffectType>.SetWrite((w, v) => { WriteEffectType(w, v); });
        }


        /// <summary>
        /// Two strings first, then the four-byte message type and the one-byte team, which is the
        /// order ReadChatBroadcast expects.
        /// </summary>
        public static void WriteChatBroadcast(this Writer writer, General.Interface.ChatBroadcast value)
        {
            writer.WriteString(value.Username);
            writer.WriteString(value.Message);
            GeneratedWriters___Internal.WriteChatMessageType(writer, value.MessageType);
            GeneratedWriters___Internal.WriteTeamType(writer, value.TeamType);
        }

        /// <summary>
        /// Cast to int and written as four bytes; ReadChatMessageType reads an Int32 to match.
        /// </summary>
        public static void WriteChatMessageType(this Writer writer, General.Interface.ChatMessageType value)
        {
            writer.WriteInt32((int)value);
        }

        /// <summary>
        /// One unpacked byte per team, so TeamType values must fit in a byte to survive the round
        /// trip.
        /// </summary>
        public static void WriteTeamType(this Writer writer, General.TeamType value)
        {
            writer.WriteUInt8Unpacked((byte)value);
        }

        /// <summary>
        /// One byte, the same width as MatchMapType's byte base type.
        /// </summary>
        public static void WriteMatchMapType(this Writer writer, global::MatchMapType value)
        {
            writer.WriteUInt8Unpacked((byte)value);
        }

        /// <summary>
        /// Length and items are handed to FishNet's array writer; ReadMatchMapTypeArray reads them
        /// back.
        /// </summary>
        public static void WriteMatchMapTypeArray(this Writer writer, global::MatchMapType[] value)
        {
            writer.WriteArray<global::MatchMapType>(value);
        }

        /// <summary>
        /// Tick first, then both forms of the percent; the reader depends on this order.
        /// </summary>
        public static void WritePreciseTick(this Writer writer, FishNet.Managing.Timing.PreciseTick value)
        {
            writer.WriteUInt32(value.Tick);
            writer.WriteDouble(value.PercentAsDouble);
            writer.WriteUInt8Unpacked(value.PercentAsByte);
        }

        public static void WriteCharacterInfo(this Writer writer, General.Interface.Interface_ChoseCharacter.CharacterInfo value)
        {
            // Null is sent as a single true. A non-null value is sent as false followed by its
            // fields.
            if (value == null)
            {
                writer.WriteBoolean(true);
                return;
            }
            else
            {
                writer.WriteBoolean(false);
            }

            // TeamType is the only field written after the flag.
            GeneratedWriters___Internal.WriteTeamType(writer, value.TeamType);
        }

        public static void WriteEnemy(this Writer writer, Game.Enemy.Enemy value)
        {
            // Sends a reference to the behaviour, not its data.
            writer.WriteNetworkBehaviour(value);
        }

        public static void WriteGamePlayerData(this Writer writer, Game.Loop.GamePlayerData value)
        {
            // Same null-flag scheme as WriteCharacterInfo.
            if (value == null)
            {
                writer.WriteBoolean(true);
                return;
            }
            else
            {
                writer.WriteBoolean(false);
            }

            // After the false flag come the name string and three Int32s: character index, level
            // and score.
            writer.WriteString(value.Name);
            writer.WriteInt32(value.IndexCharacter);
            writer.WriteInt32(value.Level);
            writer.WriteInt32(value.Score);
        }

        public static void WriteMatchType(this Writer writer, global::MatchType value)
        {
            // One byte, matching ReadMatchType.
            writer.WriteUInt8Unpacked((byte)value);
        }

        public static void WriteTimerData(this Writer writer, Game.Loop.TimerData value)
        {
            // Fixed eight-field layout: five floats, then the three Int32 kill counters.
            writer.WriteSingle(value.TimePrepare);
            writer.WriteSingle(value.TimeFree);
            writer.WriteSingle(value.TimeKingOfTheHillBlue);
            writer.WriteSingle(value.TimeKingOfTheHillYellow);
            writer.WriteSingle(value.TimeMultiCapture);
            writer.WriteInt32(value.CountKillDeathmatchBlue);
            writer.WriteInt32(value.CountKillDeathmatchRed);
            writer.WriteInt32(value.MaxKillDeathmatch);
        }

        public static void WriteCaptureData(this Writer writer, Game.Loop.CaptureData value)
        {
            // The field order differs from WriteCapturePointInfo, so each must stay in step with
            // its own reader.
            GeneratedWriters___Internal.WriteTeamType(writer, value.ControllingTeam);
            writer.WriteSingle(value.CaptureProgress);
            writer.WriteSingle(value.MaxTimeToCapture);
            writer.WriteSingle(value.CaptureTime);
            writer.WriteBoolean(value.IsCapturing);
            GeneratedWriters___Internal.WriteTeamType(writer, value.CapturingTeam);
            writer.WriteInt32(value.PlayersInTriggerBlue);
            writer.WriteInt32(value.PlayersInTriggerYellow);
            writer.WriteBoolean(value.IsBlocked);
        }

        public static void WriteCapturePointInfo(this Writer writer, global::CapturePointInfo value)
        {
            // A struct, so no null flag is written; the fields go out in declaration order.
            GeneratedWriters___Internal.WriteTeamType(writer, value.controllingTeam);
            GeneratedWriters___Internal.WriteTeamType(writer, value.capturingTeam);
            writer.WriteSingle(value.captureProgress);
            writer.WriteSingle(value.maxTimeToCapture);
            writer.WriteBoolean(value.isCapturing);
            writer.WriteInt32(value.bluePlayersInPoint);
            writer.WriteInt32(value.yellowPlayersInPoint);
            writer.WriteBoolean(value.isBlocked);
        }

        public static void WriteCapturePointInfoList(this Writer writer, System.Collections.Generic.List<global::CapturePointInfo> value)
        {
            // FishNet's list writer sends the list; ReadCapturePointInfoList reads it back.
            writer.WriteList<global::CapturePointInfo>(value);
        }

        public static void WriteDamageData(this Writer writer, global::DamageData value)
        {
            // Damage first, then EnemyObject as a NetworkObject reference, then the flag, in the
            // order ReadDamageData reads them.
            writer.WriteInt32(value.Damage);
            writer.WriteNetworkObject(value.EnemyObject);
            writer.WriteBoolean(value.NeedApplayShooter);
        }

        public static void WriteGameObjectArray(this Writer writer, UnityEngine.GameObject[] value)
        {
            // Length and items go through FishNet's array writer, using its GameObject writer for
            // each item.
            writer.WriteArray<UnityEngine.GameObject>(value);
        }

        public static void WriteEffectType(this Writer writer, global::EffectType value)
        {
            // Four bytes, though EffectType has only three members.
            writer.WriteInt32((int)value);
        }

    }
}
