using Example;
using System.Collections.Generic;
using General.Interface;
using MasterServerToolkit.MasterServer;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>Runs inside a client peer: what the menu tests read or set there.</summary>
    public static class MenuProbe
    {
        static InterfaceManager Menu => InterfaceManager.Instance;

        /// <summary>Hands the lobby the master's rooms plus made-up ones, "players/max version" each.</summary>
        public static void ListRooms(bool master, string[] made)
        {
            var games = new List<GameInfoPacket>();
            if (master) Mst.Client.Matchmaker.FindGames(games.AddRange);
            foreach (string room in made)
            {
                string[] p = room.Split('/', ' ');
                var props = new MstProperties();
                props.Add(Mst.Args.Names.Version, p[2]);
                games.Add(new GameInfoPacket { Id = 100 + games.Count, Name = "Made" + games.Count, OnlinePlayers = int.Parse(p[0]), MaxPlayers = int.Parse(p[1]), Properties = props });
            }
            typeof(InterfaceLobbyBrowser).GetMethod("UpdateGamesList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(Menu.Lobby, new object[] { games });
        }

        public static void SetVersion(string version) => Build.Set(Menu, "<Version>k__BackingField", version);
        public static void SetPassword(string password) => Menu.CreateMatch.MatchInfo.Password = password;
        /// <summary>Joins the master's first room by its hash, as the creator's own join finds its room.</summary>
        public static void JoinByHash() => Mst.Client.Matchmaker.FindGames(games => Menu.FindAndAutoConnectToRoom(games, games[0].Properties.AsString(Mst.Args.Names.Hash, "")));

        public static void SetLastScore(int score) => YG.YG2.saves.PlayerLastScore = score;
        public static string Music() => System.Math.Round(Build.Get<AudioSource>(Object.FindObjectOfType<MusicConrtoller>(), "_audioSource").volume, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
        public static bool NicknameShown() => Build.Get<InputField>(Menu.Setting, "_inputFieldNickname").gameObject.activeSelf;
        public static string ControlImage() => Build.Get<Image>(Menu.Control, "_controlImageRU").gameObject.activeSelf ? "ru" : "en";
        public static bool RankPanelShown() => Build.Get<Canvas>(Menu.PlayerRank, "_PanelInGame").enabled;

        /// <summary>On the room server: the vote at a match's end starts, or ends on the current map.</summary>
        public static void Vote(bool start)
        {
            var loop = Game.Loop.GameLoopManager.Instance;
            if (start) loop.ShowVoteMap();
            else loop.HideVoteMap(loop._mapType.Value);
        }
    }
}
