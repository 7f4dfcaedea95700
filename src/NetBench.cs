/*
 * Runs one side of a session, server or client, over Unity's low-level NetworkTransport. Update
 * drains every queued network event each frame and passes it to OnConnect, OnData or OnDisconnect.
 * OnData switches on the packet's message type: the server checks and relays packets and holds
 * authority over persistent data units (PDUs), flags, bans and tickets, while a client applies the
 * changes and queues packets in dataPackets, which LateUpdate clears. Cached byte arrays are
 * streamed by the SendPendingCache coroutine as indexed bytes, up to 16 per packet, and each index
 * is confirmed by the receiver; the server also keeps finished arrays on disk. The handlers pick
 * their role by testing _localConnectionIndex, which is 0 on the server and the connection id on a
 * client. ShutDown saves a server session to lastsession.json, and RestorePrevious loads it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.Networking.Types;

public class NetBench : MonoBehaviour
{
	/// <summary>
	/// Clients send this string in GiveServerVersion; anything but an exact match gets them
	/// disconnected.
	/// </summary>
	private string _version = "0.8.0";

	/// <summary>
	/// Static, so it survives the scene reload that RestartSession triggers; Start reads it to
	/// restore the saved session and then resets it to false.
	/// </summary>
	public static bool restarted;

	/// <summary>
	/// When set, LateUpdate empties dataPackets every frame, so game scripts must read the inbox
	/// during Update, before LateUpdate runs.
	/// </summary>
	public bool autoPurgePackets = true;

	/// <summary>
	/// Stays -1 until an IDget packet gives this client its id, and ShutDown sets it back to -1.
	/// </summary>
	private int _myClientID = -1;

	private int _myShardChannel = -1;

	/// <summary>
	/// The server's named booleans. Clients mirror them through FlagSet, FlagUnSet and FlagRemove
	/// packets, and ShutDown writes them into the saved session.
	/// </summary>
	private Dictionary<string, bool> _serverFlags;

	public Dictionary<string, bool> serverFlags
	{
		get
		{
			if(_serverFlags == null)
				_serverFlags = new Dictionary<string, bool>();

			return _serverFlags;
		}
	}

	/// <summary>
	/// Loaded in Start from lastsession.json and rebuilt by ShutDown whenever a server stops.
	/// </summary>
	public SessionInfo lastSession { get; set; }

	private NetBenchServerInfo _serverInfo;

	/// <summary>
	/// Made on first use with a default name and an empty admin password; RQusConvArray grants
	/// admin rights only when the password is non-empty, so nobody can become admin until one is
	/// set.
	/// </summary>
	public NetBenchServerInfo serverInfo 
	{ 
		get 
		{
			if(_serverInfo == null)
				_serverInfo = new NetBenchServerInfo{sessionName="NetBench Session", adminPassword=""};

			return _serverInfo;
		}
	}

	[Space]
	public bool forceSequencedRelay = true;

	LinkedList<NetBenchPacket> _forcedFileRelay;
	/// <summary>
	/// Holds copies of Data packets to be relayed on the reliable file channel; Update sends at
	/// most 10 per frame and removes them as they go out.
	/// </summary>
	public LinkedList<NetBenchPacket> forcedFileRelay
	{
		get
		{
			if(_forcedFileRelay == null)
				_forcedFileRelay = new LinkedList<NetBenchPacket>();

			return _forcedFileRelay;
		}
	}

	List<ClientRecord> _bannedClients;
	/// <summary>
	/// Ban records are checked by IP in OnConnect and by device hash in CHStore, and admin packets
	/// and the server UI add to the list.
	/// </summary>
	public List<ClientRecord> bannedClients
	{
		get
		{
			if(_bannedClients == null)
				_bannedClients = new List<ClientRecord>();

			return _bannedClients;
		}
	}

	/// <summary>
	/// Points to the active instance; Update sets it on every running frame, and OnDestroy clears
	/// it.
	/// </summary>
	public static NetBench globalNetBench;

	public string version { get { return _version; } }

	LinkedList<NetBenchPacket> _dataPackets;
	/// <summary>
	/// The inbox game code reads: handlers append packets the game must react to, and LateUpdate
	/// may clear it each frame.
	/// </summary>
	public LinkedList<NetBenchPacket> dataPackets
	{
		get
		{
			if(_dataPackets == null)
				_dataPackets = new LinkedList<NetBenchPacket>();

			return _dataPackets;
		}
	}

	Dictionary<int, NetBenchClient> _clients;
	/// <summary>
	/// Keyed by connection id on the server; on a client, keyed by the ids the server announces in
	/// NewClient packets.
	/// </summary>
	public Dictionary<int, NetBenchClient> clients
	{
		get
		{
			if(_clients == null)
				_clients = new Dictionary<int, NetBenchClient>();

			return _clients;
		}
	}
	/// <summary>
	/// Keyed by device hash, so a byte quota carries over when the same device reconnects under a
	/// new connection id.
	/// </summary>
	public Dictionary<string, NetBenchClient> clientHistory = new Dictionary<string, NetBenchClient>();

	/// <summary>
	/// Null means autodetect: the first GiveGameVersion received sets the only allowed version.
	/// </summary>
	public LinkedList<string> appVersions;

	public bool listServer;

	Dictionary<int, NetBenchPersistentData> _tickets;
	/// <summary>
	/// Misc records filed by clients; the server gives each one the lowest free id, starting from
	/// 0.
	/// </summary>
	public Dictionary<int, NetBenchPersistentData> tickets
	{
		get
		{
			if(_tickets == null)
				_tickets = new Dictionary<int, NetBenchPersistentData>();

			return _tickets;
		}
	}

	Dictionary<int, NetBenchPersistentData> _persistentData;
	/// <summary>
	/// PDUs keyed by id. The server gives each new one the lowest free id, and a PDU with a
	/// positive life is counted down in Update and removed by the server at zero.
	/// </summary>
	public Dictionary<int, NetBenchPersistentData> persistentData
	{
		get
		{
			if(_persistentData == null)
				_persistentData = new Dictionary<int, NetBenchPersistentData>();

			return _persistentData;
		}
	}

	Dictionary<uint, NetBenchPersistentData> _cachedData;
	/// <summary>
	/// Finished or in-progress cached byte arrays keyed by index; the server also keeps finished
	/// ones as files under ntCacheDir and reloads them from there on demand.
	/// </summary>
	public Dictionary<uint, NetBenchPersistentData> cachedData
	{
		get
		{
			if(_cachedData == null)
				_cachedData = new Dictionary<uint, NetBenchPersistentData>();

			return _cachedData;
		}
	}

	Dictionary<uint, NetBenchPersistentData> _pendingCachedDataUpload;
	/// <summary>
	/// Client-side arrays waiting to be uploaded. Nothing in this class adds to it, and the
	/// CacheStoreIDOpen and CacheStoreIDTaken handlers ignore any index that is not in it.
	/// </summary>
	public Dictionary<uint, NetBenchPersistentData> pendingCachedDataUpload
	{
		get
		{
			if(_pendingCachedDataUpload == null)
				_pendingCachedDataUpload = new Dictionary<uint, NetBenchPersistentData>();

			return _pendingCachedDataUpload;
		}
	}

	Dictionary<uint, NetBenchPersistentData> _pendingCachedDataDownload;
	/// <summary>
	/// Client-side arrays being downloaded, sized from the length the server announces in
	/// CacheFetchIDAvailable and moved into cachedData once every byte has arrived.
	/// </summary>
	public Dictionary<uint, NetBenchPersistentData> pendingCachedDataDownload
	{
		get
		{
			if(_pendingCachedDataDownload == null)
				_pendingCachedDataDownload = new Dictionary<uint, NetBenchPersistentData>();

			return _pendingCachedDataDownload;
		}
	}

	/// <summary>
	/// Folder under Application.persistentDataPath where the server writes finished cache arrays,
	/// one file per index.
	/// </summary>
	string ntCacheDir = "ntcache";

	Dictionary<uint, LinkedList<int>> _cacheBroadcastJobs;
	/// <summary>
	/// For each cache index, the destination ids that have a SendPendingCache coroutine running;
	/// this stops a second stream of the same index to the same destination.
	/// </summary>
	public Dictionary<uint, LinkedList<int>> cacheBroadcastJobs
	{
		get
		{
			if(_cacheBroadcastJobs == null)
				_cacheBroadcastJobs = new Dictionary<uint, LinkedList<int>>();

			return _cacheBroadcastJobs;
		}
	}

	Dictionary<uint, LinkedList<int>> _pendingDataToReceiveOnServer;
	/// <summary>
	/// Destinations that asked for an index while the server was still receiving it;
	/// PendingUPD_DoneOnServer starts their streams once the upload completes.
	/// </summary>
	public Dictionary<uint, LinkedList<int>> pendingDataToReceiveOnServer
	{
		get
		{
			if(_pendingDataToReceiveOnServer == null)
				_pendingDataToReceiveOnServer = new Dictionary<uint, LinkedList<int>>();

			return _pendingDataToReceiveOnServer;
		}
	}

	/// <summary>
	/// One slot of a stream's pending array: a non-null slot means the byte at that index is still
	/// unconfirmed. Senders keep the byte in data; receivers only use empty instances as markers.
	/// </summary>
	public class PendingIndexedByte
	{
		public byte data;
	}

	/// <summary>
	/// Drops cache entries still being built by fromID. Keys are gathered first and removed
	/// afterwards, because removing from a Dictionary while enumerating it throws.
	/// </summary>
	public void ClientPartialPDUDeletion(int fromID)
	{
		List<uint> pendingDeletion = null;

		foreach(KeyValuePair<uint, NetBenchPersistentData> p in cachedData)
		{
			if (p.Value.beingBuilt && p.Value.lockedToID == fromID)
			{
				if (pendingDeletion == null)
					pendingDeletion = new List<uint>();
				
				pendingDeletion.Add(p.Key);
				Log("Deleting partial PDU: " + p.Key);
			}
		}

		if (pendingDeletion != null)
		{
			foreach(uint erase in pendingDeletion)
				cachedData.Remove(erase);
		}
	}

	/// <summary>
	/// Host id returned by AddHost, passed to every Send and Disconnect; server packets also use it
	/// as their sender id, and a Data packet addressed to it is meant for the server itself.
	/// </summary>
	int ID_Host = 0;

	/// <summary>
	/// Left at 0 by ServerStart and set by Join to the connection id that Connect returns, so 0
	/// marks the server role and any positive value the client role.
	/// </summary>
	int _localConnectionIndex = 0;
	public int localConnectionIndex { get { return _localConnectionIndex; } }
	public int myClientID { get { return _myClientID; } }

	NetBenchClient _myClientData;
	/// <summary>
	/// This machine's own client record: the entry of clients under myClientID once the game has made one, else one of its own.
	/// </summary>
	public NetBenchClient myClientData
	{
		get
		{
			NetBenchClient c = null;
			// A record in clients takes priority; the fallback record is made once and gets its id
			// refreshed on every call, so it follows _myClientID after IDget.
			if (!clients.TryGetValue(_myClientID, out c))
			{
				if (_myClientData == null)
					_myClientData = new NetBenchClient();
				c = _myClientData;
				c.id = _myClientID;
			}
			// Set on every call so that whichever record is returned points back to this instance.
			c.netBench = this;
			return c;
		}
	}

	/// <summary>
	/// Characters per client id, then per character id; ShutDown clears them together with clients.
	/// </summary>
	Dictionary<int, Dictionary<int, NetBenchCharacter>> characters = new Dictionary<int, Dictionary<int, NetBenchCharacter>>();
	/// <summary>
	/// The character charId of the client clientId, made on first request and kept for the session; null while clientId is
	/// no client (-1 before joining) or an unknown one.
	/// </summary>
	public NetBenchCharacter GetCharacter(int clientId, int charId)
	{
		if (clientId == -1)
			return null;
		Dictionary<int, NetBenchCharacter> ofClient = null;
		// The per-client dictionary is added before the owner is looked up, so a request for an
		// unknown client leaves an empty entry behind but returns null.
		if (!characters.TryGetValue(clientId, out ofClient))
		{
			ofClient = new Dictionary<int, NetBenchCharacter>();
			characters.Add(clientId, ofClient);
		}
		NetBenchCharacter c = null;
		if (!ofClient.TryGetValue(charId, out c))
		{
			NetBenchClient owner = null;
			// This machine's own id resolves through myClientData, so local characters can be made
			// even before clients holds a record for this machine.
			if (clientId == _myClientID)
				owner = myClientData;
			else if (!clients.TryGetValue(clientId, out owner))
				return null;
			c = new NetBenchCharacter(this, owner);
			ofClient.Add(charId, c);
		}
		return c;
	}

	/// <summary>
	/// Filled from SystemInfo.deviceUniqueIdentifier when FullAuth arrives, then sent to the server
	/// in a CHStore packet.
	/// </summary>
	string _myClientHsh = null;
	public string myClientHsh { get { return _myClientHsh; } }
	/// <summary>
	/// Turns true when the server's FullAuth packet arrives and false again in ShutDown.
	/// </summary>
	bool _fullAuthLocal = false;
	public  bool fullAuthLocal { get { return _fullAuthLocal; } }
	public int myClientRank = 0;

	public bool blockIncomingConnections = false;

	/// <summary>
	/// Channel ids come from Start in AddChannel order; both ends build the same config, so the
	/// same id means the same channel on each peer.
	/// </summary>
	public byte m_Channel_Reliable;
	public byte m_Channel_ReliableStateUpdate;
	public byte m_Channel_UnreliableSequenced;
	public byte m_Channel_UnreliableStateUpdate;
	
	/// <summary>
	/// Files and cache traffic each get their own reliable sequenced channel, and each such channel
	/// keeps its own order.
	/// </summary>
	public byte m_Channel_ReliableFile;

	public byte m_Channel_ReliableCache;

	/// <summary>
	/// Built in Start with room for 64 connections; AddHost uses it, and the Data relay reads each
	/// incoming channel's QoS type from its config.
	/// </summary>
	HostTopology m_HostTopology;

	[Space]
	public bool logEvents;

	/// <summary>
	/// Setting -1 logs an error before the value is stored.
	/// </summary>
	public int myShardChannel
	{
		get { return _myShardChannel; }
		set 
		{ 
			if (value == -1)
				Debug.LogError("Disconnected");

			_myShardChannel = value;
		}
	}

	/// <summary>
	/// Log lines shown in the UI, trimmed from the front as new ones arrive.
	/// </summary>
	private LinkedList<string> stored = new LinkedList<string>();
	/// <summary>
	/// y set to infinity makes the scroll view start at its bottom.
	/// </summary>
	private Vector2 logPosition = new Vector2(){x=0f, y=Mathf.Infinity};
	private Vector2 pListPosition = new Vector2(){x=0f, y=Mathf.Infinity};
	private Vector2 scrollView;

    /// <summary>
    /// Kept as text for the UI fields and parsed with int.TryParse when Host or Join is pressed.
    /// </summary>
    public string hostPort = "54321";
	public string joinIP = "127.0.0.1";

	public bool showUI = true;
	public bool allowHosting = true;
	public bool allowJoining = true;

	private string addingNewVersion = "";

	private string addingNewFlag = "";

	private bool addNewVersion;

	private bool showFlags;

	/// <summary>
	/// Counts relayed sends; the server panel of OnGUI resets it to 0 on every GUI pass.
	/// </summary>
	public int relayActivity;

	public string myPublicIP;

	/// <summary>
	/// Lowest free PDU id found by the last AllocationRequest, shown in the server UI.
	/// </summary>
	private int nextAvailPDUId;

	private int soughtAvailId;

	public enum Mode
	{
		Server,
		Client
	}
	[Space]
	public Mode mode;

	/// <summary>
	/// Number of Receive calls in the last Update, including the final call that returned Nothing.
	/// </summary>
	int queSize;

	public bool simulateBadConnection;

	bool __running = false;

	bool _running
	{
		get
		{
			return __running;
		}
		set 
		{
			__running = value;
		}
	}
	/// <summary>
	/// Turned on by hosting, joining or RestorePrevious, and off by ShutDown; Update and the UI
	/// branch on it.
	/// </summary>
	public bool running
	{
		get
		{
			return _running;
		}
	}

	void Start()
	{
		// A newer instance replaces an older one: the old one is shut down, which saves a server
		// session, and its GameObject is destroyed.
		if(globalNetBench != null && globalNetBench != this)
		{
			globalNetBench.ShutDown();
			Destroy(globalNetBench.gameObject);

			globalNetBench = this;
		}

		// A session file that cannot be parsed is only logged, so lastSession stays null and no
		// restore is offered.
		if (File.Exists(Application.dataPath + "/lastsession.json"))
		{
			try
			{
				lastSession = JsonUtility.FromJson<SessionInfo>( File.ReadAllText(Application.dataPath + "/lastsession.json") );
			}
			catch
			{
				Log("lastsession.json file found, but could not be read!");
			}
		}

		// The order of these calls sets the channel ids, so both ends must add the same channels
		// in the same order.
		ConnectionConfig config = new ConnectionConfig();
		m_Channel_Reliable = config.AddChannel(QosType.ReliableSequenced);
		m_Channel_ReliableFile = config.AddChannel(QosType.ReliableSequenced);
		m_Channel_ReliableCache = config.AddChannel(QosType.ReliableSequenced);
		m_Channel_ReliableStateUpdate = config.AddChannel(QosType.ReliableStateUpdate);
		m_Channel_UnreliableSequenced = config.AddChannel(QosType.UnreliableSequenced);
		m_Channel_UnreliableStateUpdate = config.AddChannel(QosType.StateUpdate);
		// In milliseconds: a connection silent for 10 seconds is dropped and shows up as a
		// DisconnectEvent.
		config.DisconnectTimeout = 10000;
		m_HostTopology = new HostTopology(config, 64);

		if (allowHosting)
		{
			// Hosting builds raise the frame rate cap, so Update polls the transport up to 480
			// times per second.
			Application.targetFrameRate = 480;

			// A restart triggered by RestartSession, or the "-ar" command-line argument, brings
			// the saved session back right away without using the UI.
			if (restarted)
				RestorePrevious();
			else
			{
				// command line autorun feature
				foreach(string arg in System.Environment.GetCommandLineArgs())
				{
					if (arg == "-ar")
					{
						RestorePrevious();
					}
				}
			}
		}
		restarted = false;
	}

	/// <summary>
	/// Returns the admin password through byteStreamAsString; RQusConvArray compares incoming
	/// strings with it.
	/// </summary>
	public string gArray1 { get { return byteStreamAsString; } }

	/// <summary>
	/// Seconds left until the next quota relief; Update counts it down and sets it back to 1.
	/// </summary>
	internal float quotaDeplete;

	void Update()
	{
		if (_running)
		{
			globalNetBench = this;

			int recHostId; 
			int connectionId; 
			int channelId; 
			// One 4 KB buffer is reused for every Receive in this frame, so OnData copies out the
			// bytes it needs.
			byte[] recBuffer = new byte[1024 * 4]; 
			int bufferSize = 1024 * 4;
			int dataSize;
			byte error;
			NetworkEventType recNetworkEvent = NetworkEventType.Nothing;

			queSize = 0;
			// Keeps receiving until the transport reports Nothing, so every queued event is
			// handled in the same frame.
			do
			{
				queSize++;

				recNetworkEvent = NetworkTransport.Receive(out recHostId, out connectionId, out channelId, recBuffer, bufferSize, out dataSize, out error); 

				switch (recNetworkEvent) 
				{ 
				case NetworkEventType.ConnectEvent: 
					OnConnect(recHostId, connectionId, (NetworkError)error); 
					break; 
				case NetworkEventType.DataEvent: 
					OnData(recHostId, connectionId, channelId, recBuffer, dataSize, (NetworkError)error); 
					break; 
				case NetworkEventType.DisconnectEvent: 
					OnDisconnect(recHostId, connectionId, (NetworkError)error); 
					// Besides the handler, a disconnect queues a ConnTerminated packet for the
					// game and frees every PDU the connection owned.
					NetBenchPacket term = new NetBenchPacket{ msgType=NetBenchPacket.MessageType.ConnTerminated };
					dataPackets.AddLast( term );
					FlushClientPDUs(connectionId);
					break; 
				case NetworkEventType.Nothing:
					break;
				default: 
					Debug.LogError("Unknown network message type received: " + recNetworkEvent); 
					break; 
				} 
			} while (recNetworkEvent != NetworkEventType.Nothing);

			// When the countdown reaches 0, each connected and each remembered client gets
			// RelieveByteQuota(72) and the timer restarts at 1, so relief runs about once per
			// second; at 60 fps that is once every 60 frames.
			quotaDeplete = Mathf.MoveTowards(quotaDeplete, 0f, Time.deltaTime);

			foreach(NetBenchClient cl in clients.Values)
			{
				// Each client's queue of forced sequenced relays is flushed every frame, whatever
				// the quota timer says.
				cl.DeliverForcedRelayQue();

				if(quotaDeplete == 0f)
					cl.RelieveByteQuota(72);
			}
			if(quotaDeplete == 0f)
			{
				foreach(NetBenchClient cl in clientHistory.Values)
				{
					cl.RelieveByteQuota(72);
				}
				quotaDeplete = 1f;
			}

			LinkedList<NetBenchPacket> cleanup = null;

			// process file relay queue ---------
			int fileCutOff = 0;

			foreach(NetBenchPacket packet in forcedFileRelay)
			{
				if (fileCutOff >= 10)
					break;

				NetworkError error7 = NetworkError.Ok;
				error7 = SendReliableFile( packet, packet.to );
				switch (error7)
				{
				case NetworkError.Ok:
					fileCutOff++;

					if (cleanup == null)
						cleanup = new LinkedList<NetBenchPacket>();
					cleanup.AddLast(packet);
					break;

				case NetworkError.NoResources:
					fileCutOff = 11;
					break;

				default:
					if (cleanup == null)
						cleanup = new LinkedList<NetBenchPacket>();
					cleanup.AddLast(packet);
					break;
				}
			}

			// Removed after the loop, because changing a LinkedList while a foreach walks it
			// throws.
			if (cleanup != null)
			{
				foreach(NetBenchPacket p in cleanup)
				{
					forcedFileRelay.Remove(p);
				}
			}

			// persistent data expiration
			LinkedList<int> expiredKeys = null;
			foreach(KeyValuePair<int, NetBenchPersistentData> p in persistentData)
			{
				NetBenchPersistentData pd = p.Value;
				// Only a positive life counts down, so a PDU with life 0 or less never expires;
				// clients count down too but leave the removal to the server's broadcast.
				if (pd.life > 0)
				{
					pd.life = Mathf.MoveTowards(pd.life, 0f, Time.deltaTime);
					if (mode == Mode.Server && pd.life == 0f)
					{
						if(expiredKeys == null)
							expiredKeys = new LinkedList<int>();

						expiredKeys.AddLast(p.Key);
					}
				}
			}
			if (mode == Mode.Server && expiredKeys != null)
			{
				foreach(int expiredKey in expiredKeys)
				{
					persistentData.Remove(expiredKey);
					Log("Persistent data expired: " + expiredKey);
					// One packet object serves every client: its to field is rewritten before each
					// Send, which compresses it right away.
					NetBenchPacket patch = new NetBenchPacket
					{
						msgType =NetBenchPacket.MessageType.PersistentDataRemove, 
						data1 = SerializeData( expiredKey ).ToArray(),
						from = myClientID
					};
					foreach(NetBenchClient client in clients.Values)
					{
						patch.to = client.id;
						Send(patch, m_Channel_Reliable, client.id);
						relayActivity++;
					}
				}
			}
		}
	}

	private void LateUpdate()
	{
		// Packets left in dataPackets are dropped at the end of each frame, so the game sees each
		// one during a single frame only.
		if (autoPurgePackets)
		{
			if (running)
			{

				switch(mode)
				{
				case Mode.Server:
					if (dataPackets.Count > 0)
					{
						dataPackets.Clear();
						return;
					}
					break;

				case Mode.Client:
					// On a client, packets pile up until myClientID is assigned and are only
					// cleared after that.
					if (myClientID != -1 && dataPackets.Count > 0)
					{
						dataPackets.Clear();
						return;
					}
					break;
				}
			}
			else if (dataPackets.Count > 0)
				dataPackets.Clear();
		}
	}

	/// <summary>
	/// Runs on both roles. On the server it refuses banned IPs, tells the new connection its id and
	/// sends it every PDU; on a client the event is its own link to the server, and that is also
	/// added to clients.
	/// </summary>
	void OnConnect(int hostID, int fromID, NetworkError error)
	{
		string logs = "OnConnect(hostId = "+hostID+", connectionId = "+fromID+", error = "+error.ToString()+")";
		Log(logs);

		// testing the detection of peer IPs:
		string peerIP = "";
		int port = 0;
		NetworkID network;
		NodeID dst;
		byte neterror;
		NetworkTransport.GetConnectionInfo(hostID, fromID, out peerIP, out port, out network, out dst, out neterror);
		Log("IP detected: " + peerIP);

		bool peerAccepted = true;

		// Only the server checks bans and greets new peers; a client always accepts the connect
		// event.
		if(_localConnectionIndex == 0)
		{
			// detect IP!

			foreach(ClientRecord bc in bannedClients)
			{
				if (bc.ip == peerIP)
				{
					peerAccepted = false;
				}
			}

			if (peerAccepted)
			{
				// IDget carries the new id in from; the client adopts packet.from as its own id.
				SendReliableFile( new NetBenchPacket{msgType=NetBenchPacket.MessageType.IDget, from=fromID}, fromID );

				// Sends a snapshot of every current PDU, so the new client starts with the
				// server's data.
				foreach(NetBenchPersistentData cd in persistentData.Values)
				{
					SendReliableFile( new NetBenchPacket{ msgType=NetBenchPacket.MessageType.CompletePersistentData, data1=SerializeData(cd).ToArray(), from=cd.id}, fromID );
				}
			}
			else
			{
				// A refused peer is disconnected and never added to clients.
				NetworkTransport.Disconnect(ID_Host, fromID, out neterror);
			}
		}

		if (peerAccepted)
		{
			clients.Add(fromID, new NetBenchClient{ id=fromID, ip=peerIP} );
			// Pushes the current value of every flag to the new client only.
			foreach(string key in serverFlags.Keys)
			{
				SendServerFlag( key, clients[fromID] );
			}
			Debug.Log(logs);
		}
		else
		{
			Log("Blacklisted client denied access:");
			Log(peerIP);
		}
	}
	/// <summary>
	/// Grants a client full status: the server sends it FullAuth, then announces it to every other
	/// client that passed both version checks and announces those clients to it in turn.
	/// </summary>
	public void VerifiedClientConnect( int fromID )
	{
		if(_localConnectionIndex == 0)
		{
			SendReliableFile( new NetBenchPacket{ msgType=NetBenchPacket.MessageType.FullAuth, from=ID_Host, to=fromID}, fromID );

			foreach(NetBenchClient c in clients.Values)
			{
				if (c.id != fromID && c.appVersionVerified && c.serverVersionVerified)
				{
					SendReliableFile( new NetBenchPacket{msgType=NetBenchPacket.MessageType.NewClient, from=fromID}, c.id );
					SendReliableFile( new NetBenchPacket{msgType=NetBenchPacket.MessageType.NewClient, from=c.id}, fromID );
				}
			}
		}
	}

    /// <summary>
    /// Moves the leaving client into the history, drops its record and, on the server, tells
    /// everyone else it left.
    /// </summary>
    void OnDisconnect(int hostID, int fromID, NetworkError error)
    {
    	string logs = "OnDisconnect(hostId = "+hostID+", connectionId = "+fromID+", error = "+error.ToString()+")";
		Log(logs);

		// move persistent client to history:
		NetBenchClient discClient = null;
		clients.TryGetValue(fromID, out discClient);
		// Only clients with a valid hash go into the history; a newer record for the same hash
		// replaces the older one, so quotas follow the device.
		if (discClient != null && discClient.validHsh)
		{
			NetBenchClient histClient = null;
			if (clientHistory.TryGetValue(discClient.devHsh, out histClient))
			{
				clientHistory.Remove(discClient.devHsh);
			}
			histClient = discClient;
			clientHistory.Add(discClient.devHsh, histClient);
			Log("Client " + fromID + " now in history.");
		}

		// The record is removed through NetBenchClient.Remove rather than directly, so that helper
		// gets to act on it too.
		NetBenchClient.Remove(clients, fromID, this);

		if(_localConnectionIndex == 0)
		{
			foreach(NetBenchClient c in clients.Values)
			{
				if (c.id != fromID)
				{
					SendReliableFile( new NetBenchPacket{msgType=NetBenchPacket.MessageType.ClientQuit, from=fromID}, c.id );
				}
			}
		}
		Debug.Log(logs);
    }

    void OnData(int hostId, int fromID, int channelId, byte[] data, int size, NetworkError error)
    {
		// trim array
		byte[] newData = new byte[size];
		// Receive filled a larger shared buffer, so only the first size bytes are copied before
		// Inflate sees them.
		Buffer.BlockCopy(data, 0, newData, 0, size);
		data = newData;

		// process data packet
		NetBenchPacket packet = NetBenchPacket.Inflate(data);

		switch(packet.msgType)
		{
		case NetBenchPacket.MessageType.NewClient:
			// Any record already held under this id is removed first, so the Add below cannot fail
			// on a duplicate key.
			NetBenchClient.Remove(clients, packet.from, this);
			clients.Add(packet.from, new NetBenchClient{ id=packet.from} );
			Log("Client "+packet.from+" joined");

			dataPackets.AddLast(packet);
			break;

		case NetBenchPacket.MessageType.FlagSet:
			// Flag names travel as ASCII bytes; a name not yet known is added, otherwise its value
			// is overwritten.
			string keyTrue = Encoding.ASCII.GetString(packet.data1);
			if (!serverFlags.ContainsKey(keyTrue))
			{
				serverFlags.Add(keyTrue, true);
			}
			else
			{
				serverFlags[keyTrue] = true;
			}
			Log(keyTrue + ": " + serverFlags[keyTrue]);
			break;
		case NetBenchPacket.MessageType.FlagUnSet:
			string keyFalse = Encoding.ASCII.GetString(packet.data1);
			if (!serverFlags.ContainsKey(keyFalse))
			{
				serverFlags.Add(keyFalse, false);
			}
			else
			{
				serverFlags[keyFalse] = false;
			}
			Log(keyFalse + ": " + serverFlags[keyFalse]);
			break;
		case NetBenchPacket.MessageType.FlagRemove:
			string keyRemove = Encoding.ASCII.GetString(packet.data1);
			if (serverFlags.ContainsKey(keyRemove))
			{
				serverFlags.Remove(keyRemove);
			}
			Log(keyRemove + " flag removed.");
			break;

		// Relay rule used here and by SetClientName and SetShard: to -1 means no relay, -2 means
		// every other client, and any other value names a single target. For to -2 with clients 1,
		// 2 and 3 and sender 1, clients 2 and 3 each get the packet with to set to their own id.
		case NetBenchPacket.MessageType.Client_SetCustomInt1:
		case NetBenchPacket.MessageType.Client_SetCustomInt2:
		case NetBenchPacket.MessageType.Client_SetCustomInt3:
			NetBenchClient setIntClient = null;
			clients.TryGetValue(packet.from, out setIntClient);
			if (setIntClient != null)
			{
				int setIntValue = (int)DeserializeData(packet.data1);

				switch(packet.msgType)
				{
					case NetBenchPacket.MessageType.Client_SetCustomInt1:
						setIntClient.customInt1 = setIntValue;
						break;
					case NetBenchPacket.MessageType.Client_SetCustomInt2:
						setIntClient.customInt2 = setIntValue;
						break;
					case NetBenchPacket.MessageType.Client_SetCustomInt3:
						setIntClient.customInt3 = setIntValue;
						break;
				}
				Log(setIntClient.id + " " + packet.msgType + "=" + setIntValue);

				if	(_localConnectionIndex == 0	&& packet.to != -1)
				{
					foreach(NetBenchClient c in clients.Values)
					{
						if (c != setIntClient)
						{
							if (packet.to == -2)
							{
								packet.to = c.id;
								SendReliableFile(packet, c.id);

								// Put back to -2 so later iterations still see a broadcast.
								packet.to = -2;
							}
							else
							{
								if (c.id == packet.to)
								{
									SendReliableFile(packet, c.id);
								}
							}
						}
					}
				}
			}
			break;
		
		case NetBenchPacket.MessageType.SetClientName:
			NetBenchClient setNameClient = null;
			clients.TryGetValue(packet.from, out setNameClient);
			if (setNameClient != null)
			{
				setNameClient.clientName = Encoding.ASCII.GetString(packet.data1);

				if	(_localConnectionIndex == 0	&& packet.to != -1)
				{
					foreach(NetBenchClient c in clients.Values)
					{
						if (c != setNameClient)
						{
							if (packet.to == -2)
							{
								packet.to = c.id;
								SendReliableFile(packet, c.id);

								packet.to = -2;
							}
							else
							{
								if (c.id == packet.to)
								{
									SendReliableFile(packet, c.id);
								}
							}
						}
					}
				}
			}
			break;

		// The sender's shard id is applied on every role; the server relays it by the same to
		// rule, while a client queues it for the game. A payload that is not an int is caught and
		// logged.
		case NetBenchPacket.MessageType.SetShard:
		case NetBenchPacket.MessageType.SetShardUnidirectional:
			NetBenchClient setShardClient = null;
			clients.TryGetValue(packet.from, out setShardClient);
			if (setShardClient != null)
			{
				try
				{
					setShardClient.shardChannel = (int)DeserializeData(packet.data1);

					if (_localConnectionIndex == 0)
					{
						if (packet.to != -1)
						{
							foreach(NetBenchClient c in clients.Values)
							{
								if (c != setShardClient)
								{
									if (packet.to == -2)
									{
										packet.to = c.id;
										SendReliableFile(packet, c.id);

										packet.to = -2;
									}
									else
									{
										if (c.id == packet.to)
										{
											SendReliableFile(packet, c.id);

											if(packet.msgType == NetBenchPacket.MessageType.SetShardUnidirectional)
											{
												Log(setShardClient.id + " to " + c.id + ": I'm on shard " + setShardClient.shardChannel);
											}
										}
									}
								}
							}

							// SetShard is logged once as a broadcast; the one-way variant is
							// logged per target above.
							if (packet.msgType == NetBenchPacket.MessageType.SetShard)
							{
								Log(setShardClient.id + " to all: I'm on shard " + setShardClient.shardChannel);
							}
						}
					}
					else
					{
						dataPackets.AddLast(packet);
					}
				}
				catch
				{
					Log("Error: Wrong data as shard setup ID");
				}
			}
			else
			{
				Log("Error: No client found for shard setup request!");
			}
			break;

		case NetBenchPacket.MessageType.ClientQuit:
			// Clients learn of departures here; the packet is passed to the game and the PDUs the
			// client owned are freed.
			NetBenchClient.Remove(clients, packet.from, this);
			Log("Client "+packet.from+" removed");
			
			dataPackets.AddLast(packet);
			FlushClientPDUs(packet.from);
			break;

		case NetBenchPacket.MessageType.CacheFetchIDMissing:
			// Only clients forward this reply, which means the server had no data for the
			// requested index.
			if (_localConnectionIndex > 0)
				dataPackets.AddLast(packet);
			break;

		// Upload request: data1 holds two uint32 values, the index and the byte count. The sender
		// must be fully authenticated and have a valid hash. A taken index, in RAM or on disk, is
		// refused; otherwise, if the quota is not frozen and the count is between 1 and
		// byteQuotaMax, an empty array locked to the sender is reserved and IDOpen is sent back.
		case NetBenchPacket.MessageType.CacheStoreRequest:
			if (_localConnectionIndex == 0) // request on server
			{
				NetBenchClient senderClient = null;
				clients.TryGetValue(packet.from, out senderClient);

				if (senderClient != null && senderClient.fullAuth)
				{
					if (senderClient.validHsh)
					{
						uint index;
						uint bytes;

						using(MemoryStream memstr = new MemoryStream(packet.data1))
						{
							using (BinaryReader binr = new BinaryReader(memstr))
							{
								index = binr.ReadUInt32();
								bytes = binr.ReadUInt32();
							}
							memstr.Flush();
						}

						// Check server-side disk data, rebuild if found

						NetBenchPersistentData cachedCheck = null;
						cachedData.TryGetValue(index, out cachedCheck);

						if (cachedCheck == null) // rebuild from disk!
						{
							// Builds the file name from the index with the same formatting
							// PendingUPD_DoneOnServer uses when writing, so a lookup finds files
							// written there.
							string strIndex = index.ToString(char.ConvertFromUtf32(120) + char.ConvertFromUtf32(56) );
							string filenme = Application.persistentDataPath + "/" + ntCacheDir + "/" + strIndex + ".hsh";
							if (File.Exists(filenme))
							{
								cachedCheck = new NetBenchPersistentData();
								cachedCheck.data0 = File.ReadAllBytes(filenme);
								// An index found only on disk is loaded back into cachedData
								// before it is used.
								cachedData.Add(index, cachedCheck);
							}
						}

						// end check

						if (cachedCheck != null)
						{
							NetBenchPacket response = new NetBenchPacket{msgType = NetBenchPacket.MessageType.CacheStoreIDTaken,
							to = fromID,
							data1 = SerializeData(index).ToArray()};
						
							Send(response, m_Channel_ReliableCache, packet.from);
							Log("Cache ID " + index + " request rejected: Already cached in server.");
						}
						else
						{ // accept!
							if (!senderClient.byteQuotaFrozen)
							{
								// A count of 0 or one above byteQuotaMax is only logged, and no
								// reply is sent.
								if (bytes > 0 && bytes <= NetBenchClient.byteQuotaMax)
								{
									cachedCheck = new NetBenchPersistentData();
									cachedCheck.lockedToID = packet.from;
									cachedCheck.beingBuilt = true;
									cachedCheck.data0 = new byte[bytes];
									cachedData.Add(index, cachedCheck);
									
									NetBenchPacket response = new NetBenchPacket{msgType = NetBenchPacket.MessageType.CacheStoreIDOpen,
										to = fromID,
										data1 = SerializeData(index).ToArray()};
									
									Send(response, m_Channel_ReliableCache, packet.from);
									Log("Cache ID " + index + " request accepted.");
								}
								else
								{
									Log("ERROR: Incorrect cache ID request storage length.");
								}
							}
							else
							{
								NetBenchPacket response = new NetBenchPacket{msgType = NetBenchPacket.MessageType.CacheStoreQuotaExceeded,
									to = fromID,
									data1 = SerializeData(index).ToArray()};
								
								Send(response, m_Channel_ReliableCache, packet.from);
								Log("ERROR: client " + senderClient.id + " has exceeded their byte quota.");
							}
						}
					}
					else
					{
						Log("ERROR: Client has no hash ID when requesting a data storage slot.");
					}
				}
			}
			else
			{
				break;
			}
			break;
		
		// Download request: data1 holds the uint32 index. If the data is in RAM or on disk, the
		// server replies with the index and length and starts streaming the bytes; if not, it
		// replies CacheFetchIDMissing.
		case NetBenchPacket.MessageType.CacheFetch:
			if (_localConnectionIndex == 0) // fetch request on server
			{
				NetBenchClient senderClient = null;
				clients.TryGetValue(packet.from, out senderClient);
				
				if (senderClient != null && senderClient.fullAuth)
				{
					uint index;
					
					using(MemoryStream memstr = new MemoryStream(packet.data1))
					{
						using (BinaryReader binr = new BinaryReader(memstr))
						{
							index = binr.ReadUInt32();
						}
						memstr.Flush();
					}


					// Check server-side disk data, rebuild if found

					NetBenchPersistentData cachedCheck = null;
					cachedData.TryGetValue(index, out cachedCheck);

					if (cachedCheck == null) // rebuild from disk!
					{
						string strIndex = index.ToString(char.ConvertFromUtf32(120) + char.ConvertFromUtf32(56) );
						string filenme = Application.persistentDataPath + "/" + ntCacheDir + "/" + strIndex + ".hsh";
						if (File.Exists(filenme))
						{
							cachedCheck = new NetBenchPersistentData();
							cachedCheck.data0 = File.ReadAllBytes(filenme);
							cachedData.Add(index, cachedCheck);
						}
					}

					// end check

					if (cachedCheck != null)
					{
						byte[] makeArray = null;
						using(MemoryStream memstr = new MemoryStream())
						{
							using (BinaryWriter binw = new BinaryWriter(memstr))
							{
								binw.Write(index);
								binw.Write((uint)cachedCheck.data0.Length);
							}
							memstr.Flush();
							// GetBuffer can return more bytes than the 8 written, but the receiver
							// reads only the first two uint32 values.
							makeArray = memstr.GetBuffer();
						}
						NetBenchPacket response = new NetBenchPacket
						{
							msgType = NetBenchPacket.MessageType.CacheFetchIDAvailable,
							to = fromID,
							data1 = makeArray
						};

						Send(response, m_Channel_ReliableCache, packet.from);
						Log("Cache ID " + index + " fetch accepted.");
						// May be deferred: if the array is still being uploaded, this destination
						// waits in pendingDataToReceiveOnServer.
						CacheBroadcastProcess(cachedCheck, index, packet.from);
					}
					else
					{
						NetBenchPacket response = new NetBenchPacket
						{
							msgType = NetBenchPacket.MessageType.CacheFetchIDMissing,
							to = fromID,
							data1 = SerializeData(index).ToArray()
						};
						// The missing reply goes out on the file channel, while the other cache
						// replies use the cache channel.
						Send(response, m_Channel_ReliableFile, packet.from);
					}

				}
			}
			break;

		// deleting data from the server is a sensitive operation!!
		case NetBenchPacket.MessageType.CacheRemove:
			if (_localConnectionIndex == 0) // fetch request on server
			{
				NetBenchClient senderClient = null;
				clients.TryGetValue(packet.from, out senderClient);
				
				if (senderClient != null)
				{
					uint index;
					
					using(MemoryStream memstr = new MemoryStream(packet.data1))
					{
						using (BinaryReader binr = new BinaryReader(memstr))
						{
							index = binr.ReadUInt32();
						}
						memstr.Flush();
					}

					NetBenchPersistentData dcheck = null;
					cachedData.TryGetValue(index, out dcheck);

					if (dcheck == null)
						break;

					string strIndex = index.ToString(char.ConvertFromUtf32(120) + char.ConvertFromUtf32(56));
					string filePath = Application.persistentDataPath + "/" + ntCacheDir + "/" + strIndex + ".hsh";
					if (!File.Exists(filePath))
						break;

					Log("Disk cache deleted: " + filePath);

					File.Delete(filePath);
					cachedData.Remove(index);
				}
			}
			
			break;
			
		// Prepares a download buffer of the announced size. A repeated announcement for an index
		// already pending is ignored, so a stream in progress is not reset.
		case NetBenchPacket.MessageType.CacheFetchIDAvailable:
			if (_localConnectionIndex > 0)
			{
				uint index;
				uint bytes;
				
				using(MemoryStream memstr = new MemoryStream(packet.data1))
				{
					using (BinaryReader binr = new BinaryReader(memstr))
					{
						index = binr.ReadUInt32();
						bytes = binr.ReadUInt32();
					}
					memstr.Flush();
				}

				NetBenchPersistentData dupe = null;
				pendingCachedDataDownload.TryGetValue(index, out dupe);
				if (dupe != null)
					break;

				dupe = new NetBenchPersistentData();
				dupe.beingBuilt = true;
				dupe.data0 = new byte[bytes];
				pendingCachedDataDownload.Add(index, dupe);
				Log("Cached cache ID " + index + " ready to receive data");
			}
			else
			{
				break;
			}
			break;

		// The server has decided on an upload request. Open starts streaming to destination 1, the
		// default that client-side sends use for the server; Taken drops the pending upload.
		case NetBenchPacket.MessageType.CacheStoreIDOpen:
		case NetBenchPacket.MessageType.CacheStoreIDTaken:
			if (_localConnectionIndex > 0)
			{
				uint index = (uint)(DeserializeData(packet.data1));
				NetBenchPersistentData pdupel = null;
				pendingCachedDataUpload.TryGetValue(index, out pdupel);
				if (pdupel == null)
					break;

				switch(packet.msgType)
				{
				case NetBenchPacket.MessageType.CacheStoreIDOpen:
					CacheBroadcastProcess(pdupel, index);
					break;

				case NetBenchPacket.MessageType.CacheStoreIDTaken:
					pendingCachedDataUpload.Remove(index);
					break;
				}
			}
			break;

		// The upload is dropped, and the game gets the packet so it can react to the refused
		// request.
		case NetBenchPacket.MessageType.CacheStoreQuotaExceeded:
			if (_localConnectionIndex > 0)
			{
				uint index = (uint)(DeserializeData(packet.data1));
				pendingCachedDataUpload.Remove(index);

				dataPackets.AddLast(packet);
			}
			break;

		// Receiver's acknowledgement: packet.to carries the cache index and data1 a run of int32
		// byte indices. Each one clears its slot in the pending array stored under packet.from and
		// raises buildProgress; the sending coroutine skips cleared slots on its next pass. A
		// missing array or an index out of range is swallowed for that index only.
		case NetBenchPacket.MessageType.CacheStoreChunkConfirm:
			if (_localConnectionIndex == 0)
			{
				NetBenchClient senderClient = null;
				clients.TryGetValue(packet.from, out senderClient);
				if (senderClient == null || !senderClient.fullAuth) break;

				// server-side data caching way:
				uint index = (uint)(packet.to);

				NetBenchPersistentData cachechk = null;
				pendingCachedDataUpload.TryGetValue(index, out cachechk);
				if (cachechk == null || !cachechk.beingBuilt || cachechk.lockedToID != packet.from) break;

				// decode the packet streamed on our end...
				BinaryReader decoder = new BinaryReader(new MemoryStream(packet.data1));

				PendingIndexedByte[] clientPending = null;
				cachechk.pendingStreams.TryGetValue(packet.from, out clientPending);

				do
				{
					int streamIndex = decoder.ReadInt32();

					try
					{
						clientPending[streamIndex] = null;
						cachechk.buildProgress++;
					}
					catch
					{
						
					}



				} while (decoder.BaseStream.Position < decoder.BaseStream.Length);
				// done decoding!
				// this packet stream is now out of the pending job list
			}
			else
			{
				// client-side way

				uint index = (uint)(packet.to);

				NetBenchPersistentData cachechk = null;
				pendingCachedDataUpload.TryGetValue(index, out cachechk);
				if (cachechk == null || !cachechk.beingBuilt) break;

				// decode the packet streamed on our end...
				BinaryReader decoder = new BinaryReader(new MemoryStream(packet.data1));

				PendingIndexedByte[] clientPending = null;
				cachechk.pendingStreams.TryGetValue(packet.from, out clientPending);

				do
				{
					int streamIndex = decoder.ReadInt32();

					try
					{
						clientPending[streamIndex] = null;
						cachechk.buildProgress++;
					}
					catch
					{
						
					}
				} while (decoder.BaseStream.Position < decoder.BaseStream.Length);
			}
			break;

		// The receiver reports it holds every byte. On the server, that destination's pending
		// array is dropped and streamStop ends the sending loop; on a client, the upload stream is
		// stopped.
		case NetBenchPacket.MessageType.CacheStoreDone:
			if (_localConnectionIndex == 0)
			{
				uint index = (uint)(DeserializeData(packet.data1));

				NetBenchPersistentData cachechk = null;
				if (!cachedData.TryGetValue(index, out cachechk))	break;

				// packet no longer being pending
				Log("Client has received all data for cache ID " + index);
				cachechk.pendingStreams.Remove(packet.from);
				cachechk.streamStop = true;
			}
			else
			{
				uint index = (uint)(DeserializeData(packet.data1));

				NetBenchPersistentData cachechk = null;
				if (!pendingCachedDataUpload.TryGetValue(index, out cachechk))	break;

				cachechk.streamStop = true;
			}
			break;

		// Data chunk. On the server it comes from an uploader, and the number of newly stored
		// bytes is added to that client's byteQuota; on a client it belongs to a download prepared
		// by CacheFetchIDAvailable.
		case NetBenchPacket.MessageType.CacheStoreChunk:
			if (_localConnectionIndex == 0)
			{
				// server-side client cache processing way
				NetBenchClient senderClient = null;
				clients.TryGetValue(packet.from, out senderClient);
				if (senderClient == null || !senderClient.fullAuth) break;

				uint index = (uint)(packet.to);

				
				NetBenchPersistentData cachechk = null;
				cachedData.TryGetValue(index, out cachechk);

				int bytesStored = 0;
				if (cachechk != null)
				{
					bytesStored = BuildAndConfirm_ServerSide(cachechk, packet, index, cachechk.beingBuilt);
				}
				// Runs even when the index is unknown, adding 0.
				senderClient.byteQuota += bytesStored;
			}
			else
			{
				// client-side server cache processing way

				uint index = (uint)(packet.to);

				NetBenchPersistentData cachechk = null;
				pendingCachedDataDownload.TryGetValue(index, out cachechk);
				if (cachechk == null) break;

				BuildAndConfirm_ClientSide(cachechk, packet, index, cachechk.beingBuilt);
			}
			break;

			
		// A fully authenticated client lowers its own quota by the int it sends.
		case NetBenchPacket.MessageType.CacheRelAmount:
			if (_localConnectionIndex == 0)
			{
				NetBenchClient senderClient = null;
				clients.TryGetValue(packet.from, out senderClient);
				if (senderClient == null || !senderClient.fullAuth) break;
				
				int bytesRelieved = (int)(DeserializeData(packet.data1));
				senderClient.byteQuota -= bytesRelieved;
			}

			break;

		case NetBenchPacket.MessageType.AllocationRequest:
			if (_localConnectionIndex == 0)
			{
				// Linear search from 0 for the lowest unused id: with ids 0, 1 and 3 taken, it
				// stops at 2.
				nextAvailPDUId = 0;

				// look for vacancy
				while(true)
				{
					bool searchSucceded = false;

					if(persistentData.ContainsKey(nextAvailPDUId))
					{
						nextAvailPDUId++;
						searchSucceded = true;
					}

					if(searchSucceded == false)
						break;
				}
				// allocate in server persistent data:
				NetBenchPersistentData packetData = (NetBenchPersistentData)(DeserializeData(packet.data1));
				
				packetData.id = nextAvailPDUId;
				persistentData.Add( nextAvailPDUId, packetData );

				// send answer to client
				NetBenchPacket answer = new NetBenchPacket{msgType=NetBenchPacket.MessageType.AllocationConfirm, to=fromID, data1=SerializeData(packetData).ToArray()};
				// The confirmation goes to every client, the requester included, and carries the
				// requester's id in to.
				foreach(NetBenchClient c in clients.Values)
				{
					Send(answer, m_Channel_Reliable, c.id);
				}

				Log("Persistent data request from Client " + fromID);
				Log("Data ID given for request: " + nextAvailPDUId);
			}
			break;

		case NetBenchPacket.MessageType.AllocationConfirm:
			if (_localConnectionIndex > 0)
			{
				NetBenchPersistentData packetData = (NetBenchPersistentData)(DeserializeData(packet.data1));

				// off loading, now!
				packetData.destinedId = -packetData.id;
				persistentData.Add( packetData.id, packetData );

				// feed persistent client logic
				dataPackets.AddLast(packet);
			}
			break;

		// One of the PDUs the server sends a new connection from OnConnect; it is stored and
		// passed to the game.
		case NetBenchPacket.MessageType.CompletePersistentData:
			if (_localConnectionIndex > 0 && packet.data1 != null)
			{
				NetBenchPersistentData history = (NetBenchPersistentData)(DeserializeData(packet.data1));

				persistentData.Add( history.id, history );

				dataPackets.AddLast(packet);
			}
			break;
		// Patch layout: an int32 PDU id, an int32 array selector (0, 1 or 2), then the new
		// contents, at least one byte. The matching data array is replaced as a whole; other
		// selectors change nothing.
		case NetBenchPacket.MessageType.PersistentDataPatch:
			if (packet.data1 != null)
			{
				int targetIndex = -1;
				int targetArray = -1;
				byte[] patchSegmt = null;

				using(MemoryStream memstr = new MemoryStream(packet.data1))
				{
					using (BinaryReader patchRead = new BinaryReader(memstr))
					{
						targetIndex = patchRead.ReadInt32();
						targetArray = patchRead.ReadInt32();

						List<byte> assembly = new List<byte>();
						do
						{
							assembly.Add( patchRead.ReadByte() );
						}while(patchRead.BaseStream.Position < patchRead.BaseStream.Length);

						patchSegmt = new byte[assembly.Count];
						assembly.CopyTo(patchSegmt,0);
					}
					memstr.Flush();
				}

				NetBenchPersistentData patchTarget = null;
				persistentData.TryGetValue(targetIndex, out patchTarget);
				if (patchTarget != null)
				{

					switch(targetArray)
					{
					case 0:
						patchTarget.data0 = patchSegmt;
						Log("Array 0 change for PDU " + patchTarget.id);
						break;
					case 1:
						patchTarget.data1 = patchSegmt;
						Log("Array 1 change for PDU " + patchTarget.id);
						break;
					case 2:
						patchTarget.data2 = patchSegmt;
						Log("Array 2 change for PDU " + patchTarget.id);
						break;
					}
				}
			}
			// The server relays on the channel the patch came in on, to every client except the
			// one that sent it; clients pass it on to the game.
			if (_localConnectionIndex == 0)
			{
				byte relayChannel = (byte)channelId;
				foreach(NetBenchClient c in clients.Values)
				{
					if(c.id != packet.from)	// patches should not be redelivered to the source, of course.
					{
						packet.to = c.id;
						Send(packet, relayChannel, c.id);
						relayActivity++;
					}
				}
			}
			else
			{
				dataPackets.AddLast(packet);
			}
			break;

		// The PDU id is removed on any role. The server relays the packet to every client, the
		// sender included, and clients pass it to the game.
		case NetBenchPacket.MessageType.PersistentDataRemove:
			if (packet.data1 != null)
			{
				object dataObj = DeserializeData( packet.data1 );

				if (dataObj != null)
				{
					int dataIndex = (int)dataObj;

					NetBenchPersistentData validate = null;
					persistentData.TryGetValue(dataIndex, out validate);
					if (validate != null)
					{
						persistentData.Remove(dataIndex);
						Log("Client " + fromID + " requesting deletion of PDU " + validate);
					}
				
					if	(_localConnectionIndex == 0)
					{
						byte relayChannel = (byte)channelId;
						foreach(NetBenchClient c in clients.Values)
						{
							packet.to = c.id;
							Send(packet, relayChannel, c.id);
							relayActivity++;
						}
					}
					else
					{
						dataPackets.AddLast(packet);
					}
				}
			}
			break;

		case NetBenchPacket.MessageType.PersistentDataNuke:
			// The server clears all PDUs only for an admin sender, meaning keepAlive set by a
			// matching password; a client clears whenever the packet arrives, and the server UI's
			// Clear button sends it.
			if (_localConnectionIndex == 0)
			{
				NetBenchClient senderClient = null;
				if (!clients.TryGetValue(fromID, out senderClient) || !senderClient.keepAlive) break;
			}
			persistentData.Clear();

			if	(_localConnectionIndex != 0)
				dataPackets.AddLast(packet);
			break;
			
		// Ownership, where -1 means unowned: Claim works only on an unowned PDU, Steal always
		// takes it, Release only by the owner, Free is unconditional, and Donate passes it from
		// the owner to packet.to. The server relays to every client, the sender included; clients
		// pass it to the game.
		case NetBenchPacket.MessageType.ClaimPDU:
		case NetBenchPacket.MessageType.ReleasePDU:
		case NetBenchPacket.MessageType.FreePDU:
		case NetBenchPacket.MessageType.DonatePDU:
		case NetBenchPacket.MessageType.StealPDU:
			if (packet.data1 != null)
			{
				object dataObj = DeserializeData( packet.data1 );
				
				if (dataObj != null)
				{
					int dataIndex = (int)dataObj;
					NetBenchPersistentData validate = null;
					persistentData.TryGetValue(dataIndex, out validate);

					if (validate != null)
					{
						switch(packet.msgType)
						{
						case NetBenchPacket.MessageType.ClaimPDU:
							if (validate.owner == -1)
							{
								validate.owner = packet.from;
							}
							break;

						case NetBenchPacket.MessageType.StealPDU:
							if (validate.owner != packet.from)
							{
								validate.owner = packet.from;
							}
							break;

						case NetBenchPacket.MessageType.ReleasePDU:
							if (validate.owner == packet.from)
							{
								validate.owner = -1;
							}
							break;

						case NetBenchPacket.MessageType.FreePDU:
							validate.owner = -1;
							break;

						case NetBenchPacket.MessageType.DonatePDU:
							if (validate.owner == packet.from)
							{
								validate.owner = packet.to;
							}
							break;
						}
				
						if	(_localConnectionIndex == 0)
						{
							byte relayChannel = (byte)channelId;
							foreach(NetBenchClient c in clients.Values)
							{
								Send(packet, relayChannel, c.id);
								relayActivity++;
							}
						}
						else
						{
							dataPackets.AddLast(packet);
						}
					}
				}
			}
			break;

		// Admin login: a string equal to the admin password sets keepAlive on the sender and gets
		// a GRarrayConvert reply. keepAlive is what the admin-only handlers below check, and an
		// empty password never matches.
		case NetBenchPacket.MessageType.RQusConvArray:
			if (_localConnectionIndex == 0)
			{
				object dataObj = DeserializeData( packet.data1 );
				if(dataObj is string)
				{
					if (!string.IsNullOrEmpty(gArray1) && gArray1 == (string)dataObj)
					{
						NetBenchPacket answer = new NetBenchPacket{ msgType=NetBenchPacket.MessageType.GRarrayConvert};
						
						NetBenchClient c = null;
						clients.TryGetValue(fromID, out c);
						if (c != null)
							c.keepAlive = true;
						
						Send(answer, m_Channel_Reliable, fromID);
					}
				}
			}
			break;
		
		case NetBenchPacket.MessageType.GRarrayConvert:
			if (_localConnectionIndex > 0)
				dataPackets.AddLast(packet);
			break;

		// Admin-only ban by device hash. If a connected client has that hash, it is recorded and
		// every connection sharing the hash is dropped; otherwise a record with no IP is added,
		// unless that hash is already banned.
		case NetBenchPacket.MessageType.BanClientHsh:
			if (_localConnectionIndex == 0)
			{
				NetBenchClient admin = null;
				if (clients.TryGetValue(fromID, out admin) && admin.keepAlive)
				{
					if (packet.data1 != null)
					{
						object target = DeserializeData(packet.data1);
						
						if (target is string)
						{
							string hsh = (string)target;

							// is this hash a client currently connected?
							string ip = "???";
							NetBenchClient findclient = null;
							foreach(NetBenchClient candidate in clients.Values)
							{
								if (candidate.devHsh == hsh)
								{
									findclient = candidate;
									break;
								}
							}

							if (findclient != null) // ban current, connected client
							{
								ClientRecord ban_this = new ClientRecord{ip=findclient.ip, hsh=findclient.devHsh, name= findclient.clientName};
								bannedClients.Add(ban_this);
								foreach(NetBenchClient cli in clients.Values)
								{
									if (cli.devHsh == findclient.devHsh)
									{
										byte banError;
										NetworkTransport.Disconnect(ID_Host, cli.id, out banError);
									}
								}
							}
							else
							{
								// this hash ID has never been used for this session.

								bool nameFound = false;
								foreach(ClientRecord bip in bannedClients)
								{
									if (bip.hsh == hsh)
									{
										nameFound = true;
										// The stored name is only read here; a hash already on the
										// list is left as it is.
										ip = bip.name;
										break;
									}
								}

								if(nameFound == true)
								{
									// hash ID already registered in banned records, don't touch...
								}
								else
								{
										ClientRecord new_bip = new ClientRecord{ip="null ip", hsh=hsh, name=ip};
										bannedClients.Add(new_bip);
								}
							}
						}
					}
				}
			}
			break;

		// Admin-only unban: every record with the hash is collected first and then removed, so the
		// list is not changed while it is being walked.
		case NetBenchPacket.MessageType.UnBanClientHsh:
			if (_localConnectionIndex == 0)
			{
				NetBenchClient senderClient = null;
				if (clients.TryGetValue(fromID, out senderClient) && senderClient.keepAlive)
				{
					if (packet.data1 != null)
					{
						object target = DeserializeData(packet.data1);
						
						if (target is string)
						{
							string hsh = (string)target;

							List<ClientRecord> scan = null;
							foreach(ClientRecord bc in bannedClients)
							{
								if (bc.hsh == hsh)
								{
									if(scan == null)
										scan = new List<ClientRecord>();

									scan.Add(bc);
								}
							}

							if(scan == null)
								break;

							foreach(ClientRecord cl in scan)
							{
								bannedClients.Remove(cl);
								Log(cl.name + " now unbanned.");
							}
						}
					}
				}
			}
			break;

		// Admin-only; the target is a connection id. Every connection whose hash equals the
		// target's is dropped, and BanClient records the target first.
		case NetBenchPacket.MessageType.KickClient:
		case NetBenchPacket.MessageType.BanClient:
			if (_localConnectionIndex == 0)
			{
				NetBenchClient admin = null;
				if (clients.TryGetValue(fromID, out admin) && admin.keepAlive)
				{
					if (packet.data1 != null)
					{
						NetBenchClient client = null;
						object target = DeserializeData(packet.data1);

						if (target is int)
						{
							clients.TryGetValue( (int)target, out client );
						}
						if (client != null)
						{
							if (packet.msgType == NetBenchPacket.MessageType.BanClient)
							{
								ClientRecord bc = new ClientRecord{ip=client.ip, hsh=client.devHsh, name=client.clientName};
								bannedClients.Add(bc);
							}

							byte kickError;
							foreach(NetBenchClient c in clients.Values)
							{
								if (c.devHsh == client.devHsh)
								{
									NetworkTransport.Disconnect(ID_Host, c.id, out kickError);
								}
							}
						}
					}
				}
			}
			break;

		// Admin-only: sets every current and remembered quota back to 0.
		case NetBenchPacket.MessageType.RelieveQuotas:
			if (_localConnectionIndex == 0)
			{
				NetBenchClient admin = null;
				clients.TryGetValue(fromID, out admin);
				if (admin != null)
				{
					if(admin.keepAlive)
						RelieveAllQuotas();
				}
			}
			break;

			// Admin authentication
		case NetBenchPacket.MessageType.ExpireSession:
		case NetBenchPacket.MessageType.RestartSession:
			if (_localConnectionIndex == 0)
			{
				NetBenchClient admin = null;
				clients.TryGetValue(fromID, out admin);
				if (admin != null)
				{
					if(admin.keepAlive)
					{
						// abrupt server expiration
						foreach(KeyValuePair<int, NetBenchClient> client in clients)
						{
							byte expireError;
							NetworkTransport.Disconnect(ID_Host, client.Value.id, out expireError);
						}
						ShutDown();
						if (packet.msgType == NetBenchPacket.MessageType.ExpireSession)
						{
							Application.Quit();
						}
						else
						{
							restarted = true;
							SceneManager.LoadScene( SceneManager.GetActiveScene().name );
						}
					}
				}
			}
			break;

			// Data
		case NetBenchPacket.MessageType.Data:
			if (_localConnectionIndex == 0)
			{
				if (packet.to == ID_Host)
				{
					Log("Direct data received from connection " + packet.from);
					break;
				}

				byte relayChannel = (byte)channelId;
				bool forcedSequence = false;
				// StateUpdate traffic is rerouted to the unreliable sequenced channel and sent
				// from each recipient's forcedRelayQue.
				if (forceSequencedRelay && m_HostTopology.DefaultConfig.GetChannel((byte)channelId) == QosType.StateUpdate)
				{
					relayChannel = m_Channel_UnreliableSequenced;
					forcedSequence = true;
				}

				NetBenchClient sender = null;
				clients.TryGetValue(packet.from, out sender);
				if (sender == null)
					break;

				// broadcast to every client on the sender's shard
				if (packet.to == -2)
				{
					foreach(NetBenchClient c in clients.Values)
					{
						if (c.id != packet.from && c.fullAuth && sender.shardChannel == c.shardChannel)
						{
							packet.to = c.id;
							if (relayChannel == m_Channel_ReliableFile)
							{
								// Copies are queued because packet.to is rewritten for the next
								// recipient before the queue is sent.
								forcedFileRelay.AddLast(packet.MakeCopy());
							}
							else if (!forcedSequence)
							{
								Send(packet, relayChannel, c.id);
							}
							else
							{
								c.forcedRelayQue.AddFirst(packet.MakeCopy());
							}
							relayActivity++;
						}
					}
					break;
				}

				foreach(NetBenchClient c in clients.Values)
				{
					if (c.id != packet.from && c.fullAuth && c.id == packet.to)
					{
						if (sender.shardChannel != c.shardChannel)
							break;

						if (relayChannel == m_Channel_ReliableFile)
						{
							forcedFileRelay.AddLast(packet.MakeCopy());
							break;
						}

						if (!forcedSequence)
						{
							Send(packet, relayChannel, packet.to);
							break;
						}

						c.forcedRelayQue.AddFirst(packet);
						break;
					}
				}
				relayActivity++;
			}
			else
			{
				if (packet.to != myClientID)
					break;

				dataPackets.AddLast(packet);
			}
			break;

		// The client takes its id from the packet and answers with the library version on the file
		// channel.
		case NetBenchPacket.MessageType.IDget:
			if (_localConnectionIndex > 0)
			{
				_myClientID = packet.from;
				Log("Local client ID set to " + myClientID);
				dataPackets.AddLast(packet);

				// send server an acknowledge as a compulsory IDget packet
				SendReliableFile( new NetBenchPacket{msgType=NetBenchPacket.MessageType.GiveServerVersion, from=myClientID, to=ID_Host, data1=Encoding.ASCII.GetBytes(version)}, 1 );
			}
			break;

		// An exact version match marks the client as server-version verified; a mismatch
		// disconnects it.
		case NetBenchPacket.MessageType.GiveServerVersion:
			if (_localConnectionIndex == 0 && packet.data1 != null)
			{
				NetBenchClient cl = null;
				string msgServVer = Encoding.ASCII.GetString(packet.data1);

				if (msgServVer == version)
				{
					clients.TryGetValue(fromID, out cl);
					if (cl == null)
						break;

					Log("Client "+fromID+" server version accepted: (" + msgServVer + ")");
					cl.serverVersionVerified = true;
				}
				else
				{
					Log("ERROR: Client "+fromID+" server version mismatch: (" + msgServVer + ")");
					byte versionError;
					NetworkTransport.Disconnect(ID_Host, fromID, out versionError);
				}
			}
			break;

		case NetBenchPacket.MessageType.GiveGameVersion:
			if (_localConnectionIndex == 0 && packet.data1 != null)
			{
				string msgGameVer = Encoding.ASCII.GetString(packet.data1);

				bool validAppVer = false;
				if (appVersions != null)
				{
					foreach(string check in appVersions)
					{
						if (check == msgGameVer)
							validAppVer = true;
					}
				}

				// With no list set, the first version reported becomes the only one allowed.
				if (validAppVer == false && appVersions == null)
				{
					appVersions = new LinkedList<string>();
					appVersions.AddLast(msgGameVer);
					validAppVer = true;
				}

				// While new connections are blocked, every client is dropped at this step,
				// whatever its version.
				if (blockIncomingConnections == false)
				{
					if (validAppVer)
					{
						NetBenchClient cl = null;
						clients.TryGetValue(fromID, out cl);
						if (cl == null)
							break;

						Log("Client "+fromID+" app version accepted: (" + msgGameVer + ")");
						cl.appVersionVerified = true;
					}
					else
					{
						Log("ERROR: Client "+fromID+" app version mismatch: (" + msgGameVer + ")");
						byte appVersionError;
						NetworkTransport.Disconnect(ID_Host, fromID, out appVersionError);
					}
				}
				else
				{
					Log ("Client "+fromID+" rejected. Incoming connections blocked.");
					byte blockedError;
					NetworkTransport.Disconnect(ID_Host, fromID, out blockedError);
				}
			}
			break;

			// Client on-authentication
		case NetBenchPacket.MessageType.FullAuth:
			if (_localConnectionIndex > 0)
			{
				_fullAuthLocal = true;
				_myClientHsh = SystemInfo.deviceUniqueIdentifier;
				SendReliableFile( new NetBenchPacket{msgType=NetBenchPacket.MessageType.CHStore, from=myClientID, data1=Encoding.ASCII.GetBytes(myClientHsh)}, 1 );
				dataPackets.AddLast(packet);
			}
			break;

			// Client device hash handler
		case NetBenchPacket.MessageType.CHStore:
			if (_localConnectionIndex == 0)
			{
				NetBenchClient cl = null;
				clients.TryGetValue(fromID, out cl);
				if (cl == null)
					break;
				
				cl.devHsh = Encoding.ASCII.GetString(packet.data1);

				// check blacklist
				bool blackListed = false;
				foreach(ClientRecord bans in bannedClients)
				{
					if (bans.hsh == cl.devHsh)
					{
						bans.ip = cl.ip;

						byte bannedError;
						NetworkTransport.Disconnect(ID_Host, cl.id, out bannedError);

						Log("Banned client tried to reconnect using a different IP");
						blackListed = true;
					}
				}

				if(blackListed)
					break;

				// check client history
				NetBenchClient historyClient = null;
				if (clientHistory.TryGetValue(cl.devHsh, out historyClient))
				{
					cl.byteQuota = historyClient.byteQuota;
					clientHistory.Remove(cl.devHsh);
				}
				
				// default behaviour: declare new client for everyone's logging purposes and sync them in
				packet.from = fromID;
				foreach(NetBenchClient othercl in clients.Values)
				{
					if (othercl.id != packet.from && othercl.fullAuth)
					{
						SendReliableFile( packet, othercl.id );
						if (othercl.devHsh != null) SendReliableFile( new NetBenchPacket{ msgType=NetBenchPacket.MessageType.CHStore, from=othercl.id, data1=Encoding.ASCII.GetBytes(othercl.devHsh)}, packet.from );
					}

				}
			}
			else
			{
				NetBenchClient cl = null;
				clients.TryGetValue(packet.from, out cl);
				if (cl != null)
					cl.devHsh = Encoding.ASCII.GetString(packet.data1);

				dataPackets.AddLast(packet);
			}
			break;
			
		// The server files a ticket under the lowest free id; a client stores the copies that
		// SendAllTickets sends it and passes them to the game.
		case NetBenchPacket.MessageType.FileTicket:

			if	(_localConnectionIndex == 0)
			{
				int nextAvailCode = 0;
				
				// look for vacancy
				while(true)
				{
					bool searchSucceded = false;
					if(tickets.ContainsKey(nextAvailCode))
					{
						nextAvailCode++;
						searchSucceded = true;
					}
					
					if(searchSucceded == false)
						break;
				}
				// allocate in server persistent data:
				NetBenchPersistentData packetData = (NetBenchPersistentData)(DeserializeData( packet.data1 ));
				
				packetData.id = nextAvailCode;
				tickets.Add( nextAvailCode, packetData );
				
				Log("Misc ticket filed by client " + fromID);
			}
			else
			{
				NetBenchPersistentData ticketCopy = (NetBenchPersistentData)(DeserializeData( packet.data1 ));

				tickets.Add(ticketCopy.id, ticketCopy);
			
				// feed to clients
				dataPackets.AddLast(packet);
			}
			break;

		// Admin-only: wipes the server's cached arrays from disk and RAM.
		case NetBenchPacket.MessageType.KillSoftCache:
			if (_localConnectionIndex == 0)
			{
				NetBenchClient senderClient = null;
				if (clients.TryGetValue(fromID, out senderClient) && senderClient.keepAlive)
					KillSoftCache();
			}
			break;

		// Admin-only: the list is sent by a coroutine, one entry every 0.1 seconds.
		case NetBenchPacket.MessageType.BanList:
			if (_localConnectionIndex == 0)
			{
				NetBenchClient senderClient = null;
				clients.TryGetValue(fromID, out senderClient);
				if (senderClient == null || !senderClient.keepAlive) break;

				StartCoroutine(SendbanList(senderClient));
				Log("Ban list requested by client " + packet.from);
			}
			break;

		case NetBenchPacket.MessageType.BanListEntry:

			if (_localConnectionIndex == 0)
				break;

			dataPackets.AddLast(packet);
			break;

		case NetBenchPacket.MessageType.AllTickets:

			if (_localConnectionIndex == 0)
			{
				NetBenchClient senderClient = null;
				clients.TryGetValue(fromID, out senderClient);
				if (senderClient == null || !senderClient.keepAlive) break;

				StartCoroutine(SendAllTickets(senderClient));
				Log("Ticket list requested by client " + packet.from);
			}
			break;

		// Any role removes the ticket first; on the server, the admin check only decides whether
		// the removal is passed on, and then only to admin clients.
		case NetBenchPacket.MessageType.RemTicket:

			if (packet.data1 != null)
			{
				object dataObj = DeserializeData( packet.data1 );
				
				if (dataObj != null)
				{
					int dataIndex = (int)dataObj;
					NetBenchPersistentData validate = null;
					tickets.TryGetValue(dataIndex, out validate);
					
					if (validate != null)
					{
						tickets.Remove(dataIndex);
						Log("Client " + fromID + " requesting deletion of ticket " + validate);
					}
				
					if	(_localConnectionIndex == 0)
					{
						NetBenchClient senderClient = null;
						if (!clients.TryGetValue(fromID, out senderClient) || !senderClient.keepAlive) break;

						byte relayChannel = (byte)channelId;
						foreach(NetBenchClient c in clients.Values)
						{
							if (c.keepAlive) // inform only watchdog peers
							{
								Log("Informing peer " + fromID + " about the ticket removal...");
								packet.to = c.id;
								Send(packet, relayChannel, c.id);
								relayActivity++;
							}
						}
					}
					else
					{
						dataPackets.AddLast(packet);
					}
				}
			}
			break;
		}
	}

	/// <summary>
	/// Frees every PDU owned by the leaving client. A client also queues a ReleasePDU packet it
	/// builds itself, so the game sees the change like a normal release.
	/// </summary>
	void FlushClientPDUs(int clientID)
	{
		foreach(KeyValuePair<int, NetBenchPersistentData> p in persistentData)
		{
			NetBenchPersistentData pd = p.Value;
			if(pd.owner == clientID)
			{
				pd.owner = -1;
				Log("PDU " + p.Key + " has been disowned.");
				// client-only ways
				if (_localConnectionIndex > 0) // local
				{
					NetBenchPacket relPDU = new NetBenchPacket
					{
						msgType = NetBenchPacket.MessageType.ReleasePDU,
						data1 = SerializeData( pd.id ).ToArray(),
						from = clientID,
						to = myClientID
					};
					dataPackets.AddLast(relPDU);
				}
			}
		}
	}

	/// <summary>
	/// Deletes every file in the cache folder and then the RAM copies; a client-side cachedData is
	/// cleared as well.
	/// </summary>
	internal void KillSoftCache()
	{
		if (Directory.Exists(Application.persistentDataPath + "/" + ntCacheDir))
		{
			foreach(string s in Directory.GetFiles(Application.persistentDataPath + "/" + ntCacheDir))
			{
				Log("Deleting " + s);

				File.Delete(s);
			}
		}

		if(cachedData.Count > 0)
		{
			cachedData.Clear();
			Log("Cached data cleared from disk and RAM.");
		}
	}

	/// <summary>
	/// Sends one ban record per packet, waiting 0.1 seconds between sends to spread the load over
	/// frames.
	/// </summary>
	IEnumerator SendbanList(NetBenchClient client)
	{
		foreach(ClientRecord bc in bannedClients)
		{
			SendReliableFile( new NetBenchPacket{msgType=NetBenchPacket.MessageType.BanListEntry, data1=SerializeData(bc).ToArray()}, client.id );

			yield return new WaitForSeconds(0.1f);
		}
	}

	IEnumerator SendAllTickets(NetBenchClient client)
	{
		foreach(NetBenchPersistentData pd in tickets.Values)
		{
			SendReliableFile(new NetBenchPacket{ msgType=NetBenchPacket.MessageType.FileTicket, data1=SerializeData(pd).ToArray() }, client.id);

			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// Sets every connected and remembered client's quota to 0.
	/// </summary>
	void RelieveAllQuotas()
	{
		foreach(NetBenchClient c in clients.Values)
		{
			c.byteQuota = 0;
		}

		foreach(NetBenchClient c in clientHistory.Values)
		{
			c.byteQuota = 0;
		}

		Log("All client byte quotas relieved");
	}
	/// <summary>
	/// data1 holds repeated pairs of an int32 index and one byte, 5 bytes per pair. The first chunk
	/// from a sender creates a marker array as long as data0; a slot still marked stores its byte
	/// and raises buildProgress, and repeats are ignored. Every index, new or repeated, is sent
	/// back in the confirm so the sender stops resending it.
	/// </summary>
	void BuildAndConfirm_ClientSide(NetBenchPersistentData upd, NetBenchPacket packet, uint index, bool buildAndClose = true)
	{

		BinaryReader decoder = new BinaryReader(new MemoryStream(packet.data1));

		MemoryStream stream = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(stream);

		PendingIndexedByte[] clientPending = null;
		upd.pendingStreams.TryGetValue(packet.from, out clientPending);

		// decode packet
		do
		{
			int streamIndex = decoder.ReadInt32();
			byte streamData = decoder.ReadByte();

			if(buildAndClose)
			{
				if (clientPending == null)
				{
					clientPending = new PendingIndexedByte[upd.data0.Length];
					upd.pendingStreams.Add(packet.from, clientPending);

					for(int i = 0; i < upd.data0.Length; i++)
					{
						clientPending[i] = new PendingIndexedByte();
					}
				}
				if(clientPending[streamIndex] != null)
				{
					clientPending[streamIndex] = null;
					upd.data0[streamIndex] = streamData;
					upd.buildProgress++;
				}
			}

			writer.Write(streamIndex);
				
		} while (decoder.BaseStream.Position < decoder.BaseStream.Length);
		// done decoding packet.


		byte[] makeConfirmPacket = stream.ToArray();

		logEvents = false;
		SendUnreliable( new NetBenchPacket{msgType=NetBenchPacket.MessageType.CacheStoreChunkConfirm, data1=makeConfirmPacket, from=upd.lockedToID, to=(int)index}, (int)packet.from );
		logEvents = true;

		// confirmation for streamed packets that have been built is done; garbage collection everything.
		// if this packet completed the whole array, reply it done: this packet stream is now complete.
		if(buildAndClose && upd.buildProgress == upd.data0.Length)
		{
			SendReliableFile( new NetBenchPacket{msgType=NetBenchPacket.MessageType.CacheStoreDone, from=myClientID, data1 = SerializeData(index).ToArray()}, 1);
			PendingUPD_DoneOnclient(upd, index, packet);
		}
	}
	/// <summary>
	/// Same decoding as the client-side version. Returns the number of bytes newly stored by this
	/// chunk, which the caller adds to the uploader's quota. Any exception, such as an index beyond
	/// the reserved length, drops the cache entry and returns 0.
	/// </summary>
	int BuildAndConfirm_ServerSide(NetBenchPersistentData upd, NetBenchPacket packet, uint index, bool buildAndClose = true)
	{
		try
		{

			// read and decode streamed packet
			BinaryReader decoder = new BinaryReader( new MemoryStream(packet.data1) );

			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);

			int bundledCounter = 0;
			PendingIndexedByte[] clientPending = null;
			upd.pendingStreams.TryGetValue(packet.from, out clientPending);
			do
			{
				int streamIndex = decoder.ReadInt32();
				byte streamData = decoder.ReadByte();

				if (buildAndClose)
				{
					if (clientPending == null)
					{
						clientPending = new PendingIndexedByte[upd.data0.Length];
						upd.pendingStreams.Add(packet.from, clientPending);

						for(int i = 0; i < upd.data0.Length; i++)
						{
							clientPending[i] = new PendingIndexedByte();
						}
					}
					if(clientPending[streamIndex] != null)
					{
						clientPending[streamIndex] = null;
						upd.data0[streamIndex] = streamData;
						upd.buildProgress++;
						bundledCounter ++;
					}
				}
				
				
				writer.Write(streamIndex);
				
			} while (decoder.BaseStream.Position < decoder.BaseStream.Length);
			// done decoding packet.


			byte[] makeConfirmPacket = stream.ToArray();

			logEvents = false;
			SendUnreliable( new NetBenchPacket{msgType=NetBenchPacket.MessageType.CacheStoreChunkConfirm, data1=makeConfirmPacket, from=upd.lockedToID, to=(int)index}, packet.from );
			logEvents = true;

			// confirmation for streamed packets that have been built is done; garbage collection everything.
			// if this packet completed the whole array, reply it done: this packet stream is now complete.
			if(buildAndClose && upd.buildProgress == upd.data0.Length && buildAndClose)
			{
				// Writes the array to disk before confirming completion, so a fetch made after
				// CacheStoreDone can find the file.
				PendingUPD_DoneOnServer(upd, index, packet.from);

				// this cached data is done, confirm completion
				SendReliableFile( new NetBenchPacket{msgType=NetBenchPacket.MessageType.CacheStoreDone, from=upd.lockedToID, data1 = SerializeData(index).ToArray()}, packet.from);
			}
			return bundledCounter;
		}
		catch
		{
			Log ("ERROR: array size exceeded for " + index);

			cachedData.Remove(index);
			return 0;
		}
	}

	/// <summary>
	/// Ends a server-side upload: unlocks the entry, writes it to disk under ntCacheDir, drops the
	/// uploader's marker array and starts any streams that were waiting for this index.
	/// </summary>
	void PendingUPD_DoneOnServer(NetBenchPersistentData upd, uint index, int issuingClient)
	{
		upd.lockedToID = 0;
		upd.beingBuilt = false;
		upd.buildProgress = 0;

		// cache on disk and garbage collect
		string strIndex = index.ToString(char.ConvertFromUtf32(120) + char.ConvertFromUtf32(56) );
		if(!Directory.Exists(Application.persistentDataPath + "/" + ntCacheDir))
			Directory.CreateDirectory(Application.persistentDataPath + "/" + ntCacheDir);
		
		File.WriteAllBytes(Application.persistentDataPath + "/" + ntCacheDir + "/" + strIndex + ".hsh", upd.data0);
		Log ("Cache for " + index + " built and ready to be used.");

		if(upd.pendingStreams.ContainsKey(issuingClient))
			upd.pendingStreams.Remove(issuingClient);

		// if any pending broadcast jobs on server side, resume them!
		LinkedList<int> pendingJobs = null;
		pendingDataToReceiveOnServer.TryGetValue(index, out pendingJobs);

		if (pendingJobs != null)
		{
			foreach(int job in pendingJobs)
			{
				CacheBroadcastProcess(upd, index, job);
			}
			Log("Resumed pending cache broadcast jobs for " + index);

			pendingDataToReceiveOnServer.Remove(index);
		}
	}
	/// <summary>
	/// Ends a download: the array leaves pendingCachedDataDownload and replaces any older entry in
	/// cachedData, and the final chunk packet is passed to the game.
	/// </summary>
	void PendingUPD_DoneOnclient(NetBenchPersistentData upd, uint index, NetBenchPacket packet)
	{
		upd.lockedToID = 0;
		upd.beingBuilt = false;
		upd.buildProgress = 0;

		if(upd.pendingStreams.ContainsKey(packet.from))
			upd.pendingStreams.Remove(packet.from);

		pendingCachedDataDownload.Remove(index);
		if(cachedData.ContainsKey(index))
			cachedData.Remove(index);

		cachedData.Add(index, upd);

		dataPackets.AddLast(packet);

		Log("Cache for " + index + " built and ready to be used.");
	}

	/// <summary>
	/// Starts streaming an array to userID. An index not yet known here gets an entry that shares
	/// the same byte array. On the server, an entry still being uploaded parks the destination
	/// until it is finished. A destination already listed in the jobs is not started again.
	/// </summary>
	void CacheBroadcastProcess(NetBenchPersistentData cpd, uint index, int userID = 1)
	{
		NetBenchPersistentData cachedForServerCheck = null;
		cachedData.TryGetValue(index, out cachedForServerCheck);

		if(cachedForServerCheck == null)
		{
			// this data is unknown to this server.
			// declare local using the same array
			NetBenchPersistentData local_clone = new NetBenchPersistentData();
			local_clone.data0 = cpd.data0;
			cachedData.Add(index, local_clone);
		}
		else if (_localConnectionIndex == 0 && cachedForServerCheck.beingBuilt)
		{
			LinkedList<int> p = null;
			pendingDataToReceiveOnServer.TryGetValue(index, out p);

			if(p == null)
			{
				p = new LinkedList<int>();
				pendingDataToReceiveOnServer.Add(index, p);
			}

			if(!p.Contains(userID))
				p.AddLast(userID);

			Log("Cannot stream data: still waiting to completely receive it.");
			return;
		}

		bool allowProceedOnBroadcast = true;

		LinkedList<int> jobs = null;
		cacheBroadcastJobs.TryGetValue(index, out jobs);

		if(jobs != null && jobs.Contains(userID))
		{
			allowProceedOnBroadcast = false;
		}

		if(allowProceedOnBroadcast)
		{
			if(jobs == null)
				cacheBroadcastJobs.Add(index, new LinkedList<int>());
			
			cacheBroadcastJobs[index].AddLast(userID);
			StartCoroutine(SendPendingCache(cpd, index, userID));
		}
	}
	/// <summary>
	/// Sends an array until the receiver has confirmed every byte. Each pass bundles the
	/// still-unconfirmed indices, up to 16 per unreliable packet; confirmations clear slots between
	/// passes, so later passes resend only what was lost. It stops when nothing is left, on a send
	/// error, or when streamStop is set.
	/// </summary>
	IEnumerator SendPendingCache(NetBenchPersistentData upd, uint index, int destiny = 1)
	{
		Log("Began sending data stream to client " + destiny);
		bool catastrophicError = false;
		if (upd != null && upd.data0 != null)// ok
		{
			PendingIndexedByte[] data = null;
			upd.pendingStreams.TryGetValue(destiny, out data);

			// If a pending array already exists for this destination when the coroutine starts, it
			// yields each frame and leaves only once a destination other than 1 is gone from
			// clients; destination 1 skips that check.
			while (true)
			{
				// don't continue if target client has disconnected
				if (data != null)
				{
					if	(destiny == 1)
						{}
					else
					{
						if (!clients.ContainsKey((int)destiny))
							break;
					}
				}
				else
					break;
				yield return null;
			}

			// if a netbench client-side server connects, this packet stream has been derived from a broadcast job request.
			// also, derived cache streams are never handled to this server.
			if (data == null)
			{
				// A fresh pending array holds every byte in its own slot, and every slot starts
				// out unconfirmed.
				data = new PendingIndexedByte[upd.data0.Length];

				int i = 0;
				foreach(byte value in upd.data0)
				{
					data[i] = new PendingIndexedByte{data=value};
					i++;
				}

				upd.pendingStreams.Add (destiny, data);
			}

			while (true) // we're falling to the critical region: NetBench books require send states in main thread to be adjust
				{
				int breathe = 0;

				int index_ = 0; // tracks the current body index of the array.
				
				bool foundSomethingToSend = false;
				bool streamCreated = false;

				MemoryStream stream = null;
				BinaryWriter writer = null;
				int bundles = 0;
				int maxBundleSize = 16; // data bytes per packet
				int maxArraySize = upd.data0.Length;
				
				foreach(byte value in upd.data0)
				{
					if(data[index_] != null) // this member has not been sent, send it!
					{
						foundSomethingToSend = true;

						if (!streamCreated)
						{
							streamCreated = true;
							bundles = 0;
							stream = new MemoryStream();
							writer = new BinaryWriter(stream);
						}
						writer.Write(index_);
						writer.Write(data[index_].data);
						bundles++;
					}
					// maxArraySize drops by 16 per flushed bundle, so the last short bundle
					// flushes at the remaining count. For a 40-byte array on its first pass,
					// bundles of 16, 16 and 8 go out as the limit moves from 40 to 24 to 8.
					if (bundles == Math.Min(maxArraySize, maxBundleSize))
					{
						// bundling needs on completion as long as...
						// ...bunch of indexes reaches bundling limit (maxBundleSize)
						// or if the data is less than maxBundle size, until the end of the array.
						maxArraySize -= maxBundleSize;

						byte[] bundle = stream.ToArray();

						streamCreated = false;
						stream = null;
						writer = null;
						bundles = 0;

						bool breakOut = false;
						// flood control
						int j;
						byte outSlot;
						do{
							// Flood control: a send happens only when the outgoing queue holds 128
							// messages or fewer and the query reported no error; otherwise the
							// coroutine yields a frame. NoResources retries the next frame, and
							// any other error ends the stream.
							j = NetworkTransport.GetOutgoingMessageQueueSize(ID_Host, out outSlot);
							if(outSlot == 0)
							{
								if(j <= 128)
								{
									switch(SendUnreliable( new NetBenchPacket{msgType=NetBenchPacket.MessageType.CacheStoreChunk, data1=bundle, from=upd.lockedToID, to=(int)index}, (int)destiny ))
									{
											case NetworkError.Ok:
												breakOut = true;
												break;

											case NetworkError.NoResources:	// low latency behaviour (try compensate)
												yield return null;
												break;

											default: // catastrophic!!!
												catastrophicError = true;
												break;
									}

									// forced breathing (to prevent software lock from the unknown)
									if (breathe > 2048)
									{
										breathe = 0;
										yield return new WaitForSeconds(0.125f);
									}
									else
									{
										breathe++;
									}
		
								}
								else
									yield return null;
							}
						}
						while(!(breakOut ||	catastrophicError));
					}
						
					index_ ++;

					if (catastrophicError)
					{
						break;
					}
				}

				if (!foundSomethingToSend)
				{
					Log("nothing to send? Aborting.");
					break;
				}
				else
				{
					if (catastrophicError)
						break;

					// Set by a CacheStoreDone packet; it is reset here so the entry can be
					// streamed again later.
					if (upd.streamStop)
					{
						upd.streamStop = false;
						break;
					}

					yield return null;
				}

				
				stream = null;
				writer = null;
			}

			// On a client, a finished or aborted upload leaves the pending list.
			if (_localConnectionIndex > 0)
			{
				pendingCachedDataUpload.Remove(index); // clean up broadcast file
			}

			// remove from broadcast queue
			LinkedList<int> jobs = null;
			// Removes this destination from the jobs, and the index too once no destination is
			// left, so a new request can start a fresh stream.
			cacheBroadcastJobs.TryGetValue(index, out jobs);
			if(jobs != null)
			{
				LinkedListNode<int> job = cacheBroadcastJobs[index].Find(destiny);
				if(job != null)
					cacheBroadcastJobs[index].Remove(job);
				
				if(cacheBroadcastJobs[index].Count == 0)
					cacheBroadcastJobs.Remove(index);
			}

			if(data != null)
			{
				upd.pendingStreams.Remove(destiny);
			}

			if(catastrophicError)
				Log("ERROR: Could not continue sending some data.");
		}

		yield return null;
	}

    /// <summary>
    /// Each send helper compresses a NetBenchPacket and sends it on one fixed channel to destiny,
    /// which defaults to 1; null or other object types are ignored.
    /// </summary>
    public void SendReliable(object obj, int destiny = 1)
    {
		if (obj != null)
		{
			if (obj is NetBenchPacket)
			{
				byte error;
				byte[] buffer = (obj as NetBenchPacket).Compress();
				NetworkTransport.Send(ID_Host, destiny, m_Channel_Reliable, buffer, buffer.Length, out error);
				if (error != (byte)NetworkError.Ok)
					Log("Message send error: " + (NetworkError)error);
			}	
		}
    }
	/// <summary>
	/// Does not log, returning the error instead; the file queue in Update relies on the value to
	/// retry on NoResources.
	/// </summary>
	public NetworkError SendReliableFile(object obj, int destiny = 1)
    {
		byte error = 0;
		if (obj != null)
		{
			if (obj is NetBenchPacket)
			{
				byte[] buffer = (obj as NetBenchPacket).Compress();
				NetworkTransport.Send(ID_Host, destiny, m_Channel_ReliableFile, buffer, buffer.Length, out error);
			}
		}

		return (NetworkError)error;
    }
	public NetworkError SendReliableCache(object obj, int destiny = 1)
	{
		byte error = 0;
		if (obj != null)
		{
			if (obj is NetBenchPacket)
			{
				byte[] buffer = (obj as NetBenchPacket).Compress();
				NetworkTransport.Send(ID_Host, destiny, m_Channel_ReliableCache, buffer, buffer.Length, out error);
			}
		}
		
		return (NetworkError)error;
	}

    /// <summary>
    /// Gives UsageError for null or for anything that is not a packet; SendPendingCache reads the
    /// result to decide whether to retry.
    /// </summary>
    public NetworkError SendUnreliable(object obj, int destiny = 1)
    {
		if (obj != null)
		{
			if (obj is NetBenchPacket)
			{
				byte error;
				byte[] buffer = (obj as NetBenchPacket).Compress();

				NetworkTransport.Send(ID_Host, destiny, m_Channel_UnreliableSequenced, buffer, buffer.Length, out error);
				if (error != (byte)NetworkError.Ok)
					Log("Message send error: " + (NetworkError)error);

				return (NetworkError)error;
			}
		}
		return NetworkError.UsageError;
    }

	public void SendUnreliableOnlyLast(object obj, int destiny = 1)
    {
		if (obj != null)
		{
			if (obj is NetBenchPacket)
			{
				byte error;
				byte[] buffer = (obj as NetBenchPacket).Compress();
				NetworkTransport.Send(ID_Host, destiny, m_Channel_UnreliableStateUpdate, buffer, buffer.Length, out error);
				if (error != (byte)NetworkError.Ok)
					Log("Message send error: " + (NetworkError)error);
			}
			
		}
    }

	public void SendReliableOnlyLast(object obj, int destiny = 1)
	{
		if (obj != null)
		{
			if (obj is NetBenchPacket)
			{
				byte error;
				byte[] buffer = (obj as NetBenchPacket).Compress();
				NetworkTransport.Send(ID_Host, destiny, m_Channel_ReliableStateUpdate, buffer, buffer.Length, out error);
				if (error != (byte)NetworkError.Ok)
					Log("Message send error: " + (NetworkError)error);
			}
		}
	}

	/// <summary>
	/// Sends on whichever channel the caller names; relays use it to keep the channel a packet came
	/// in on.
	/// </summary>
	public void Send(object obj, byte channel, int destiny = 1)
	{
		if (obj != null)
		{
			if (obj is NetBenchPacket)
			{
				byte error;
				byte[] buffer = (obj as NetBenchPacket).Compress();
				NetworkTransport.Send(ID_Host, destiny, channel, buffer, buffer.Length, out error);
				if (error != (byte)NetworkError.Ok)
					Log("Message send error: " + (NetworkError)error);
			}
		}
	}

	/// <summary>
	/// Opens a host on any free port and connects to the server; the returned connection id becomes
	/// _localConnectionIndex and so marks this side as a client.
	/// </summary>
	public void Join(string uip, int uport) 
	{ 
		ID_Host = NetworkTransport.AddHost(m_HostTopology); 
		byte error; 

		if(simulateBadConnection)
		{
			// Optional connection through the transport's simulator, with artificial delays and
			// packet loss.
			ConnectionSimulatorConfig conSimu = new ConnectionSimulatorConfig(800, 800, 800, 800, 0.5f);
			_localConnectionIndex = NetworkTransport.ConnectWithSimulator(ID_Host, uip, uport, 0, out error, conSimu); 
		}
		else
		{
			_localConnectionIndex = NetworkTransport.Connect(ID_Host, uip, uport, 0, out error); 
		}
		Log("myConnection " + _localConnectionIndex);
		
		if (error != (byte)NetworkError.Ok)
			Log("Error: " + (NetworkError)error);
	}

	/// <summary>
	/// Opens the listening host on the given port; _localConnectionIndex stays 0, which marks the
	/// server role.
	/// </summary>
	public void ServerStart(int uport)
	{
		ID_Host = NetworkTransport.AddHost(m_HostTopology, uport); 
	}

	/// <summary>
	/// Keeps at most 129 lines: at 129 stored, one is dropped before the next is added. LogScroll
	/// runs shortly after, so the view jumps to the newest line.
	/// </summary>
	public void Log(string st)
	{
		if(logEvents)
		{
			if (stored.Count > 128)
				stored.RemoveFirst();

			stored.AddLast(st);
			Invoke("LogScroll", 0.01f);
		}
	}

	void LogScroll()
	{
		this.logPosition.y = Mathf.Infinity;
	}

	/// <summary>
	/// Just returns the admin password from serverInfo.
	/// </summary>
	public string byteStreamAsString
	{
		get { return serverInfo.adminPassword; }
	}

	/// <summary>
	/// Immediate-mode UI drawn every GUI pass: host and join controls while stopped, a session
	/// panel while running, and the log on the right.
	/// </summary>
	void OnGUI()
	{
		if (showUI)
		{
			if (allowHosting)
				GL.Clear(true, true, Color.gray);

			GUILayout.BeginHorizontal();
			GUILayout.BeginVertical();
			GUILayout.Space( 24 );
			GUILayout.Label("NetBench " + version);

			GUILayout.Space( 24 );

			if (running == false)
			{
				if (allowHosting)
				{
					GUILayout.BeginHorizontal();
					GUILayout.Label("Session name:");
					serverInfo.sessionName = GUILayout.TextField(serverInfo.sessionName, 25, GUILayout.MinWidth(128));
					GUILayout.EndHorizontal();


					GUILayout.BeginHorizontal();
					GUILayout.Label("Admin password:");
					serverInfo.adminPassword = GUILayout.PasswordField(serverInfo.adminPassword, '*', GUILayout.MinWidth(128));
					GUILayout.EndHorizontal();

					if(listServer)
					{
						GUILayout.TextArea("As the internet grows in complexity and stupidity over time, trivial things such as obtaining your own public IP address have become unecessarily complicated tasks that require an absurd amount of poopsocking. Basically, you need someone on the outside to tell you what IP you are, or go through a hell of unreliable and shady implementation in order to automate the process.\n\nWebsites such as whatismyip.com will give you the IP address that you need in order to register this server, which you input on the field below.", GUILayout.Width(512));
						GUILayout.BeginHorizontal();
						GUILayout.Label("Listed IP of this server:");
						myPublicIP = GUILayout.TextField(myPublicIP, GUILayout.MinWidth(128));
						GUILayout.EndHorizontal();
					}

					GUILayout.BeginHorizontal();
					GUILayout.Label("Host port:");
					hostPort = GUILayout.TextField(hostPort, 25, GUILayout.MinWidth(64));
	            	if (GUILayout.Button("Host server"))
					{
						// The host port is parsed once for AddHost and again into serverInfo.port,
						// so a saved session keeps it.
						int uPort = 8888;

						int.TryParse( hostPort, out uPort );

						NetworkTransport.Init();

						ServerStart(uPort);

						int.TryParse( hostPort, out serverInfo.port );

						mode = Mode.Server;

						_running = true;
					}
					GUILayout.EndHorizontal();

					simulateBadConnection = GUILayout.Toggle(simulateBadConnection, "Simulate bad connection");

					// restoration system:
					if (lastSession != null)
					{
						GUILayout.Space(24);
						GUILayout.Label("Alternatively, you may right away restore\nyour previous session and all\nof its settings and PDU content");
						if (GUILayout.Button("Restore previous session"))
						{
							RestorePrevious();
						}
					}
				}

				if (allowJoining)
					JoinUI();
			}
			else
			{
				switch(mode)
				{
				case Mode.Server:
					GUILayout.BeginVertical();
					GUILayout.Label(serverInfo.sessionName);
					GUILayout.Label("Hosting on port " + hostPort);

					if (!blockIncomingConnections)
					{
						if (GUILayout.Button("Block new connections"))
							blockIncomingConnections = true;
					}
					else
					{
						if (GUILayout.Button("Allow new connections"))
							blockIncomingConnections = false;
					}

					GUILayout.BeginVertical(GUI.skin.box);
					if(showFlags)
					{
						GUILayout.BeginHorizontal();
						GUILayout.Label("Server flags:");
						GUILayout.FlexibleSpace();
						if(GUILayout.Button("-"))
						{
							showFlags = false;
						}
						GUILayout.EndHorizontal();

						if(serverFlags.Count > 0)
						{
							string removeFlag = null;
							// The keys are copied first because the toggles below write to
							// serverFlags during the loop.
							List<string> keys = new List<string>( serverFlags.Keys );
							foreach(string flagKey in keys)
							{
								GUILayout.BeginHorizontal();

								GUILayout.Label(flagKey + " = " + serverFlags[flagKey]);
								GUILayout.FlexibleSpace();
								bool flagCacheSide = serverFlags[flagKey];
								serverFlags[flagKey] = GUILayout.Toggle( serverFlags[flagKey], "");
								// Only a value the user changed is sent to every client.
								if(serverFlags[flagKey] != flagCacheSide)
									SendServerFlag( flagKey );

								if(GUILayout.Button("X"))
								{
									removeFlag = flagKey;
								}

								GUILayout.EndHorizontal();
							}

							// The flag chosen for removal is announced and then removed, after the
							// loop has finished.
							if (removeFlag != null)
							{
								SendServerFlagRemoval( removeFlag );
								serverFlags.Remove(removeFlag);
							}
						}

						GUILayout.BeginHorizontal();
						addingNewFlag = GUILayout.TextField(addingNewFlag, GUILayout.MinWidth(128));
						GUILayout.FlexibleSpace();
						
						if(GUILayout.Button("Done"))
						{
							// Only a new name is added, with the value false, and sent out;
							// repeated names are ignored.
							if (!serverFlags.ContainsKey(addingNewFlag))
							{
								serverFlags.Add(addingNewFlag, false);
								SendServerFlag(addingNewFlag);
							}
							addingNewFlag = "Add new...";
						}
						GUILayout.EndHorizontal();
					}
					else
					{
						GUILayout.BeginHorizontal();
						GUILayout.Label("Server flags:");
						GUILayout.FlexibleSpace();
						if(GUILayout.Button("+"))
						{
							showFlags = true;
						}
						GUILayout.EndHorizontal();
					}
					
					GUILayout.EndVertical();
					
					GUILayout.Space(12);




					GUILayout.Label("Allowed application versions:");
					if(appVersions == null)
					{
						GUILayout.BeginHorizontal();
						if(addNewVersion == false)
						{
							GUILayout.Label("Autodetect from first client");
							GUILayout.FlexibleSpace();
							
							if(GUILayout.Button("+"))
							{
								addNewVersion = true;
								addingNewVersion = "0.0.0";
							}
						}
						else
						{
							addingNewVersion = GUILayout.TextField(addingNewVersion, GUILayout.MinWidth(128));
							GUILayout.FlexibleSpace();
							
							if(GUILayout.Button("Done"))
							{
								addNewVersion = false;
								appVersions = new LinkedList<string>();
								appVersions.AddLast(addingNewVersion);
								addingNewVersion = "Add new...";
							}
						}
						GUILayout.EndHorizontal();

						GUILayout.BeginHorizontal();
						addingNewVersion = GUILayout.TextField(addingNewVersion, GUILayout.MinWidth(128));
						GUILayout.FlexibleSpace();
						
						if(GUILayout.Button("Done"))
						{
							addNewVersion = false;
							if (appVersions == null)
								appVersions = new LinkedList<string>();
							appVersions.AddLast(addingNewVersion);
							addingNewVersion = "Add new...";
						}
						GUILayout.EndHorizontal();
					}
					else
					{
						bool removeVersion = false;
						string removeVersion_id = "";

						foreach(string s in appVersions)
						{
							GUILayout.BeginHorizontal();

							GUILayout.Label(s);
							GUILayout.FlexibleSpace();
							
							if(GUILayout.Button("-"))
							{
								// A version can be removed only while no clients are connected,
								// and at most one per GUI pass.
								if (clients.Count == 0)
								{
									if(removeVersion == false)
									{
										removeVersion = true;
										removeVersion_id = s;
									}
								}
								else
									Log ("ERROR: All clients must quit this server\nbefore a version can be removed.");
							}

							GUILayout.EndHorizontal();
						}

						if (removeVersion)
							appVersions.Remove(removeVersion_id);

						GUILayout.BeginHorizontal();
						addingNewVersion = GUILayout.TextField(addingNewVersion, GUILayout.MinWidth(128));
						GUILayout.FlexibleSpace();
						
						if(GUILayout.Button("Done"))
						{
							addNewVersion = false;
							appVersions.AddLast(addingNewVersion);
							addingNewVersion = "Add new...";
						}
						GUILayout.EndHorizontal();
					}

					GUILayout.Space(12);

					GUILayout.BeginHorizontal();
					GUILayout.BeginVertical();
					if(GUILayout.Button("Relieve quotas"))
					{
						RelieveAllQuotas();
					}

					GUILayout.BeginHorizontal();
					GUILayout.Label("Persistent data units (PDU) : " + persistentData.Count);
					GUILayout.FlexibleSpace();
					
					if(GUILayout.Button("Clear"))
					{
						// Clears the server's PDUs and sends a nuke to every client so they clear
						// too.
						persistentData.Clear ();

						NetBenchPacket nuke = new NetBenchPacket{ msgType=NetBenchPacket.MessageType.PersistentDataNuke};
						foreach(NetBenchClient c in clients.Values)
						{
							SendReliableFile ( nuke, c.id );
						}
					}
					GUILayout.EndHorizontal();

					GUILayout.BeginHorizontal();
					GUILayout.Label("Next avail PDU ID: " + nextAvailPDUId);
					GUILayout.EndHorizontal();

					GUILayout.BeginHorizontal();
					GUILayout.Label("Sought avail PDU ID: " + soughtAvailId);
					GUILayout.EndHorizontal();

					GUILayout.BeginHorizontal();
					GUILayout.Label("PDU cached files on disk : " + cachedData.Count);
					GUILayout.FlexibleSpace();
					
					if(GUILayout.Button("Clear"))
					{
						KillSoftCache();
					}
					GUILayout.EndHorizontal();

					GUILayout.EndVertical();
					// The counter is reset on every GUI pass, so it only counts relays between two
					// passes.
					relayActivity = 0;
					GUILayout.EndHorizontal();
	            	GUILayout.EndVertical();
					break;

				case Mode.Client:
					GUILayout.BeginVertical();
					GUILayout.Label("Connected to host on " + joinIP);

					foreach(NetBenchClient c in clients.Values)
					{
						if(c.id != _myClientID)
							GUILayout.Button("Client " + c.id + " connected");
					}

					GUILayout.EndVertical();
					break;
				}

        		// Stops the session; a server saves it first.
        		if (GUILayout.Button("Disconnect"))
				{
					ShutDown();
        		}
			}
			GUILayout.EndVertical();

            if (running && mode == Mode.Server)
            {
				GUILayout.BeginVertical();

				pListPosition = GUILayout.BeginScrollView(pListPosition);

				// cached jobs
				foreach(KeyValuePair<uint, LinkedList<int>> cJob in cacheBroadcastJobs)
				{
					if (cJob.Value.Count > 0)
					{
						GUILayout.BeginVertical(GUI.skin.box);
						
						GUILayout.Label("upe cacheID " + cJob.Key);
						NetBenchPersistentData cEntry = null;
						
						if (cachedData.TryGetValue( cJob.Key, out cEntry))
						{
							foreach(KeyValuePair<int, PendingIndexedByte[]> cCEntry in cEntry.pendingStreams)
							{
								GUILayout.Label("client " + cCEntry.Key + " " + cEntry.buildProgress);
							}
						}
						GUILayout.EndVertical();
					}
				}

				foreach(NetBenchClient c in clients.Values)
				{
					GUILayout.BeginVertical(GUI.skin.box);
					GUILayout.BeginHorizontal();
					if(c.clientName == null || c.clientName == "")
					{
						GUILayout.Label("Client " + c.id + " " + c.ip);
					}
					else
					{
						GUILayout.Label(c.id + " " + c.clientName + " " + c.ip);
					}
					GUILayout.FlexibleSpace();

					// Kick drops the connection without recording anything, so the client can
					// reconnect.
					if(GUILayout.Button("Kick"))
					{
						byte kickError;
						NetworkTransport.Disconnect(ID_Host, c.id, out kickError);
					}
					

					if (c.devHsh != null)
					{
						// Ban is offered only once a hash is known; it disconnects the client and
						// records its IP, hash and name.
						if(c.devHsh != "" && GUILayout.Button("Ban"))
						{
							byte banError;
							NetworkTransport.Disconnect(ID_Host, c.id, out banError);
							
							ClientRecord bc = new ClientRecord{ip=c.ip, hsh=c.devHsh, name=c.clientName};
							bannedClients.Add(bc);
							
							Log("Client banned: " + c.clientName);
						}
					}
					
					GUILayout.EndHorizontal();

					GUILayout.Label("Hash: " + c.devHsh);

					GUILayout.Label("Cache used: " + c.byteQuota);
					
					GUILayout.EndVertical();
				}
				if(clientHistory.Count > 0)
				{
					GUILayout.Label("Previous clients:");
					foreach(NetBenchClient c in clientHistory.Values)
					{
						GUILayout.BeginVertical(GUI.skin.box);
						
						GUILayout.Label(c.clientName);

						GUILayout.Label("Cache used: " + c.byteQuota);

						GUILayout.EndVertical();
					}
				}

				if(bannedClients.Count > 0)
				{
					GUILayout.Label("Banned clients:");

					ClientRecord back = null;

					foreach(ClientRecord bc in bannedClients)
					{
						GUILayout.BeginVertical(GUI.skin.box);
						GUILayout.BeginHorizontal();
						GUILayout.Label(bc.ip);
						GUILayout.FlexibleSpace();

						if(GUILayout.Button("Unban"))
						{
							back = bc;
						}
						GUILayout.EndHorizontal();
						GUILayout.EndVertical();
					}
					// The unban is applied after the loop, so the list is not changed during
					// enumeration.
					if(back != null)
					{
						bannedClients.Remove(back);
					}
				}

				if (tickets.Count > 0)
				{
					GUILayout.Label("Filed tickets:");
					int backTicket = -1;

					foreach(KeyValuePair<int, NetBenchPersistentData> pair in tickets )
					{
						GUILayout.BeginVertical(GUI.skin.box);
						GUILayout.BeginHorizontal();
						GUILayout.Label("Ticket " + pair.Key);
						GUILayout.FlexibleSpace();
						
						if(GUILayout.Button("X"))
						{
							backTicket = pair.Key;
						}
						GUILayout.EndHorizontal();
						GUILayout.EndVertical();
					}
					if(backTicket != -1)
					{
						tickets.Remove(backTicket);
					}
				}

				GUILayout.EndScrollView();
				GUILayout.EndVertical();
            }


			
				
			GUILayout.BeginVertical();
			logPosition = GUILayout.BeginScrollView(logPosition, GUI.skin.box);

			foreach(string s in stored)
			{
				GUILayout.Label(s);
			}
			
			GUILayout.EndScrollView();
			GUILayout.EndVertical();
			
			GUILayout.EndHorizontal();
		}
		else
		{
			if (allowHosting && mode == Mode.Server)
			{
				GL.Clear(true, true, Color.gray);
				GUILayout.Label("Press F11 to show UI");
			}
		}
	}

	/// <summary>
	/// Host-only and only while stopped: starts a server on the saved port and reloads the saved
	/// PDUs, flags, client history and bans, replacing whatever is held now.
	/// </summary>
	void RestorePrevious()
	{
		if (allowHosting)
		{
			if (running == false && lastSession != null)
			{
				_serverInfo = lastSession.serverInfo;
				hostPort = lastSession.serverInfo.port.ToString();
				NetworkTransport.Init();
				ServerStart(serverInfo.port);
				mode = Mode.Server;
				
				_running = true;

				// repopulate persistent
				persistentData.Clear();
				foreach(NetBenchPersistentData pd in lastSession.pduInfo)
				{
					persistentData.Add(pd.id, pd);
				}
				
				serverFlags.Clear();
				if(lastSession.flags != null)
				{
					foreach(SavedServerFlag flag in lastSession.flags)
					{
						serverFlags.Add(flag.name, flag.value);
					}
				}
				
				clientHistory.Clear();
				if (lastSession.historic != null)
				{
					foreach(ClientRecord cl in lastSession.historic)
					{
						NetBenchClient nbcl = new NetBenchClient();
						nbcl.devHsh = cl.hsh;
						nbcl.clientName = "Anon";
						nbcl.ip = cl.ip;
						nbcl.byteQuota = cl.quota;
						// The name set to "Anon" just above is overwritten here with the saved
						// name.
						nbcl.clientName = cl.name;

						clientHistory.Add(cl.hsh, nbcl);
					}
				}
				
				bannedClients.Clear();
				if (lastSession.banned != null)
				{
					foreach(ClientRecord cr in lastSession.banned)
					{
						bannedClients.Add(cr);
					}
				}
			}
		}
	}

	/// <summary>
	/// Sends the current value of a flag to every client, reusing one packet with to rewritten for
	/// each; the key must already be in serverFlags, or the indexer throws.
	/// </summary>
	public void SendServerFlag(string key)
	{
		NetBenchPacket.MessageType flagType = NetBenchPacket.MessageType.Data;

		if (serverFlags[key])
		{
			flagType = NetBenchPacket.MessageType.FlagSet;
		}
		else
		{
			flagType = NetBenchPacket.MessageType.FlagUnSet;
		}

		NetBenchPacket flagPack = new NetBenchPacket();
		flagPack.msgType = flagType;
		flagPack.from = ID_Host;
		flagPack.data1 = Encoding.ASCII.GetBytes(key);

		foreach(NetBenchClient c in clients.Values)
		{
			flagPack.to = c.id;
			SendReliableFile( flagPack , c.id);
		}
	}

	/// <summary>
	/// Sends the current value of a flag to one client only; a null client gets nothing.
	/// </summary>
	public void SendServerFlag(string key, NetBenchClient cl)
	{
		NetBenchPacket.MessageType flagType = NetBenchPacket.MessageType.Data;
		
		if (serverFlags[key])
		{
			flagType = NetBenchPacket.MessageType.FlagSet;
		}
		else
		{
			flagType = NetBenchPacket.MessageType.FlagUnSet;
		}
		
		NetBenchPacket flagPack = new NetBenchPacket();
		flagPack.msgType = flagType;
		flagPack.from = ID_Host;
		flagPack.data1 = Encoding.ASCII.GetBytes(key);
		
		if(cl != null)
		{
			flagPack.to = cl.id;
			SendReliableFile( flagPack , cl.id);
		}
	}

	/// <summary>
	/// Tells every client to drop the flag; the caller removes it locally.
	/// </summary>
	public void SendServerFlagRemoval(string key)
	{
		NetBenchPacket.MessageType flagType = NetBenchPacket.MessageType.FlagRemove;
		
		NetBenchPacket flagPack = new NetBenchPacket();
		flagPack.msgType = flagType;
		flagPack.from = ID_Host;
		flagPack.data1 = Encoding.ASCII.GetBytes(key);
		
		foreach(NetBenchClient c in clients.Values)
		{
			flagPack.to = c.id;
			SendReliableFile( flagPack , c.id);
		}
	}

	/// <summary>
	/// Set once the user joins by hand, so ResetIPnPort leaves the typed address alone.
	/// </summary>
	public bool customUsed { get; set; }
	public void JoinUI()
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label("IP:");
		joinIP = GUILayout.TextField(joinIP, 25, GUILayout.MinWidth(128));
		GUILayout.Label("Port:");
		hostPort = GUILayout.TextField(hostPort, 25, GUILayout.MinWidth(64));
		if (GUILayout.Button("Join server"))
		{
			int uPort = 8888;
			
			int.TryParse( hostPort, out uPort );
            QuickJoin(joinIP, uPort);

			customUsed = true;
		}
		GUILayout.EndHorizontal();
	}
	/// <summary>
	/// Puts the default address and port back after a shutdown, unless the user has joined by hand.
	/// </summary>
	public void ResetIPnPort()
	{
		if (!customUsed)
		{
			joinIP = "127.0.0.1";
			hostPort = "54321";
		}
	}
    /// <summary>
    /// Starts the transport, connects and switches to client mode; failures are only logged by
    /// Join.
    /// </summary>
    public void QuickJoin(string tIP, int tPort)
	{
		joinIP = tIP;
		hostPort = tPort.ToString();

		NetworkTransport.Init();

		Join(tIP, tPort);

		mode = Mode.Client;
		_running = true;
	}

	/// <summary>
	/// Does nothing unless running. A server first saves its PDUs, bans, history and flags to
	/// lastsession.json, then the identity is reset, the connection closed and the transport shut
	/// down, and every collection is cleared. Stopping all coroutines also ends any cache streams
	/// and list sends.
	/// </summary>
	public void ShutDown()
	{
		if(_running)
		{
			if (mode == Mode.Server)
			{
				lastSession = new SessionInfo();

				// save this session
				lastSession.serverInfo = serverInfo;

				if (persistentData != null)
				{
					lastSession.pduInfo = new NetBenchPersistentData[ persistentData.Count ];
					// Values are copied into the session before persistentData is cleared further
					// down.
					persistentData.Values.CopyTo(lastSession.pduInfo, 0);
				}

				if (bannedClients != null)
				{
					lastSession.banned = new ClientRecord[ bannedClients.Count ];
					bannedClients.CopyTo(lastSession.banned, 0);
				}
				
				if (clientHistory != null)
				{
					List<ClientRecord> arecord = new List<ClientRecord>();
					foreach(NetBenchClient cl in clientHistory.Values)
					{
						ClientRecord record = new ClientRecord();
						record.ip = cl.ip;
						record.hsh = cl.devHsh;
						record.quota = cl.byteQuota;
						record.name = cl.clientName;

						arecord.Add(record);
					}
					lastSession.historic = new ClientRecord[ arecord.Count ];
					arecord.CopyTo(lastSession.historic, 0);
				}
				
				
				{
					List<SavedServerFlag> flags = null;
					foreach(KeyValuePair<string, bool> p in serverFlags)
					{
						if (flags == null)
							flags = new List<SavedServerFlag>();

						flags.Add(new SavedServerFlag(p.Key, p.Value));
					}
					if (flags != null)
					{
						lastSession.flags = new SavedServerFlag[ flags.Count ];
						flags.CopyTo(lastSession.flags, 0);
					}
				}

				File.WriteAllText(Application.dataPath + "/lastsession.json", JsonUtility.ToJson(lastSession));
			}

			_fullAuthLocal = false;
			_myClientID = -1;
			_myShardChannel = -1;
			clients.Clear();
			characters.Clear();

			stored.Clear();

			byte error2;
			NetworkTransport.Disconnect(ID_Host, _localConnectionIndex, out error2);
			NetworkTransport.Shutdown();
			_running = false;
			
			clients.Clear();
			persistentData.Clear();
			dataPackets.Clear();
			
			pendingCachedDataUpload.Clear();
			pendingCachedDataDownload.Clear();
			cachedData.Clear();
			
			pendingDataToReceiveOnServer.Clear();
			cacheBroadcastJobs.Clear();

			StopAllCoroutines();

			ResetIPnPort();
		}
	}

	/// <summary>
	/// Clears the global reference and then shuts down, so destroying the object also saves a
	/// running server's session.
	/// </summary>
	void OnDestroy()
	{
		globalNetBench = null;
		ShutDown();
	}

	BinaryFormatter _localFormatter;
	/// <summary>
	/// Made on first use with the binder below, which limits the types Deserialize will build.
	/// </summary>
	BinaryFormatter localFormatter
	{
		get
		{
			if(_localFormatter == null)
				_localFormatter = new BinaryFormatter{ Binder = new GameTypesBinder() };

			return _localFormatter;
		}
	}

	// What peers send is read back only as the game's own types and the plain values and arrays they hold
	class GameTypesBinder : SerializationBinder
	{
		/// <summary>
		/// Resolves the named type and looks through array ranks to the element type. Only types
		/// from this game's assembly, primitives, enums and string are accepted; anything else, or
		/// a name that cannot be resolved, throws SerializationException. So int[] passes, while
		/// List&lt;int&gt; is refused because it is none of these.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = Type.GetType(typeName + ", " + assemblyName);
			Type element = type;
			while (element != null && element.IsArray)
				element = element.GetElementType();
			if (element == null || !(element.Assembly == typeof(NetBench).Assembly || element.IsPrimitive || element.IsEnum || element == typeof(string)))
				throw new SerializationException("Type not accepted from the network: " + typeName);
			return type;
		}
	}

	/// <summary>
	/// The stream is left positioned after the data; callers take ToArray, which ignores the
	/// position.
	/// </summary>
	public MemoryStream SerializeData(object obj)
	{
		MemoryStream ms = new MemoryStream();

		ms.Position = 0;
		localFormatter.Serialize(ms, obj);
		
		return ms;
	}

	/// <summary>
	/// Any type the binder refuses makes this throw, and the handlers above do not catch that.
	/// </summary>
	public object DeserializeData(byte[] buffer)
	{
		MemoryStream ms = new MemoryStream(buffer);
		
		ms.Position = 0;
		return localFormatter.Deserialize(ms);
	}

	/// <summary>
	/// Outgoing queue size for this host, the same value SendPendingCache uses for flood control.
	/// </summary>
	internal int GetQueueSize(out byte error)
	{
		return NetworkTransport.GetOutgoingMessageQueueSize(ID_Host, out error);
	}

	/// <summary>
	/// Asks the server (destination 1) to delete a cached index: data1 holds exactly the 4-byte
	/// uint32 index that the CacheRemove handler reads.
	/// </summary>
	internal void RemoveSoftCache(uint index)
	{
		byte[] makeArray = null;
		using(MemoryStream memstr = new MemoryStream())
		{
			using (BinaryWriter binw = new BinaryWriter(memstr))
			{
				binw.Write(index);
			}
			makeArray = memstr.ToArray();
			memstr.Flush();
		}
		
		NetBenchPacket removePDU = new NetBenchPacket
		{
			msgType = NetBenchPacket.MessageType.CacheRemove,
			from = myClientID,
			to = 0,
			data1 = makeArray
		};
		
		SendReliableFile(removePDU, 1);
	}
}
