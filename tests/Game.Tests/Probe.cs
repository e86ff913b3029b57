/*
 * Static helpers that a test calls by name inside one peer, reaching game objects directly. They
 * damage players, count shot events, hand the menu a room list, and read the settings and the
 * rank. ListenForShots must run before the input it is meant to count.
 */
using Example;
using System.Collections.Generic;
using System.Linq;
using Game.Enemy;
using General.Interface;
using MasterServerToolkit.MasterServer;
using Online.Player;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>Runs inside a peer (its own copy of the game): what a test reads or does there.</summary>
    public static class Probe
    {
        /// <summary>
        /// Nothing resets it, so counts add up for the life of the peer.
        /// </summary>
        static int _shots;

        /// <summary>
        /// Players are the Enemy objects whose private _isTerpila field is false.
        /// </summary>
        static Enemy.Enemy[] Players() => Object.FindObjectsOfType<Enemy.Enemy>().Where(e => !Build.Get<bool>(e, "_isTerpila")).ToArray();

        public static void DamagePlayers(int damage)
        {
            foreach (Enemy.Enemy e in Players()) e.ApplyDamage(new DamageData(damage, null));
        }

        public static int ListenForShots()
        {
            // Each call subscribes again, so a second call would count every later shot twice.
            foreach (InputHandler input in Object.FindObjectsOfType<InputHandler>()) input.OnPressShootEvent += () => _shots++;
            return Object.FindObjectsOfType<InputHandler>().Length;
        }

        public static int Shots() => _shots;

        /// <summary>Hands the menu a room list: none, or one game whose hash is not the one asked for.</summary>
        public static void FindRooms(bool oneOtherGame)
        {
            var games = new List<GameInfoPacket>();
            // The one game's properties are empty, unlike the hash asked for below.
            if (oneOtherGame) games.Add(new GameInfoPacket { Name = "Other", Properties = new MstProperties() });
            InterfaceManager.Instance.FindAndAutoConnectToRoom(games, "wanted-hash");
        }

        public static string Settings()
        {
            Interface_Setting setting = InterfaceManager.Instance.Setting;
            return $"{setting.MusicVolume} {setting.SoundVolume} {setting.MouseSensitivity} {setting.GetNickname()}";
        }

        public static string AwardLastScore(int score)
        {
            // The last score is set before the rank panel processes it. The result reads back
            // level, experience and the remaining last score.
            YG.YG2.saves.PlayerLastScore = score;
            Interface_PlayerRank rank = InterfaceManager.Instance.PlayerRank;
            rank.OnPlayerScoreReceived();
            return $"{rank.CurrentLevel} {YG.YG2.saves.PlayerXP} {YG.YG2.saves.PlayerLastScore}";
        }
    }
}
