// Stand-in for Unity's legacy networking (Network, NetworkView, [RPC]) and its master server client.
// Peers talk over TCP on 127.0.0.1, one JSON message a line; clients talk only to the server, which relays.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's legacy multiplayer API. Background reader threads queue incoming messages,
    /// and PollMessages drains that queue on the calling thread into Handle, which admits players,
    /// relays messages and carries them out. Share fans a message out and keeps buffered ones,
    /// which Join replays to a newly admitted client. RPC targets are found by view id: scene views
    /// use a hash of the object's name, and instantiated views use the owner index times 100000
    /// plus a counter. MasterServer keeps one connection open for registration and opens a new one
    /// for each host list request.
    /// </summary>
    public class RPC : Attribute { }

    public enum RPCMode { Server, Others, All, OthersBuffered = 5, AllBuffered }
    public enum NetworkPeerType { Disconnected, Server, Client, Connecting }
    public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }
    public enum NetworkConnectionError { NoError = 0, CreateSocketOrThreadFailure = -2, AlreadyConnectedToServer = 16 }
    public enum ConnectionTesterStatus
    {
        Error = -2, Undetermined = -1, PublicIPIsConnectable = 0, PublicIPPortBlocked, PublicIPNoServerStarted,
        LimitedNATPunchthroughPortRestricted, LimitedNATPunchthroughSymmetric, NATpunchthroughFullCone,
        NATpunchthroughAddressRestrictedCone
    }

    public struct NetworkPlayer
    {
        internal int index;
        internal NetworkPlayer(int index) { this.index = index; }
        public static bool operator ==(NetworkPlayer a, NetworkPlayer b) => a.index == b.index;
        public static bool operator !=(NetworkPlayer a, NetworkPlayer b) => a.index != b.index;
        public override bool Equals(object o) => o is NetworkPlayer p && p.index == index;
        public override int GetHashCode() => index;
        public override string ToString() => index.ToString();
    }

    public struct NetworkViewID
    {
        internal int id;
        internal NetworkViewID(int id) { this.id = id; }
        public static bool operator ==(NetworkViewID a, NetworkViewID b) => a.id == b.id;
        public static bool operator !=(NetworkViewID a, NetworkViewID b) => a.id != b.id;
        public override bool Equals(object o) => o is NetworkViewID v && v.id == id;
        public override int GetHashCode() => id;
    }

    public class NetworkView : Behaviour
    {
        public int group;
        [NonSerialized] internal int id;    // 0 until known: a scene view hashes its object's name when first read
        [NonSerialized] internal bool net;  // made by Network.Instantiate
        [NonSerialized] internal NetworkPlayer ownerPlayer;

        public NetworkViewID viewID
        {
            get
            {
                if (id == 0)
                {
                    uint h = 2166136261;    // FNV-1a: the same on every peer; scene view ids are negative
                    foreach (char c in gameObject.name) h = (h ^ c) * 16777619;
                    id = (int)(h | 0x80000000u);
                }
                return new NetworkViewID(id);
            }
        }
        public NetworkPlayer owner => ownerPlayer;
        public bool isMine => ownerPlayer == Network.player;

        public void RPC(string name, RPCMode mode, params object[] args) => Network.SendRpc(this, name, (int)mode, -1, args);
        public void RPC(string name, NetworkPlayer target, params object[] args) => Network.SendRpc(this, name, 0, target.index, args);
    }

    public class HostData
    {
        public string gameType, gameName, comment;
        public string[] ip;
        public int port, connectedPlayers, playerLimit;
        public bool useNat;
    }

    // One message. t: hello welcome refuse fail rpc inst del dp st rm ping pong; s sender, v view id, o owner or player,
    // g group, m mode (rm: 0 by sender, 1 by view, 2 by group), r target player or -1, n method or prefab name,
    // a arguments tagged s/i/f/b/p, p positions and rotations (7 floats each), i view ids (st), l ping send time.
    class Msg
    {
        public string t, n;
        public int s, v, o, g, m, r = -1;
        public string[] a;
        public float[] p;
        public int[] i;
        public long l;
    }

    class Peer
    {
        public TcpClient c;
        public StreamWriter w;
        public int index;
        public double ping = -1;    // running average of the round trip in ms, on the server

        public void Open(TcpClient tc) { c = tc; w = new StreamWriter(c.GetStream()); }

        public void Send(Msg m)
        {
            string line = JsonSerializer.Serialize(m, Network.json) + "\n";
            lock (this)
                try { w?.Write(line); w?.Flush(); } catch (Exception) { }
        }

        public void Close() => c?.Close();
    }

    public static class Network
    {
        static readonly CultureInfo inv = CultureInfo.InvariantCulture;
        internal static readonly JsonSerializerOptions json = new JsonSerializerOptions
        {
            IncludeFields = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
        };
        static readonly Queue<(Peer, Msg)> inbox = new Queue<(Peer, Msg)>();   // a null Msg: connection closed
        static readonly List<Peer> clients = new List<Peer>();
        static readonly List<Msg> buffer = new List<Msg>();
        static readonly HashSet<int> sendingOff = new HashSet<int>();
        static TcpListener listener;
        static Peer srv;
        static int me = -1, lastIndex, viewCounter, testFrame = -1, testRun;
        static long nextPing;
        static volatile int testResult = -1;
        internal static int listenPort;

        public static NetworkPeerType peerType { get; private set; }
        public static bool isServer => peerType == NetworkPeerType.Server;
        public static bool isClient => peerType == NetworkPeerType.Client;
        public static NetworkPlayer player => new NetworkPlayer(me);  // index -1 while disconnected
        /// <summary>
        /// On a client this is empty, because only the server fills clients, whereas Unity gives a
        /// client an array holding just the server.
        /// </summary>
        public static NetworkPlayer[] connections => clients.Select(c => new NetworkPlayer(c.index)).ToArray();
        public static int maxConnections { get; private set; }
        public static bool isMessageQueueRunning { get; set; } = true;

        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            // Binds to the loopback address only and ignores useNat, whereas Unity listens on all
            // interfaces and uses useNat to allow NAT punchthrough.
            var l = new TcpListener(IPAddress.Loopback, listenPort);
            try { l.Start(); }
            catch (SocketException e) { Debug.LogError(e.Message); return NetworkConnectionError.CreateSocketOrThreadFailure; }
            listener = l;
            Network.listenPort = ((IPEndPoint)l.LocalEndpoint).Port;
            maxConnections = connections;
            me = lastIndex = 0;
            peerType = NetworkPeerType.Server;
            Start(() =>
            {
                try
                {
                    while (true)
                    {
                        var p = new Peer();
                        p.Open(l.AcceptTcpClient());
                        Start(() => Read(p));
                    }
                }
                catch (Exception) { }
            });
            return NetworkConnectionError.NoError;
        }

        public static NetworkConnectionError Connect(HostData host) => Connect(host.ip[0], host.port);

        public static NetworkConnectionError Connect(string ip, int remotePort)
        {
            if (peerType != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToServer;
            peerType = NetworkPeerType.Connecting;
            var p = srv = new Peer();
            Start(() =>
            {
                try { p.Open(new TcpClient(ip, remotePort)); p.Send(new Msg { t = "hello" }); }
                catch (Exception) { Post(p, new Msg { t = "fail" }); return; }
                Read(p);
            });
            return NetworkConnectionError.NoError;
        }

        public static void Disconnect()
        {
            bool connected = isServer || isClient;
            Close();
            if (connected) Engine.Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
        }

        internal static void Shutdown() { Close(); MasterServer.UnregisterHost(); }

        static void Close()
        {
            listener?.Stop();
            srv?.Close();
            clients.ForEach(c => c.Close());
            clients.Clear();
            buffer.Clear();
            lock (inbox) inbox.Clear();
            (listener, srv, me, peerType) = (null, null, -1, NetworkPeerType.Disconnected);
        }

        internal static void Start(ThreadStart f) => new Thread(f) { IsBackground = true }.Start();

        static void Post(Peer p, Msg m) { lock (inbox) inbox.Enqueue((p, m)); }

        // A connection's reader thread: pings are answered here, everything else goes to the main thread's queue.
        static void Read(Peer p)
        {
            try
            {
                var rd = new StreamReader(p.c.GetStream());
                for (string line; (line = rd.ReadLine()) != null;)
                {
                    var m = JsonSerializer.Deserialize<Msg>(line, json);
                    if (m.t == "ping") p.Send(new Msg { t = "pong", l = m.l });
                    else if (m.t != "pong") Post(p, m);
                    else
                    {
                        double rtt = Stopwatch.GetElapsedTime(m.l).TotalMilliseconds;
                        p.ping = p.ping < 0 ? rtt : p.ping * 0.75 + rtt * 0.25;
                    }
                }
            }
            catch (Exception) { }
            Post(p, null);
        }

        internal static void PollMessages()
        {
            if (isServer && Stopwatch.GetTimestamp() >= nextPing)
            {
                nextPing = Stopwatch.GetTimestamp() + Stopwatch.Frequency / 2;
                foreach (var c in clients) c.Send(new Msg { t = "ping", l = Stopwatch.GetTimestamp() });
            }
            while (isMessageQueueRunning)
            {
                (Peer, Msg) e;
                lock (inbox)
                    if (!inbox.TryDequeue(out e)) return;
                Handle(e.Item1, e.Item2);
            }
        }

        static void Handle(Peer p, Msg m)
        {
            if (isServer)
            {
                if (m?.t == "hello") { Join(p); return; }
                if (!clients.Contains(p)) return;
                if (m == null)
                {
                    clients.Remove(p);
                    Engine.Broadcast("OnPlayerDisconnected", new NetworkPlayer(p.index));
                    MasterServer.Update();
                    return;
                }
                m.s = p.index;
            }
            else if (p != srv) return;
            else if (m == null || m.t == "fail" || m.t == "refuse")
            {
                bool lost = isClient;
                Close();
                if (lost) Engine.Broadcast("OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
                else Debug.LogWarning("Network.Connect failed");
                return;
            }
            else if (m.t == "welcome")
            {
                (me, peerType) = (m.o, NetworkPeerType.Client);
                Engine.Broadcast("OnConnectedToServer");
                return;
            }

            switch (m.t)
            {
                case "rpc":
                    if (isServer && m.r > 0) { clients.Find(c => c.index == m.r)?.Send(m); break; }
                    if (isServer && m.r < 0 && m.m != (int)RPCMode.Server) Share(m, p, m.m >= (int)RPCMode.OthersBuffered);
                    Run(m);
                    break;
                case "inst": Share(m, p, true); Spawn(m, null); break;
                case "del": Share(m, p, false); Kill(m.v); break;
                case "dp": Share(m, p, false); KillOwned(m.o); break;
                case "rm": if (isServer) Strip(m); break;
                case "st":
                    Share(m, p, false);
                    for (int k = 0; k < m.i.Length; k++)
                        if (View(m.i[k]) is NetworkView v)
                        {
                            v.transform.position = Pos(m.p, k * 7);
                            v.transform.rotation = Rot(m.p, k * 7 + 3);
                        }
                    break;
            }
        }

        static void Join(Peer p)
        {
            if (clients.Count >= maxConnections) { p.Send(new Msg { t = "refuse" }); p.Close(); return; }
            p.index = ++lastIndex;
            clients.Add(p);
            p.Send(new Msg { t = "welcome", o = p.index });
            foreach (var b in buffer) p.Send(b);
            Engine.Broadcast("OnPlayerConnected", new NetworkPlayer(p.index));
            MasterServer.Update();
        }

        // A server sends to its clients but `except` (and keeps it if buffered), a client what it made to the server.
        static void Share(Msg m, Peer except, bool buffered)
        {
            if (isServer)
            {
                if (buffered) buffer.Add(m);
                foreach (var c in clients)
                    if (c != except) c.Send(m);
            }
            else if (isClient && except == null) srv.Send(m);
        }

        internal static void SendRpc(NetworkView view, string name, int mode, int to, object[] args)
        {
            var m = new Msg { t = "rpc", s = me, v = view.viewID.id, g = view.group, n = name, m = mode, r = to };
            m.a = args.Select(Encode).ToArray();
            bool server = mode == (int)RPCMode.Server;
            bool here = to >= 0 ? to == me : server ? !isClient : (mode & 3) == (int)RPCMode.All;
            if (to > 0 && isServer) clients.Find(c => c.index == to)?.Send(m);
            else if (to >= 0 ? !here : !server || isClient) Share(m, null, mode >= (int)RPCMode.OthersBuffered);
            if (here) Call(view, name, args);   // after sending, so that peers get what it sends in turn after it
        }

        /// <summary>
        /// Vector3, Quaternion and NetworkViewID arguments throw here, although Unity's RPCs accept
        /// them.
        /// </summary>
        static string Encode(object o) => o switch
        {
            string s => "s" + s,
            int i => "i" + i.ToString(inv),
            float f => "f" + f.ToString("R", inv),
            bool b => b ? "b1" : "b0",
            NetworkPlayer p => "p" + p.index.ToString(inv),
            _ => throw new ArgumentException("RPC argument of unsupported type " + o?.GetType())
        };

        static object Decode(string s) => s[0] switch
        {
            's' => s[1..],
            'i' => int.Parse(s[1..], inv),
            'f' => float.Parse(s[1..], inv),
            'b' => s[1] == '1',
            _ => new NetworkPlayer(int.Parse(s[1..], inv))
        };

        static void Run(Msg m)
        {
            var v = View(m.v);
            if (v == null) Debug.LogWarning("RPC " + m.n + ": no network view with id " + m.v);
            else Call(v, m.n, m.a.Select(Decode).ToArray());
        }

        // Calls every [RPC] method of that name, private or inherited, on every component of the view's object.
        static void Call(NetworkView view, string name, object[] args)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var c in view.gameObject.GetComponents<Component>())
                for (var t = c.GetType(); t != null; t = t.BaseType)
                    foreach (var mi in t.GetMethods(all))
                        if (mi.Name == name && mi.IsDefined(typeof(RPC), false)) Engine.Invoke(c, mi, args);
        }

        static NetworkView View(int id)
        {
            foreach (var go in Engine.objects)
                if (!go.destroyed)
                    foreach (var v in go.GetComponents<NetworkView>())
                        if (v.viewID.id == id) return v;
            return null;
        }

        static float[] Pose(Vector3 p, Quaternion q) => new[] { p.x, p.y, p.z, q.x, q.y, q.z, q.w };
        static Vector3 Pos(float[] f, int j) => new Vector3(f[j], f[j + 1], f[j + 2]);
        static Quaternion Rot(float[] f, int j) => new Quaternion(f[j], f[j + 1], f[j + 2], f[j + 3]);

        public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
        {
            var m = new Msg { t = "inst", s = me, o = me, g = group, n = prefab.name, v = me * 100000 + ++viewCounter };
            m.p = Pose(position, rotation);
            Share(m, null, true);   // before the clone's Awake, which may send RPCs for it already
            return Spawn(m, (GameObject)prefab);
        }

        static GameObject Spawn(Msg m, GameObject prefab)
        {
            prefab ??= Engine.FindPrefab(m.n);
            if (prefab == null)
            {
                Debug.LogWarning("Network.Instantiate: no prefab named " + m.n);
                return null;
            }
            return Engine.Clone(prefab, Pos(m.p, 0), Rot(m.p, 3), go =>
            {
                var v = go.GetComponent<NetworkView>();
                if (v == null) return;
                v.id = m.v;
                v.ownerPlayer = new NetworkPlayer(m.o);
                v.group = m.g;
                v.net = true;
            });
        }

        public static void Destroy(GameObject go)
        {
            if (go.GetComponent<NetworkView>() is NetworkView v) Destroy(v.viewID); else Object.Destroy(go);
        }

        public static void Destroy(NetworkViewID viewID) { Share(new Msg { t = "del", v = viewID.id }, null, false); Kill(viewID.id); }

        static void Kill(int id) { if (View(id) is NetworkView v) Object.Destroy(v.gameObject); }

        public static void DestroyPlayerObjects(NetworkPlayer p) { Share(new Msg { t = "dp", o = p.index }, null, false); KillOwned(p.index); }

        static void KillOwned(int owner)
        {
            foreach (var go in Engine.objects)
                if (!go.destroyed && go.GetComponent<NetworkView>() is NetworkView v && v.net && v.ownerPlayer.index == owner)
                    Object.Destroy(go);
        }

        public static void RemoveRPCs(NetworkPlayer p) => Remove(0, p.index);
        public static void RemoveRPCs(NetworkViewID viewID) => Remove(1, viewID.id);
        public static void RemoveRPCsInGroup(int group) => Remove(2, group);

        static void Remove(int kind, int value)
        {
            var m = new Msg { t = "rm", m = kind, v = value };
            if (isServer) Strip(m); else Share(m, null, false);
        }

        static void Strip(Msg r) => buffer.RemoveAll(b => (r.m == 0 ? b.s : r.m == 1 ? b.v : b.g) == r.v);

        public static void SetSendingEnabled(int group, bool enabled)
        {
            if (enabled) sendingOff.Remove(group); else sendingOff.Add(group);
        }

        // View ids here are unique without a level prefix, so there is nothing to keep.
        public static void SetLevelPrefix(int prefix) { }

        /// <summary>
        /// Unity synchronizes each view's observed component or calls OnSerializeNetworkView, but
        /// this stub sends only the root position and rotation of views made by
        /// Network.Instantiate, never of scene views.
        /// </summary>
        internal static void SendState()
        {
            if (!isServer && !isClient) return;
            var ids = new List<int>();
            var poses = new List<float>();
            foreach (var go in Engine.objects)
                if (!go.destroyed && go.GetComponent<NetworkView>() is NetworkView v && v.net && v.isMine && !sendingOff.Contains(v.group))
                {
                    ids.Add(v.id);
                    poses.AddRange(Pose(v.transform.root.position, v.transform.root.rotation));
                }
            if (ids.Count > 0) Share(new Msg { t = "st", i = ids.ToArray(), p = poses.ToArray() }, null, false);
        }

        /// <summary>
        /// Pings are measured only on the server, so a client gets -1 here for the server, where
        /// Unity reports its round trip to the server.
        /// </summary>
        public static int GetAveragePing(NetworkPlayer p)
        {
            var c = clients.Find(x => x.index == p.index);
            return p.index == me ? 0 : c == null || c.ping < 0 ? -1 : (int)Math.Round(c.ping);
        }

        // Probes this peer's own server port on 127.0.0.1; the result shows from the next frame on.
        public static ConnectionTesterStatus TestConnection(bool forceTest = false)
        {
            if (testFrame >= 0 && !forceTest)
                return Time.frameCount > testFrame ? (ConnectionTesterStatus)testResult : ConnectionTesterStatus.Undetermined;
            testFrame = Time.frameCount;
            testResult = -1;
            int run = ++testRun, probePort = isServer ? listenPort : -1;
            Start(() =>
            {
                var r = ConnectionTesterStatus.PublicIPNoServerStarted;
                if (probePort >= 0)
                    try { using (new TcpClient("127.0.0.1", probePort)) r = ConnectionTesterStatus.PublicIPIsConnectable; }
                    catch (Exception) { r = ConnectionTesterStatus.PublicIPPortBlocked; }
                if (run == testRun) testResult = (int)r;
            });
            return ConnectionTesterStatus.Undetermined;
        }

        /// <summary>
        /// Unity tests NAT punchthrough here, but this stub just runs the same loopback probe as
        /// TestConnection.
        /// </summary>
        public static ConnectionTesterStatus TestConnectionNAT(bool forceTest = false) => TestConnection(forceTest);
    }

    // Client of stubs/MasterServer over one line per message: "REGISTER\ttype\tname\tcomment\tport\tplayers\tlimit",
    // "UNREGISTER", "LIST\ttype", answered by "type\tname\tcomment\tip\tport\tplayers\tlimit" lines, then "END".
    public static class MasterServer
    {
        static readonly string[] setting = (Environment.GetEnvironmentVariable("MASTER_SERVER") ?? "127.0.0.1:23466").Split(':');
        public static string ipAddress { get; set; } = setting[0];
        public static int port { get; set; } = int.Parse(setting[1]);

        static TcpClient conn;
        static StreamWriter writer;
        static string registration;
        static volatile HostData[] hosts = new HostData[0];
        static volatile int request;

        static string Clean(string s) => (s ?? "").Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' ');

        /// <summary>
        /// Unity reports the outcome through OnMasterServerEvent with RegistrationSucceeded, but
        /// this stub sends no such message and only logs failures.
        /// </summary>
        public static void RegisterHost(string gameType, string gameName, string comment = "")
        {
            if (!Network.isServer) { Debug.LogWarning("MasterServer.RegisterHost: not a server"); return; }
            registration = Clean(gameType) + "\t" + Clean(gameName) + "\t" + Clean(comment);
            if (conn == null)
                try { conn = new TcpClient(ipAddress, port); }
                catch (SocketException e) { Debug.LogWarning("MasterServer: " + e.Message); return; }
            writer ??= new StreamWriter(conn.GetStream()) { AutoFlush = true };
            Update();
        }

        // Sends the registration again with the current player count.
        internal static void Update()
        {
            string counts = "\t" + Network.listenPort + "\t" + (Network.connections.Length + 1) + "\t" + (Network.maxConnections + 1);
            try { writer?.Write("REGISTER\t" + registration + counts + "\n"); } catch (Exception) { }
        }

        public static void UnregisterHost()
        {
            if (conn == null) return;
            try { writer.Write("UNREGISTER\n"); } catch (Exception) { }
            conn.Close();
            (conn, writer) = (null, null);
        }

        /// <summary>
        /// Unity raises OnMasterServerEvent with HostListReceived when the list arrives, but this
        /// stub sends no message, so callers must poll.
        /// </summary>
        public static void RequestHostList(string gameType)
        {
            int run = ++request, p = port;
            string ip = ipAddress, line = "LIST\t" + Clean(gameType) + "\n";
            Network.Start(() =>
            {
                var list = new List<HostData>();
                try
                {
                    using var c = new TcpClient(ip, p);
                    var r = new StreamReader(c.GetStream());
                    new StreamWriter(c.GetStream()) { AutoFlush = true }.Write(line);
                    while ((line = r.ReadLine()) != null && line != "END")
                    {
                        var f = line.Split('\t');
                        list.Add(new HostData
                        {
                            gameType = f[0], gameName = f[1], comment = f[2], ip = new[] { f[3] }, port = int.Parse(f[4]),
                            connectedPlayers = int.Parse(f[5]), playerLimit = int.Parse(f[6])
                        });
                    }
                }
                catch (Exception) { }
                if (run == request) hosts = list.ToArray();
            });
        }

        public static HostData[] PollHostList() => hosts;

        public static void ClearHostList() { request++; hosts = new HostData[0]; }
    }
}
