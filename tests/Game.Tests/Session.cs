/*
 * Drives the host through its console commands and collects everything it prints. ToRoom and Spawn
 * are command scripts, and each session uses its own save folder. Run returns only the output
 * added by that call, and Call and OnRoom invoke probe methods inside a peer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;

namespace Game.Tests
{
    /// <summary>Drives the host as a player would, through its console commands, and keeps what it prints.</summary>
    public sealed class Session
    {
        /// <summary>
        /// Clicks from the start screen to a new six-player match, then waits for the room.
        /// </summary>
        public const string ToRoom = @"click _buttonStart
wait 1
click _buttonCreateRoom
click Modes/MatchViewInfo(Clone)/_button
click Maps/MatchViewInfo(Clone)/_button
click Players6
click _buttonCreateMatch
wait 3";
        /// <summary>
        /// Joins the blue team, picks a hero card and enters play.
        /// </summary>
        public const string Spawn = @"click _blue
wait 0.5
click HeroCard(Clone)/_button
click _buttonGo
wait 1";

        public readonly Host Host;
        public readonly List<string> Log = new List<string>();

        public readonly string SaveDir;

        public Session(string saveDir = null)
        {
            // A new GUID folder keeps each session's saves apart.
            SaveDir = saveDir ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Host = new Host(SaveDir, "Game.Tests");
            Host.Output = Log.Add;
        }

        /// <summary>Runs the commands, one a line; returns what they printed.</summary>
        public string Run(string commands)
        {
            // Marks where this run's output starts in the shared Log.
            int from = Log.Count;
            // Trim drops the '\r' that Windows line endings leave in the scripts.
            foreach (string line in commands.Split('\n')) Host.Execute(line.Trim());
            return string.Join("\n", Log.Skip(from));
        }

        public object Call(int peer, string method, params object[] args) => Host.Peers.All[peer].Call("Game.Tests:Game.Tests.Probe", method, args);
        /// <summary>
        /// Throws if no peer is a server.
        /// </summary>
        public FishNet.Transporting.Peer Room => Host.Peers.All.First(p => p.IsServer);
        public object OnRoom(string method, params object[] args) => Room.Call("Game.Tests:Game.Tests.Probe", method, args);
    }
}
