// Stand-in for the engine's legacy networking (Network, NetworkView, RPC) over TCP. Messages from the
// network threads are queued and handed to the scene's behaviours on the main thread, each frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	/// <summary>
	/// Peers exchange length-prefixed frames whose first byte names the message. Each server start
	/// or connect bumps a session number, and the queued handlers compare it so that messages of a
	/// closed session are dropped when Poll runs them on the main thread.
	/// </summary>
	public enum RPCMode { Server, Others, All }
	public enum NetworkConnectionError { NoError = 0, CreateSocketOrThreadFailure = -1, AlreadyConnectedToAnotherServer = -2, ConnectionFailed = 15, TooManyConnectedPlayers = 18, InvalidPassword = 23 }
	public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }

	[AttributeUsage(AttributeTargets.Method)]
	public class RPC : Attribute { }

	public struct NetworkPlayer
	{
		internal int id;
		public string ipAddress { get; internal set; }
		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.id == b.id; }
		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.id != b.id; }
		public override bool Equals(object o) { return o is NetworkPlayer && ((NetworkPlayer)o).id == id; }
		public override int GetHashCode() { return id; }
		public override string ToString() { return id.ToString(); }
	}

	public struct NetworkViewID
	{
		internal int id;
		internal int owner;
	}

	public struct NetworkMessageInfo
	{
		public NetworkPlayer sender;
		public NetworkViewID networkView;
		public double timestamp;
	}

	public class NetworkView : Behaviour
	{
		public NetworkViewID viewID;

		public void RPC(string name, RPCMode mode, params object[] args)
		{
			Network.SendRPC(this, name, mode, args);
		}
	}

	public static class Network
	{
		enum Peer { Disconnected, Server, Connecting, Client }
		const byte HELLO = 1, WELCOME = 2, REFUSED = 3, INSTANTIATE = 4, DESTROY = 5, CALL = 6;

		class Connection
		{
			public TcpClient tcp;
			public BinaryWriter writer;
			public NetworkPlayer player;
			public void Send(byte[] frame)
			{
				try { lock (this) { writer.Write(frame.Length); writer.Write(frame); writer.Flush(); } }
				catch (Exception) { }
			}
		}

		/// <summary>
		/// Only stored in this stub; Unity sends state synchronization this many times per second.
		/// </summary>
		public static int sendRate = 15;
		public static string incomingPassword = "";
		static Peer peer;
		static TcpListener listener;
		static int maxConnections;
		static readonly List<Connection> clients = new List<Connection>();
		static Connection server;
		static NetworkPlayer self = new NetworkPlayer { id = -1, ipAddress = "127.0.0.1" };
		static int nextPlayer, nextView;
		static int session;
		static readonly ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		public static bool isServer { get { return peer == Peer.Server; } }
		public static bool isClient { get { return peer == Peer.Client; } }
		public static NetworkPlayer player { get { return self; } }

		/// <summary>The host registers the prefabs that Network.Instantiate may name.</summary>
		public static void RegisterPrefab(GameObject prefab) { prefabs[prefab.name] = prefab; }

		/// <summary>
		/// useNat is ignored here, and no NAT punch-through is attempted.
		/// </summary>
		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			if (peer != Peer.Disconnected) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			try
			{
				listener = new TcpListener(IPAddress.Any, listenPort);
				listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				listener.Start();
			}
			catch (SocketException)
			{
				listener = null;
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			peer = Peer.Server;
			maxConnections = connections;
			self = new NetworkPlayer { id = 0, ipAddress = "127.0.0.1" };
			nextPlayer = 1;
			int current = ++session;
			TcpListener l = listener;
			new Thread(() => AcceptLoop(l, current)) { IsBackground = true }.Start();
			inbox.Enqueue(() => EngineLoop.Broadcast("OnServerInitialized"));
			return NetworkConnectionError.NoError;
		}

		static void AcceptLoop(TcpListener l, int current)
		{
			while (true)
			{
				TcpClient tcp;
				try { tcp = l.AcceptTcpClient(); } catch (Exception) { return; }
				new Thread(() => ServeClient(tcp, current)) { IsBackground = true }.Start();
			}
		}

		static void ServeClient(TcpClient tcp, int current)
		{
			Connection c = new Connection { tcp = tcp, writer = new BinaryWriter(tcp.GetStream()) };
			try
			{
				BinaryReader reader = new BinaryReader(tcp.GetStream());
				BinaryReader hello = Frame(reader);
				if (hello.ReadByte() != HELLO) return;
				string password = hello.ReadString();
				lock (clients)
				{
					NetworkConnectionError error = password != incomingPassword ? NetworkConnectionError.InvalidPassword
						: clients.Count >= maxConnections ? NetworkConnectionError.TooManyConnectedPlayers : NetworkConnectionError.NoError;
					if (error != NetworkConnectionError.NoError || current != session)
					{
						c.Send(Build(REFUSED, w => w.Write((int)error)));
						tcp.Close();
						return;
					}
					c.player = new NetworkPlayer { id = nextPlayer++, ipAddress = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address.MapToIPv4().ToString() };
					c.Send(Build(WELCOME, w => { w.Write(c.player.id); w.Write(c.player.ipAddress); }));
					clients.Add(c);
				}
				inbox.Enqueue(() => { if (current == session) EngineLoop.Broadcast("OnPlayerConnected", c.player); });
				ReadFrames(reader, c, current);
			}
			catch (Exception) { }
			bool known;
			lock (clients) known = clients.Remove(c);
			tcp.Close();
			if (known) inbox.Enqueue(() => { if (current == session) EngineLoop.Broadcast("OnPlayerDisconnected", c.player); });
		}

		/// <summary>Queues every frame from the peer for the main thread until the connection ends.</summary>
		static void ReadFrames(BinaryReader reader, Connection c, int current)
		{
			while (true)
			{
				BinaryReader frame = Frame(reader);
				inbox.Enqueue(() => { if (current == session) Receive(frame, c); });
			}
		}

		public static NetworkConnectionError Connect(string ip, int port, string password)
		{
			if (peer != Peer.Disconnected) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			peer = Peer.Connecting;
			int current = ++session;
			new Thread(() => ClientLoop(ip, port, password, current)) { IsBackground = true }.Start();
			return NetworkConnectionError.NoError;
		}

		static void ClientLoop(string ip, int port, string password, int current)
		{
			TcpClient tcp = new TcpClient();
			Connection c = new Connection { tcp = tcp };
			bool welcomed = false;
			try
			{
				tcp.Connect(ip, port);
				c.writer = new BinaryWriter(tcp.GetStream());
				c.Send(Build(HELLO, w => w.Write(password)));
				BinaryReader reader = new BinaryReader(tcp.GetStream());
				BinaryReader answer = Frame(reader);
				if (answer.ReadByte() == REFUSED)
				{
					NetworkConnectionError error = (NetworkConnectionError)answer.ReadInt32();
					inbox.Enqueue(() => { if (current == session) { peer = Peer.Disconnected; EngineLoop.Broadcast("OnFailedToConnect", error); } });
					tcp.Close();
					return;
				}
				NetworkPlayer me = new NetworkPlayer { id = answer.ReadInt32(), ipAddress = answer.ReadString() };
				welcomed = true;
				inbox.Enqueue(() =>
				{
					if (current != session) return;
					server = c; self = me; peer = Peer.Client;
					EngineLoop.Broadcast("OnConnectedToServer");
				});
				ReadFrames(reader, c, current);
			}
			catch (Exception) { }
			tcp.Close();
			inbox.Enqueue(() =>
			{
				if (current != session) return;
				if (!welcomed) { peer = Peer.Disconnected; EngineLoop.Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed); return; }
				EngineLoop.Broadcast("OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
				if (current == session) { peer = Peer.Disconnected; server = null; }
			});
		}

		/// <summary>Closes the session; this end hears OnDisconnectedFromServer at once.</summary>
		public static void Disconnect()
		{
			Peer was = peer;
			session++;
			if (listener != null) { listener.Stop(); listener = null; }
			lock (clients) { foreach (Connection c in clients) c.tcp.Close(); clients.Clear(); }
			if (server != null) server.tcp.Close();
			if (was == Peer.Server || was == Peer.Client) EngineLoop.Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
			peer = Peer.Disconnected;
			server = null;
		}

		/// <summary>
		/// The group argument is ignored, and peers receive no rotation: their copy spawns at
		/// Quaternion.identity, whereas Unity sends the rotation.
		/// </summary>
		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			NetworkViewID id = new NetworkViewID { id = ++nextView + self.id * 100000, owner = self.id };
			GameObject go = Spawn(prefab.name, id, position, rotation, self);
			SendToPeers(Build(INSTANTIATE, w => { w.Write(prefab.name); w.Write(id.id); w.Write(id.owner); Write(w, position); }), null);
			return go;
		}

		static GameObject Spawn(string prefab, NetworkViewID id, Vector3 position, Quaternion rotation, NetworkPlayer sender)
		{
			GameObject go = (GameObject)Object.Instantiate(prefabs[prefab], position, rotation);
			go.GetComponent<NetworkView>().viewID = id;
			// Timestamps here are this end's Time.time when the message is handled, not the
			// sender's network time that Unity puts in the info.
			NetworkMessageInfo info = new NetworkMessageInfo { sender = sender, networkView = id, timestamp = Time.time };
			foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour) EngineLoop.Send(c, "OnNetworkInstantiate", info);
			return go;
		}

		/// <summary>No RPC is ever buffered here (none is sent buffered), so none is left to remove.</summary>
		public static void RemoveRPCs(NetworkPlayer p) { }
		public static void RemoveRPCs(NetworkViewID v) { }

		/// <summary>Destroys the objects that the player instantiated, here and on the peers.</summary>
		public static void DestroyPlayerObjects(NetworkPlayer p)
		{
			foreach (NetworkView v in Views().Where(v => v.viewID.owner == p.id).ToList())
			{
				int id = v.viewID.id;
				Object.Destroy(v.gameObject);
				SendToPeers(Build(DESTROY, w => w.Write(id)), null);
			}
		}

		internal static void SendRPC(NetworkView view, string name, RPCMode mode, object[] args)
		{
			NetworkMessageInfo info = new NetworkMessageInfo { sender = self, networkView = view.viewID, timestamp = Time.time };
			if (mode == RPCMode.All || (mode == RPCMode.Server && peer == Peer.Server)) Invoke(view, name, args, info);
			if (mode != RPCMode.Server || peer != Peer.Server)
				SendToPeers(BuildCall(view.viewID.id, name, mode, self, args), null);
		}

		static void SendToPeers(byte[] frame, Connection except)
		{
			if (peer == Peer.Server) { lock (clients) foreach (Connection c in clients) if (c != except) c.Send(frame); }
			else if (peer == Peer.Client && server != null) server.Send(frame);
		}

		static void Receive(BinaryReader r, Connection from)
		{
			byte type = r.ReadByte();
			if (type == INSTANTIATE)
			{
				string prefab = r.ReadString();
				NetworkViewID id = new NetworkViewID { id = r.ReadInt32(), owner = r.ReadInt32() };
				Spawn(prefab, id, ReadVector3(r), Quaternion.identity, from.player);
			}
			else if (type == DESTROY)
			{
				int id = r.ReadInt32();
				foreach (NetworkView v in Views().Where(v => v.viewID.id == id).ToList()) Object.Destroy(v.gameObject);
			}
			else if (type == CALL)
			{
				int id = r.ReadInt32();
				string name = r.ReadString();
				RPCMode mode = (RPCMode)r.ReadByte();
				NetworkPlayer sender = new NetworkPlayer { id = r.ReadInt32(), ipAddress = r.ReadString() };
				if (peer == Peer.Server) sender = from.player;
				object[] args = new object[r.ReadByte()];
				for (int i = 0; i < args.Length; i++) args[i] = ReadArg(r);
				NetworkView view = Views().FirstOrDefault(v => v.viewID.id == id);
				if (view == null) { Debug.Log("View ID " + id + " not found during lookup. Strange behaviour may occur"); return; }
				Invoke(view, name, args, new NetworkMessageInfo { sender = sender, networkView = view.viewID, timestamp = Time.time });
				// The server hands a client's Others or All call on to the other clients.
				if (peer == Peer.Server && mode != RPCMode.Server) SendToPeers(BuildCall(id, name, mode, sender, args), from);
			}
		}

		static void Invoke(NetworkView view, string name, object[] args, NetworkMessageInfo info)
		{
			foreach (Component c in view.gameObject.components.ToArray())
			{
				if (!(c is MonoBehaviour)) continue;
				MethodInfo m = EngineLoop.FindMethod(c.GetType(), name);
				if (m == null || m.GetCustomAttribute<RPC>() == null) continue;
				object[] a = m.GetParameters().Length == args.Length + 1 ? args.Concat(new object[] { info }).ToArray() : args;
				EngineLoop.Guard(() => m.Invoke(c, a));
				return;
			}
			Debug.Log("RPC call failed because the function '" + name + "' does not exist in any script attached to '" + view.gameObject.name + "'");
		}

		static IEnumerable<NetworkView> Views()
		{
			foreach (GameObject go in EngineLoop.objects.ToArray())
				if (!go.isPrefab && !go.destroyed && go.GetComponent<NetworkView>() != null) yield return go.GetComponent<NetworkView>();
		}

		/// <summary>Hands the queued network messages to the scene, on the main thread.</summary>
		internal static void Poll()
		{
			while (inbox.TryDequeue(out Action a)) EngineLoop.Guard(a);
		}

		static byte[] BuildCall(int id, string name, RPCMode mode, NetworkPlayer sender, object[] args)
		{
			return Build(CALL, w =>
			{
				w.Write(id); w.Write(name); w.Write((byte)mode); w.Write(sender.id); w.Write(sender.ipAddress ?? "");
				w.Write((byte)args.Length);
				foreach (object a in args) WriteArg(w, a);
			});
		}

		static byte[] Build(byte type, Action<BinaryWriter> body)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			w.Write(type);
			body(w);
			w.Flush();
			return ms.ToArray();
		}

		static BinaryReader Frame(BinaryReader reader)
		{
			int length = reader.ReadInt32();
			return new BinaryReader(new MemoryStream(reader.ReadBytes(length)));
		}

		/// <summary>
		/// Only int, float, string, byte[] and Vector3 travel. Other types throw here, such as the
		/// Quaternion, NetworkPlayer and NetworkViewID that Unity's RPCs accept.
		/// </summary>
		static void WriteArg(BinaryWriter w, object a)
		{
			if (a is int) { w.Write('i'); w.Write((int)a); }
			else if (a is float) { w.Write('f'); w.Write((float)a); }
			else if (a is string) { w.Write('s'); w.Write((string)a); }
			else if (a is byte[]) { w.Write('b'); w.Write(((byte[])a).Length); w.Write((byte[])a); }
			else if (a is Vector3) { w.Write('v'); Write(w, (Vector3)a); }
			else throw new ArgumentException("RPC argument type not supported: " + a);
		}

		static object ReadArg(BinaryReader r)
		{
			switch (r.ReadChar())
			{
				case 'i': return r.ReadInt32();
				case 'f': return r.ReadSingle();
				case 's': return r.ReadString();
				case 'b': return r.ReadBytes(r.ReadInt32());
				default: return ReadVector3(r);
			}
		}

		static void Write(BinaryWriter w, Vector3 v) { w.Write(v.x); w.Write(v.y); w.Write(v.z); }
		static Vector3 ReadVector3(BinaryReader r) { return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }
	}
}
