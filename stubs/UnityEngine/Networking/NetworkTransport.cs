// Stand-in for UNet's low-level NetworkTransport: real UDP datagrams on loopback, hosts owned by the component that added them.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
	// Datagram: [kind][sender's connection id, int32 little-endian][channel][payload]. No reliability, ordering or
	// fragmentation beyond what UDP on loopback gives. Unlike Unity, several components may drain Receive in one process:
	// a host belongs to the component whose message added it (see Visible).
	public static class NetworkTransport
	{
		const byte KindConnect = 1, KindAccept = 2, KindData = 3, KindDisconnect = 4;
		const int HeaderSize = 6, MaxDatagram = 65507, RetryMs = 250;

		class Connection
		{
			public int id;
			public int remoteId = -1;	// the peer's own id for this connection; -1 until accepted
			public IPEndPoint peer;
			public bool connected;
			public long started, lastSent;
		}

		struct Event
		{
			public NetworkEventType type;
			public int connectionId, channelId;
			public byte[] data;
			public NetworkError error;
		}

		class Host
		{
			public int id;
			public Socket socket;
			public HostTopology topology;
			public object owner;
			public bool refused;	// a socket error (ICMP port unreachable) is waiting to fail the pending connections
			public int nextConnectionId = 1;
			public readonly Dictionary<int, Connection> connections = new Dictionary<int, Connection>();
			public readonly Queue<Event> events = new Queue<Event>();
		}

		static readonly object gate = new object();
		static readonly List<Host> hosts = new List<Host>();	// index = host id; null = free
		static readonly HashSet<object> receivers = new HashSet<object>(ReferenceEqualityComparer.Instance);
		static readonly List<Host> visible = new List<Host>();
		static readonly List<Connection> pending = new List<Connection>();
		static readonly byte[] scratch = new byte[65536];

		// Linux reports ICMP errors of unconnected sockets only with IP_RECVERR, queued with the refused datagram
		static readonly bool errorQueue = OperatingSystem.IsLinux();

		static object Current => EngineLoop.current;
		static long Now => Environment.TickCount64;

		// nothing to set up: AddHost opens the sockets
		public static void Init()
		{
		}

		public static void Shutdown()
		{
			lock (gate)
			{
				object caller = Current;
				// Inside the loop only the hosts visible to the caller are closed and forgotten,
				// unlike Unity's Shutdown, which tears down every host.
				foreach (Host h in Visible(caller))
				{
					// tell the peers, so that they do not wait for a keep-alive that this stand-in does not send
					foreach (Connection c in h.connections.Values)
						if (c.connected)
							Transmit(h, c, KindDisconnect, 0, null, 0);
					h.socket.Dispose();
					hosts[h.id] = null;
				}
				if (caller == null)
					receivers.Clear();
			}
		}

		// ip is not used: every host binds to loopback
		public static int AddHost(HostTopology topology, int port = 0, string ip = null)
		{
			if (topology == null)
				throw new ArgumentNullException(nameof(topology));
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			try
			{
				socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
				socket.Blocking = false;
				if (errorQueue)
					socket.SetRawSocketOption(0, 11, BitConverter.GetBytes(1));	// IPPROTO_IP, IP_RECVERR
				socket.ReceiveBufferSize = 4 << 20;	// room for bursts (the system may cap it)
			}
			catch (Exception e) when (e is SocketException || e is ArgumentOutOfRangeException)
			{
				socket.Dispose();
				return -1;
			}
			lock (gate)
			{
				int id = hosts.IndexOf(null);
				if (id < 0)
				{
					id = hosts.Count;
					hosts.Add(null);
				}
				hosts[id] = new Host { id = id, socket = socket, topology = topology, owner = Current };
				return id;
			}
		}

		public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
		{
			lock (gate)
			{
				Host h = FindHost(hostId, out error);
				if (h == null)
					return 0;
				IPAddress ip = Resolve(address);
				if (ip == null || port <= 0 || port > 65535)
				{
					error = (byte)(ip == null ? NetworkError.DNSFailure : NetworkError.UsageError);
					return 0;
				}
				if (h.connections.Count >= h.topology.MaxDefaultConnections)
				{
					error = (byte)NetworkError.NoResources;
					return 0;
				}
				Connection c = new Connection { id = h.nextConnectionId++, peer = new IPEndPoint(ip, port), started = Now };
				Transmit(h, c, KindConnect, 0, null, 0);	// repeated by Poll until accepted or timed out
				h.connections.Add(c.id, c);
				return c.id;
			}
		}

		// connects like Connect: no delay or packet loss is simulated
		public static int ConnectWithSimulator(int hostId, string address, int port, int exceptionConnectionId, out byte error, ConnectionSimulatorConfig conf)
		{
			return Connect(hostId, address, port, exceptionConnectionId, out error);
		}

		public static bool Disconnect(int hostId, int connectionId, out byte error)
		{
			lock (gate)
			{
				Connection c = FindConnection(hostId, connectionId, out Host h, out error);
				if (c == null)
					return false;
				Transmit(h, c, KindDisconnect, 0, null, 0);
				h.connections.Remove(c.id);
				// as in UNet, the side that disconnects gets the DisconnectEvent too
				Enqueue(h, NetworkEventType.DisconnectEvent, c.id, 0, null, NetworkError.Ok);
				return true;
			}
		}

		public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
		{
			lock (gate)
			{
				Connection c = FindConnection(hostId, connectionId, out Host h, out error);
				if (c == null)
					return false;
				NetworkError e = NetworkError.Ok;
				if (!c.connected)
					e = NetworkError.WrongConnection;
				else if (channelId < 0 || channelId >= h.topology.DefaultConfig.channels.Count)
					e = NetworkError.WrongChannel;
				else if (buffer == null || size < 0 || size > buffer.Length)
					e = NetworkError.BadMessage;
				else if (size > MaxDatagram - HeaderSize)
					e = NetworkError.MessageToLong;
				else
					e = Transmit(h, c, KindData, channelId, buffer, size);
				error = (byte)e;
				return e == NetworkError.Ok;
			}
		}

		public static NetworkEventType Receive(out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
		{
			hostId = -1;
			connectionId = 0;
			channelId = 0;
			receivedSize = 0;
			error = (byte)NetworkError.Ok;
			lock (gate)
			{
				object caller = Current;
				List<Host> mine = Visible(caller);
				if (caller != null)
					receivers.Add(caller);
				foreach (Host h in mine)
					Poll(h);
				foreach (Host h in mine)
				{
					if (h.events.Count == 0)
						continue;
					Event e = h.events.Dequeue();
					hostId = h.id;
					connectionId = e.connectionId;
					channelId = e.channelId;
					error = (byte)e.error;
					if (e.data != null)
					{
						// too long: the event is dropped, receivedSize tells the size it needed
						receivedSize = e.data.Length;
						if (buffer == null || e.data.Length > Math.Min(bufferSize, buffer.Length))
							error = (byte)NetworkError.MessageToLong;
						else
							Buffer.BlockCopy(e.data, 0, buffer, 0, e.data.Length);
					}
					return e.type;
				}
				return NetworkEventType.Nothing;
			}
		}

		public static void GetConnectionInfo(int hostId, int connectionId, out string address, out int port, out NetworkID network, out NodeID dstNode, out byte error)
		{
			network = NetworkID.Invalid;
			dstNode = NodeID.Invalid;
			lock (gate)
			{
				Connection c = FindConnection(hostId, connectionId, out Host h, out error);
				address = c?.peer.Address.ToString();
				port = c?.peer.Port ?? 0;
			}
		}

		// sends go out at once
		public static int GetOutgoingMessageQueueSize(int hostId, out byte error)
		{
			lock (gate)
			{
				FindHost(hostId, out error);
				return 0;
			}
		}

		// the hosts a caller drains: all of them outside the loop; else its own and those whose owner is gone, or never
		// receives and is of another type (the game's menu joins through NetBench; two NetBench objects stay apart)
		static List<Host> Visible(object caller)
		{
			visible.Clear();
			foreach (Host h in hosts)
				if (h != null && (caller == null || h.owner == null || ReferenceEquals(h.owner, caller) || h.owner.Equals(null) || (!receivers.Contains(h.owner) && h.owner.GetType() != caller.GetType())))
					visible.Add(h);
			return visible;
		}

		static Host FindHost(int hostId, out byte error)
		{
			Host h = hostId >= 0 && hostId < hosts.Count ? hosts[hostId] : null;
			error = (byte)(h == null ? NetworkError.WrongHost : NetworkError.Ok);
			return h;
		}

		static Connection FindConnection(int hostId, int connectionId, out Host h, out byte error)
		{
			h = FindHost(hostId, out error);
			if (h == null)
				return null;
			if (h.connections.TryGetValue(connectionId, out Connection c))
				return c;
			error = (byte)NetworkError.WrongConnection;
			return null;
		}

		static IPAddress Resolve(string address)
		{
			if (string.IsNullOrEmpty(address))
				return null;
			if (!IPAddress.TryParse(address, out IPAddress ip))
			{
				try
				{
					IPAddress[] all = Dns.GetHostAddresses(address);
					ip = Array.Find(all, a => a.AddressFamily == AddressFamily.InterNetwork) ?? (all.Length > 0 ? all[0] : null);
				}
				catch (Exception e) when (e is SocketException || e is ArgumentException)
				{
					return null;
				}
			}
			if (ip != null && ip.IsIPv4MappedToIPv6)
				ip = ip.MapToIPv4();
			return ip != null && IPAddress.IsLoopback(ip) ? IPAddress.Loopback : ip;
		}

		static bool Refused(SocketException e)
		{
			return e.SocketErrorCode == SocketError.ConnectionRefused || e.SocketErrorCode == SocketError.ConnectionReset;
		}

		static NetworkError Transmit(Host h, Connection c, byte kind, int channel, byte[] payload, int size)
		{
			byte[] datagram = new byte[HeaderSize + size];
			datagram[0] = kind;
			BinaryPrimitives.WriteInt32LittleEndian(datagram.AsSpan(1), c.id);
			datagram[5] = (byte)channel;
			if (size > 0)
				Buffer.BlockCopy(payload, 0, datagram, HeaderSize, size);
			c.lastSent = Now;
			for (int attempt = 0; attempt < 2; attempt++)
			{
				try
				{
					h.socket.SendTo(datagram, c.peer);
					return NetworkError.Ok;
				}
				catch (SocketException e) when (Refused(e))
				{
					h.refused |= !errorQueue;	// left by an earlier datagram: send again
				}
				catch (SocketException e) when (e.SocketErrorCode == SocketError.WouldBlock || e.SocketErrorCode == SocketError.NoBufferSpaceAvailable)
				{
					return NetworkError.NoResources;
				}
				catch (SocketException)
				{
					break;	// lost like any datagram
				}
			}
			return NetworkError.Ok;
		}

		static void Poll(Host h)
		{
			while (errorQueue && h.socket.Poll(0, SelectMode.SelectError))
			{
				// MSG_ERRQUEUE: the refused datagram, from its destination
				EndPoint to = new IPEndPoint(IPAddress.Any, 0);
				SocketFlags flags = (SocketFlags)0x2000;
				int n;
				try
				{
					n = h.socket.ReceiveMessageFrom(scratch, 0, scratch.Length, ref flags, ref to, out _);
				}
				catch (SocketException)
				{
					break;
				}
				if (n >= HeaderSize && scratch[0] == KindConnect && h.connections.TryGetValue(BinaryPrimitives.ReadInt32LittleEndian(scratch.AsSpan(1)), out Connection c)
					&& !c.connected && c.peer.Equals(to))
				{
					h.connections.Remove(c.id);
					Enqueue(h, NetworkEventType.DisconnectEvent, c.id, 0, null, NetworkError.Timeout);
				}
			}
			while (true)
			{
				EndPoint from = new IPEndPoint(IPAddress.Any, 0);
				int n;
				try
				{
					// a pending socket error also makes the socket readable
					if (!h.socket.Poll(0, SelectMode.SelectRead))
						break;
					n = h.socket.ReceiveFrom(scratch, ref from);
				}
				catch (SocketException e)
				{
					if (!Refused(e))
						break;
					h.refused |= !errorQueue;
					continue;
				}
				Handle(h, (IPEndPoint)from, n);
			}
			long now = Now;
			pending.Clear();
			foreach (Connection c in h.connections.Values)
				if (!c.connected)
					pending.Add(c);
			// elsewhere (Windows) a refusal names no peer: it fails every pending connection of the host
			bool refused = h.refused;
			h.refused = false;
			foreach (Connection c in pending)
			{
				// Only pending connections time out here. Nothing pings an established connection,
				// so one whose peer goes silent stays open, unlike Unity, which drops it with
				// Timeout after DisconnectTimeout.
				if (refused || now - c.started >= h.topology.DefaultConfig.DisconnectTimeout)
				{
					h.connections.Remove(c.id);
					Enqueue(h, NetworkEventType.DisconnectEvent, c.id, 0, null, NetworkError.Timeout);
				}
				else if (now - c.lastSent >= RetryMs)
					Transmit(h, c, KindConnect, 0, null, 0);
			}
		}

		static void Handle(Host h, IPEndPoint from, int n)
		{
			if (n < HeaderSize)
				return;
			int sender = BinaryPrimitives.ReadInt32LittleEndian(scratch.AsSpan(1));
			Connection c = null;
			foreach (Connection k in h.connections.Values)
				if (k.connected && k.remoteId == sender && k.peer.Equals(from))
					c = k;
			switch (scratch[0])
			{
			case KindConnect:
				if (c == null)
				{
					if (h.connections.Count >= h.topology.MaxDefaultConnections)
						return;	// full: the requester times out
					c = new Connection { id = h.nextConnectionId++, remoteId = sender, peer = from, connected = true, started = Now };
					h.connections.Add(c.id, c);
					Enqueue(h, NetworkEventType.ConnectEvent, c.id, 0, null, NetworkError.Ok);
				}
				// answered again for a repeated request; the payload names the requester's connection
				byte[] requester = new byte[4];
				BinaryPrimitives.WriteInt32LittleEndian(requester, sender);
				Transmit(h, c, KindAccept, 0, requester, 4);
				break;
			case KindAccept:
				if (n >= HeaderSize + 4 && h.connections.TryGetValue(BinaryPrimitives.ReadInt32LittleEndian(scratch.AsSpan(HeaderSize)), out c)
					&& !c.connected && c.peer.Equals(from))
				{
					c.connected = true;
					c.remoteId = sender;
					Enqueue(h, NetworkEventType.ConnectEvent, c.id, 0, null, NetworkError.Ok);
				}
				break;
			case KindData:
				if (c != null)
					Enqueue(h, NetworkEventType.DataEvent, c.id, scratch[5], scratch.AsSpan(HeaderSize, n - HeaderSize).ToArray(), NetworkError.Ok);
				break;
			case KindDisconnect:
				if (c != null)
				{
					h.connections.Remove(c.id);
					Enqueue(h, NetworkEventType.DisconnectEvent, c.id, 0, null, NetworkError.Ok);
				}
				break;
			}
		}

		static void Enqueue(Host h, NetworkEventType type, int connectionId, int channelId, byte[] data, NetworkError error)
		{
			h.events.Enqueue(new Event { type = type, connectionId = connectionId, channelId = channelId, data = data, error = error });
		}
	}
}
