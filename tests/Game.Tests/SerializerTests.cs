/*
 * Checks that the network serializers write each covered game type and read it back unchanged.
 * Each value goes through RoundTrip, which writes it, checks the byte count when one is given,
 * reads it back and asserts that no bytes are left over. The test then compares the result with
 * the original value or its fields.
 */
using System.Collections.Generic;
using FishNet.Serializing;
using Game.Loop;
using General;
using General.Interface;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SerializerTests
    {
        /// <summary>
        /// Starts the engine loop once for the class, with the assembly that holds the game types,
        /// before any test runs.
        /// </summary>
        static SerializerTests() => EngineLoop.Start(typeof(GamePlayerData).Assembly);

        /// <summary>
        /// Pass size to pin the encoded length in bytes; when it is null, the length is not
        /// checked.
        /// </summary>
        static T RoundTrip<T>(T value, int? size = null)
        {
            var w = new Writer();
            w.Write(value);
            byte[] bytes = w.ToArray();
            if (size != null) Assert.Equal(size.Value, bytes.Length);
            var r = new Reader(bytes);
            T back = r.Read<T>();
            // Reading one more byte must fail, so the reader used exactly the bytes the writer
            // produced and no trailing data was left.
            Assert.Throws<System.IO.EndOfStreamException>(() => r.ReadUInt8Unpacked());
            return back;
        }

        [Fact]
        public void GeneratedSerializersWriteAndReadBackEachCoveredType()
        {
            Assert.Equal(TeamType.Red, RoundTrip(TeamType.Red, 1));
            Assert.Equal(MatchMapType.Arena_2, RoundTrip(MatchMapType.Arena_2, 1));
            Assert.Equal(MatchType.DeathMatch, RoundTrip(MatchType.DeathMatch, 1));
            // Unlike the three enums above, which take 1 byte each, this value is expected to take
            // 4 bytes.
            Assert.Equal(EffectType.Poisoning, RoundTrip(EffectType.Poisoning, 4));
            Assert.Equal(new[] { MatchMapType.Terminal, MatchMapType.Building }, RoundTrip(new[] { MatchMapType.Terminal, MatchMapType.Building }));

            GamePlayerData player = RoundTrip(new GamePlayerData("Ann", 2, 7) { Score = 40 });
            Assert.Equal(("Ann", 2, 7, 40), (player.Name, player.IndexCharacter, player.Level, player.Score));
            // A null reference round-trips as a single byte and reads back as null.
            Assert.Null(RoundTrip<GamePlayerData>(null, 1));

            var timer = new TimerData(1f, 2f, 3f, 4f, 5f, 6, 7, 8);
            // 32 bytes matches eight fields of 4 bytes each.
            Assert.Equal(timer, RoundTrip(timer, 32));

            var capture = new CaptureData(TeamType.Blue, 0.5f, 10f, 3f, true, TeamType.Red, 2, 1, true);
            Assert.Equal(capture, RoundTrip(capture));

            var points = new List<CapturePointInfo> { new CapturePointInfo { controllingTeam = TeamType.Blue, captureProgress = 0.25f, bluePlayersInPoint = 3, isBlocked = true } };
            Assert.Equal(points, RoundTrip(points));

            var damage = new DamageData(35, null, true);
            DamageData damageBack = RoundTrip(damage);
            Assert.Equal((35, true), (damageBack.Damage, damageBack.NeedApplayShooter));
            // A null object reference inside the struct reads back as null.
            Assert.Null(damageBack.EnemyObject);

            var info = new Interface_ChoseCharacter.CharacterInfo { TeamType = TeamType.Red };
            Assert.Equal(TeamType.Red, RoundTrip(info, 2).TeamType);

            var chat = new ChatBroadcast { Username = "Bob", Message = "hi", MessageType = ChatMessageType.Global, TeamType = TeamType.Blue };
            Assert.Equal(chat, RoundTrip(chat));
        }
    }
}
