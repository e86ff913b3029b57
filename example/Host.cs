// The host's part, in the default load context: the lockstep loop of peers (clients, the master's room servers), the
// console's commands, and the holds of the typed device. Everything inside a peer is reached through Peer.Call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using FishNet.Transporting;
using MasterServerToolkit.MasterServer;

namespace Example
{
    public sealed class Host
    {
        const string Device = "Example:Example.Device";
        readonly Dictionary<int, Peer> _clients = new Dictionary<int, Peer>();
        readonly List<(Peer peer, Action release, int frames)> _holds = new List<(Peer, Action, int)>();
        readonly string _saveDir;
        /// <summary>The language of the clients started from now on (set by "lang").</summary>
        string _lang;
        Peer _current;

        public readonly Peers Peers;
        /// <summary>The one master of the run; its spawner starts a room-server peer on the "Room" scene.</summary>
        public readonly Master Master = new Master();
        /// <summary>Where the game's log and the commands' answers go.</summary>
        public Action<string> Output = Console.WriteLine;

        /// <param name="privateAssemblies">More assemblies each peer loads on its own (a test's probes).</param>
        public Host(string saveDir = null, params string[] privateAssemblies)
        {
            _saveDir = saveDir ?? Path.Combine(Path.GetTempPath(), "team-shooter-saves");
            Directory.CreateDirectory(_saveDir);
            Peers = new Peers(typeof(Host).Assembly.Location.Replace("Example.dll", "Game.dll"), privateAssemblies.Append("Example").ToArray());
            Peers.Log = line => Output(line);
            Peers.ClientCount = Master.SetOnlinePlayers;
            Master.Spawner = (options, address) =>
            {
                Peer room = Peers.Start(address, true, address);
                Master.Attach(room, address);
                Scenes(room, "Room");
                return true;
            };
            _current = Client(1);
        }

        /// <summary>The client peer with that number, started on the menu scene on first use.</summary>
        public Peer Client(int n, bool touchScreen = false)
        {
            if (_clients.TryGetValue(n, out Peer peer)) return peer;
            peer = Peers.Start($"client{n}", false);
            Master.Attach(peer);
            peer.Call(Device, "SavePath", Path.Combine(_saveDir, $"client{n}.json"));
            if (touchScreen) peer.Call(Device, "SetTouchScreen");
            if (_lang != null) peer.Call(Device, "Lang", _lang);
            // Each player's own random start (nicknames, room names), as each game process has.
            if (n > 1) peer.Call(Device, "Seed", n);
            Scenes(peer, "Client");
            return _clients[n] = peer;
        }

        public Peer Current => _current;

        static void Scenes(Peer peer, string first)
        {
            peer.Call("Example:Example.Scenes", "Register");
            peer.Call("Example:Example.Scenes", "Load", first);
        }

        public void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Peers.Step();
                for (int h = _holds.Count - 1; h >= 0; h--)
                {
                    var hold = _holds[h];
                    if (--hold.frames > 0)
                    {
                        _holds[h] = hold;
                        continue;
                    }
                    hold.release();
                    _holds.RemoveAt(h);
                }
            }
        }

        static int Frames(string[] args, int index)
            => args.Length > index ? Math.Max(1, (int)Math.Round(float.Parse(args[index], CultureInfo.InvariantCulture) / 0.02f)) : 1;

        /// <summary>Holds on the current client; released there once its time has run, whichever client the commands go to then.</summary>
        void Hold(string[] args, int timeIndex, Func<Peer, bool, string> set)
        {
            Peer peer = _current;
            string error = set(peer, true);
            if (error != null)
            {
                Output(error);
                return;
            }
            _holds.Add((peer, () => set(peer, false), Frames(args, timeIndex)));
        }

        /// <summary>Runs one console line; false on quit.</summary>
        public bool Execute(string line)
        {
            string[] args = line.Trim().Split(' ', line.TrimStart().StartsWith("type ") ? 3 : int.MaxValue, StringSplitOptions.RemoveEmptyEntries);
            if (args.Length == 0) return true;
            string Arg(int i) => args.Length > i ? args[i] : "";
            float Number(int i) => float.Parse(Arg(i), CultureInfo.InvariantCulture);
            try
            {
                switch (args[0])
                {
                    case "quit": return false;
                    case "click": Output((string)_current.Call(Device, "Click", Arg(1))); break;
                    case "type": Output((string)_current.Call(Device, "Type", Arg(1), Arg(2))); break;
                    case "slide": Output((string)_current.Call(Device, "Slide", Arg(1), Number(2))); break;
                    case "pick": Output((string)_current.Call(Device, "Pick", Arg(1), (int)Number(2))); break;
                    case "key":
                        Hold(args, 2, (peer, held) => (string)peer.Call(Device, "Key", Arg(1), held));
                        break;
                    case "mouse":
                        Hold(args, 2, (peer, held) => (string)peer.Call(Device, "Mouse", (int)Number(1), held));
                        break;
                    case "axis":
                        // "Mouse X" and "Mouse Y" are two words: they make one name.
                        if (Arg(1) == "Mouse") args = args.Skip(3).Prepend($"Mouse {Arg(2)}").Prepend("axis").ToArray();
                        float value = Number(2);
                        Hold(args, 3, (peer, held) =>
                        {
                            peer.Call(Device, "Axis", Arg(1), held ? value : 0f);
                            return null;
                        });
                        break;
                    case "wait": Step(Frames(args, 1)); break;
                    case "screen": Output((string)_current.Call(Device, "Screen")); break;
                    case "touch":
                        Hold(args, 2, (peer, held) => (string)peer.Call(Device, "Touch", Arg(1), held));
                        break;
                    case "client": _current = Client((int)Number(1), Arg(2) == "touch"); Output($"commands go to client{(int)Number(1)}"); break;
                    case "lang": Output(Arg(1) == "ru" || Arg(1) == "en" ? Lang(Arg(1)) : "lang takes ru or en"); break;
                    case "master": Master.Reachable = Arg(1) != "off"; Output($"master {(Master.Reachable ? "on" : "off")}"); break;
                    default: Output($"unknown command '{args[0]}'"); break;
                }
            }
            catch (FormatException)
            {
                Output($"bad number in '{line.Trim()}'");
            }
            return true;
        }

        string Lang(string lang)
        {
            _current.Call(Device, "Lang", _lang = lang);
            return $"language {lang}";
        }
    }
}
