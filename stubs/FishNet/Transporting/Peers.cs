// Stand-in for FishNet: the host's side of the network. Each peer (a room server or a client) is its own
// AssemblyLoadContext with its own copies of the stand-ins and of the game (rewritten by the code generator), so its
// own statics, scenes and clock. The peers talk over in-memory queues that the host delivers at frame boundaries, in a
// fixed order, and reach the peers' runtime only through plain .NET types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using FishNet.CodeGenerating;

namespace FishNet.Transporting
{
    public sealed class Peers
    {
        readonly string _dir;
        readonly string[] _private;
        byte[] _game;
        readonly Dictionary<string, int> _servers = new Dictionary<string, int>();
        public readonly List<Peer> All = new List<Peer>();
        /// <summary>Where every peer's log lines go (the host prints them).</summary>
        public Action<string> Log = Console.WriteLine;
        /// <summary>Raised when the number of clients on a server changes (the master keeps its room list current).</summary>
        public Action<string, int> ClientCount;

        /// <param name="gameAssemblyPath">The game assembly; the stand-ins and the other private assemblies sit beside it.</param>
        /// <param name="privateAssemblies">Assemblies every peer loads on its own besides Stubs and Game (the host's scenes).</param>
        public Peers(string gameAssemblyPath, params string[] privateAssemblies)
        {
            _dir = Path.GetDirectoryName(Path.GetFullPath(gameAssemblyPath));
            _private = new[] { "Stubs", "Game" }.Concat(privateAssemblies).ToArray();
        }

        public Peer Start(string name, bool server, string address = null)
        {
            _game ??= Weaver.Rewrite(Path.Combine(_dir, "Game.dll"));
            var peer = new Peer(this, All.Count, name, server);
            All.Add(peer);
            if (server) _servers[address ?? name] = peer.Id;
            peer.Attach(address ?? name);
            return peer;
        }

        internal Assembly Load(AssemblyLoadContext context, string name)
            => name == "Game" ? context.LoadFromStream(new MemoryStream(_game)) : context.LoadFromAssemblyPath(Path.Combine(_dir, name + ".dll"));

        internal bool IsPrivate(string name) => _private.Contains(name);
        internal int FindServer(string address) => _servers.TryGetValue(address ?? "", out int id) && All[id].Running ? id : -1;

        /// <summary>One frame of every peer, in a fixed order: each gets what was sent to it, then runs its frame.</summary>
        public void Step()
        {
            foreach (Peer peer in All.ToArray())
                if (peer.Running) peer.Frame();
        }

        public void Step(float seconds)
        {
            for (int i = 0, n = (int)Math.Round(seconds / 0.02f); i < n; i++) Step();
        }
    }

    public sealed class Peer
    {
        sealed class Context : AssemblyLoadContext
        {
            readonly Peers _peers;
            public Context(Peers peers, string name) : base(name, true) => _peers = peers;
            protected override Assembly Load(AssemblyName name) => _peers.IsPrivate(name.Name) ? _peers.Load(this, name.Name) : null;
        }

        readonly Peers _peers;
        readonly Context _context;
        readonly List<(int from, byte[] data)> _inbox = new List<(int, byte[])>();
        Action<int, byte[]> _receive;
        Action _step, _afterFrame, _delivered;

        public readonly int Id;
        public readonly string Name;
        public readonly bool IsServer;
        public bool Running { get; private set; } = true;

        internal Peer(Peers peers, int id, string name, bool server)
        {
            _peers = peers;
            Id = id;
            Name = name;
            IsServer = server;
            _context = new Context(peers, name);
        }

        /// <summary>The peer's own copy of an assembly (Stubs, Game or a private host assembly).</summary>
        public Assembly Assembly(string name) => _context.LoadFromAssemblyName(new AssemblyName(name));

        /// <summary>Calls a static method of the peer's own copy of a type, by name ("Assembly:Namespace.Type").</summary>
        public object Call(string assemblyAndType, string method, params object[] args)
        {
            string[] parts = assemblyAndType.Split(':');
            Type type = Assembly(parts[0]).GetType(parts[1], true);
            MethodInfo m = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .First(x => x.Name == method && x.GetParameters().Length == args.Length);
            try
            {
                return m.Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        T Delegate<T>(string type, string method) where T : Delegate
            => (T)Assembly("Stubs").GetType(type, true).GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).CreateDelegate(typeof(T));

        internal void Attach(string address)
        {
            Action<string> log = line => _peers.Log($"[{Name}] {line}");
            Action<int, byte[]> send = (to, data) => _peers.All[to].Deliver(Id, data);
            Func<string, int> find = _peers.FindServer;
            Action<string, int> count = (a, n) => _peers.ClientCount?.Invoke(a, n);
            Call("Stubs:FishNet.Transporting.Net", "Attach", Name, IsServer, address, send, find, count, log);
            _receive = Delegate<Action<int, byte[]>>("FishNet.Transporting.Net", "Receive");
            _afterFrame = Delegate<Action>("FishNet.Transporting.Net", "AfterFrame");
            _delivered = Delegate<Action>("FishNet.Transporting.Net", "Delivered");
            _step = Delegate<Action>("UnityEngine.EngineLoop", "Step");
            Call("Stubs:UnityEngine.EngineLoop", "Start", new object[] { new[] { Assembly("Stubs"), Assembly("Game") } });
        }

        void Deliver(int from, byte[] data)
        {
            if (Running) _inbox.Add((from, data));
        }

        internal void Frame()
        {
            var messages = _inbox.ToArray();
            _inbox.Clear();
            foreach (var (from, data) in messages) _receive(from, data);
            _delivered();
            _step();
            _afterFrame();
        }

        /// <summary>Ends the peer: a client leaves its server first; nothing more is delivered to it.</summary>
        public void Stop()
        {
            if (!IsServer) Call("Stubs:FishNet.Transporting.Net", "Disconnect");
            Running = false;
        }
    }
}
