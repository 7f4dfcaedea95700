/*
 * Runs a NetBench server and game clients as components in one engine world on a free loopback
 * port, clicking the server's console through World and sending packets straight from the clients.
 * Start must create every component before the first frame. Host picks the port, and Join reads it
 * from the port field, so Host runs first. Inbox keeps each client's received data packets, so Got
 * can check afterwards whether a message type arrived. The last test checks packet compression on
 * its own, without a world.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

// The NetBench relay server and its clients on loopback, in one engine world, driven as the program and the game drive them.
public class NetBenchTests
{
	/// <summary>
	/// Set by Host and read by Join and by the restore test; a new value is picked for each
	/// hosting.
	/// </summary>
	int port;

	// NetBench is one a process: a new one shuts the running one down in its Start, so all of a test's objects start
	// together. The first is the server program's, as its scene holds it; the others are game clients.
	NetBench[] Start(int clients)
	{
		NetBench[] all = new NetBench[clients + 1];
		all[0] = new GameObject("NetBench").AddComponent<NetBench>();
		for (int i = 1; i <= clients; i++)
		{
			GameObject go = new GameObject("Client " + i);
			all[i] = go.AddComponent<NetBench>();
			// Only clients get an Inbox; the server's packets are not collected.
			go.AddComponent<Inbox>();
			// Clients must not host, so only the server answers the console's Host server button.
			all[i].allowHosting = false;
		}
		// One frame runs every component's Start together.
		World.Frames(1);
		return all;
	}

	// hosting from the server's console
	NetBench Host(NetBench server, string adminPassword = "")
	{
		// A port the OS reports free on loopback, so concurrent runs do not collide.
		port = World.FreePort();
		// The admin password field is filled only when one is given; otherwise the server hosts
		// without one.
		if (adminPassword != "")
		{
			World.Click("Admin password:");
			World.Type(adminPassword);
		}
		World.Click("Host port:");
		World.Type(port.ToString());
		World.Click("Host server");
		Assert.True(server.running);
		return server;
	}

	// joining through the client's join row and, as NetWrapper does, answering IDget with the game version
	NetBench Join(NetBench client, string gameVersion = null, bool admitted = true)
	{
		// The port is set directly on the client rather than typed into its row.
		client.hostPort = port.ToString();
		World.Click("Join server");
		// A client expected to be refused never gets an ID, so waiting for IDget would time out.
		if (!admitted)
			return client;
		// myClientID stays -1 until the server's IDget reply arrives.
		World.Until(() => client.myClientID != -1, "IDget");
		// Passing null sends no game version, leaving the client to send other packets itself.
		if (gameVersion != null)
			client.SendReliableFile(new NetBenchPacket { msgType = NetBenchPacket.MessageType.GiveGameVersion, data1 = Encoding.ASCII.GetBytes(gameVersion), from = client.myClientID });
		return client;
	}

	static Inbox InboxOf(NetBench client) { return client.GetComponent<Inbox>(); }

	/// <summary>
	/// True if any packet of the type has arrived since the client started, not only in the last
	/// frame.
	/// </summary>
	static bool Got(NetBench client, NetBenchPacket.MessageType type) { return InboxOf(client).got.Any(p => p.msgType == type); }

	[Fact]
	public void ClientJoinsGetsFullAuthAndIsListed()
	{
		World.New();
		NetBench[] n = Start(1);
		NetBench server = Host(n[0]), client = Join(n[1], Application.version);
		// Both the client's FullAuth and the device hash the server stores for it are awaited.
		World.Until(() => client.fullAuthLocal && server.clients[client.myClientID].devHsh != null, "FullAuth and CHStore");
		// Every client in one process gives the same device hash, this machine's identifier.
		Assert.Equal(SystemInfo.deviceUniqueIdentifier, server.clients[client.myClientID].devHsh);
		World.Frames(1);
		// The console lists each client by its ID and address.
		Assert.Contains("Client " + client.myClientID + " 127.0.0.1", EngineLoop.Screen());
	}

	[Fact]
	public void WrongVersionsAreRefusedAndDisconnected()
	{
		World.New();
		NetBench[] n = Start(3);
		NetBench server = Host(n[0]), first = Join(n[1], "1.0");
		World.Until(() => first.fullAuthLocal, "first client admitted, its version now the allowed one");
		// 0.9 differs from the allowed 1.0, so this client is terminated without full auth.
		NetBench second = Join(n[2], "0.9");
		World.Until(() => Got(second, NetBenchPacket.MessageType.ConnTerminated), "game version refused");
		Assert.False(second.fullAuthLocal);
		// The third client sends no game version; its server version of 0.7.0 is refused instead.
		NetBench third = Join(n[3]);
		third.SendReliableFile(new NetBenchPacket { msgType = NetBenchPacket.MessageType.GiveServerVersion, from = third.myClientID, data1 = Encoding.ASCII.GetBytes("0.7.0") });
		World.Until(() => Got(third, NetBenchPacket.MessageType.ConnTerminated), "server version refused");
		// Only the first client is left once both refused ones are removed.
		World.Until(() => server.clients.Count == 1, "refused clients gone from the server");
	}

	[Fact]
	public void DisconnectSavesTheSessionAndRestoreBringsItBack()
	{
		string dir = World.New();
		NetBench[] n = Start(1);
		NetBench server = Host(n[0]);
		server.serverFlags["night"] = true;
		server.bannedClients.Add(new ClientRecord { ip = "another address", hsh = "another device", name = "Griefer" });
		NetBench client = Join(n[1], Application.version);
		World.Until(() => server.clients[client.myClientID].validHsh, "client admitted");
		// The unit is allocated with a single data byte of 7, which the restored session must
		// bring back.
		client.SendReliableFile(new NetBenchPacket { msgType = NetBenchPacket.MessageType.AllocationRequest, from = client.myClientID, data1 = client.SerializeData(new NetBenchPersistentData { data0 = new byte[] { 7 } }).ToArray() });
		World.Until(() => server.persistentData.Count == 1, "PDU allocated");
		World.Click("Kick");
		World.Until(() => server.clientHistory.Count == 1, "client gone into the history");
		// Disconnecting writes the session file into the data folder.
		World.Click("Disconnect");
		Assert.True(File.Exists(Path.Combine(dir, "lastsession.json")));

		// Reusing the folder lets the new server find lastsession.json.
		World.New(dir);
		NetBench restored = new GameObject("NetBench").AddComponent<NetBench>();
		World.Frames(1);
		World.Click("Restore previous session");
		Assert.True(restored.running);
		Assert.Equal(port.ToString(), restored.hostPort);
		Assert.True(restored.serverFlags["night"]);
		Assert.Equal(new byte[] { 7 }, restored.persistentData[0].data0);
		Assert.Equal("Griefer", restored.bannedClients.Single().name);
		// The history is keyed by device hash, so the kicked client appears under this machine's
		// identifier.
		Assert.Equal(SystemInfo.deviceUniqueIdentifier, restored.clientHistory.Keys.Single());
	}

	[Fact]
	public void ConsoleBlocksConnectionsAndSendsFlags()
	{
		World.New();
		NetBench[] n = Start(2);
		NetBench server = Host(n[0]), client = Join(n[1], Application.version);
		World.Until(() => client.fullAuthLocal, "client admitted");

		// The flag is added as unset, and the client receives it as false.
		World.Click("+");
		World.Click("Server flags:");
		World.Type("night");
		World.Click("Done");
		World.Until(() => client.serverFlags.TryGetValue("night", out bool v) && !v, "new flag sent unset");
		// Clicking the flag's row toggles it, and clicking its X removes it; each change is sent
		// to the client.
		World.Click("night");
		World.Until(() => client.serverFlags["night"], "toggled flag sent set");
		World.Click("night > X");
		World.Until(() => !client.serverFlags.ContainsKey("night"), "flag removal sent");

		World.Click("Block new connections");
		// Join still waits for IDget, so a blocked client is given an ID before it is terminated.
		NetBench late = Join(n[2], Application.version);
		World.Until(() => Got(late, NetBenchPacket.MessageType.ConnTerminated), "blocked client disconnected");
	}

	[Fact]
	public void ConsoleKicksBansRelievesQuotasAndClearsData()
	{
		World.New();
		NetBench[] n = Start(3);
		NetBench server = Host(n[0]), client = Join(n[1], Application.version);
		World.Until(() => server.clients.Values.Any(c => c.validHsh), "client admitted");
		client.SendReliableFile(new NetBenchPacket { msgType = NetBenchPacket.MessageType.AllocationRequest, from = client.myClientID, data1 = client.SerializeData(new NetBenchPersistentData()).ToArray() });
		World.Until(() => client.persistentData.Count == 1, "PDU allocated");

		server.clients[client.myClientID].byteQuota = 5000;
		World.Click("Relieve quotas");
		Assert.Equal(0, server.clients[client.myClientID].byteQuota);
		// a cache storage slot is opened within the byte quota and refused beyond it
		client.SendReliableFile(new NetBenchPacket { msgType = NetBenchPacket.MessageType.CacheStoreRequest, from = client.myClientID, data1 = BitConverter.GetBytes(1u).Concat(BitConverter.GetBytes(16u)).ToArray() });
		client.SendReliableFile(new NetBenchPacket { msgType = NetBenchPacket.MessageType.CacheStoreRequest, from = client.myClientID, data1 = BitConverter.GetBytes(2u).Concat(BitConverter.GetBytes(5u * 1024 * 1024)).ToArray() });
		World.Until(() => server.cachedData.ContainsKey(1), "slot within the quota opened");
		// Twenty frames give the server time to answer slot 2 before its absence is asserted.
		World.Frames(20);
		Assert.False(server.cachedData.ContainsKey(2));
		// Clearing the units on the console removes them from the clients too.
		World.Click("Persistent data units > Clear");
		World.Until(() => client.persistentData.Count == 0, "PDUs nuked on the client");

		World.Click("Kick");
		World.Until(() => Got(client, NetBenchPacket.MessageType.ConnTerminated), "kicked");

		// The second client comes from the same device and address as the kicked one.
		NetBench again = Join(n[2], Application.version);
		World.Until(() => server.clients.Values.Any(c => c.validHsh), "rejoined");
		World.Click("Ban");
		World.Until(() => Got(again, NetBenchPacket.MessageType.ConnTerminated), "banned");
		// The ban records this machine's device hash.
		Assert.Equal(SystemInfo.deviceUniqueIdentifier, server.bannedClients.Single().hsh);

		// The banned address is refused before an ID is given, so myClientID stays -1.
		NetBench banned = Join(n[3], Application.version, false);
		World.Until(() => Got(banned, NetBenchPacket.MessageType.ConnTerminated), "banned address refused");
		Assert.Equal(-1, banned.myClientID);
	}

	[Fact]
	public void BannedDeviceIsDroppedWhenItGivesItsHash()
	{
		World.New();
		NetBench[] n = Start(1);
		NetBench server = Host(n[0]);
		// The ban holds only the device hash, under another address, so the address check lets
		// this client in.
		server.bannedClients.Add(new ClientRecord { ip = "another address", hsh = SystemInfo.deviceUniqueIdentifier, name = "Griefer" });
		NetBench client = Join(n[1], Application.version);
		World.Until(() => Got(client, NetBenchPacket.MessageType.ConnTerminated), "banned device dropped");
		// The client receives FullAuth before the device hash check drops it.
		Assert.True(Got(client, NetBenchPacket.MessageType.FullAuth));
		// The ban record's address is replaced with the dropped client's loopback address.
		Assert.Equal("127.0.0.1", server.bannedClients.Single().ip);
	}

	[Fact]
	public void DataIsRelayedToTheOtherClientsOfTheShard()
	{
		World.New();
		NetBench[] n = Start(3);
		NetBench server = Host(n[0]), a = Join(n[1], Application.version), b = Join(n[2], Application.version), c = Join(n[3], Application.version);
		World.Until(() => a.fullAuthLocal && b.fullAuthLocal && c.fullAuthLocal, "three clients admitted");

		// A destination of -2 sends the data to every other client, but not back to the sender.
		a.SendReliableFile(new NetBenchPacket { msgType = NetBenchPacket.MessageType.Data, from = a.myClientID, to = -2, data1 = new byte[] { 1 } });
		World.Until(() => Got(b, NetBenchPacket.MessageType.Data) && Got(c, NetBenchPacket.MessageType.Data), "broadcast");
		Assert.False(Got(a, NetBenchPacket.MessageType.Data));

		// With one client's ID as the destination, only that client receives the data.
		a.SendReliableFile(new NetBenchPacket { msgType = NetBenchPacket.MessageType.Data, from = a.myClientID, to = c.myClientID, data1 = new byte[] { 2 } });
		World.Until(() => InboxOf(c).got.Any(p => p.data1 != null && p.data1[0] == 2), "to one client");
		Assert.DoesNotContain(InboxOf(b).got, p => p.data1 != null && p.data1[0] == 2);

		// state updates are relayed through each client's own queue: every client gets its copy
		a.SendUnreliableOnlyLast(new NetBenchPacket { msgType = NetBenchPacket.MessageType.Data, from = a.myClientID, to = -2, data1 = new byte[] { 3 } });
		World.Until(() => InboxOf(b).got.Any(p => p.data1 != null && p.data1[0] == 3) && InboxOf(c).got.Any(p => p.data1 != null && p.data1[0] == 3), "state update to both");
	}

	[Fact]
	public void PersistentDataIsAllocatedPatchedAndRemovedForEveryClient()
	{
		World.New();
		NetBench[] n = Start(2);
		NetBench server = Host(n[0]), a = Join(n[1], Application.version), b = Join(n[2], Application.version);
		World.Until(() => a.fullAuthLocal && b.fullAuthLocal, "clients admitted");

		a.SendReliableFile(new NetBenchPacket { msgType = NetBenchPacket.MessageType.AllocationRequest, from = a.myClientID, data1 = a.SerializeData(new NetBenchPersistentData { data0 = new byte[] { 1 } }).ToArray() });
		World.Until(() => a.persistentData.ContainsKey(0) && b.persistentData.ContainsKey(0), "allocated everywhere");

		// The patch ends with the two bytes 9, 9, which become unit 0's data on the server and on
		// the other client.
		byte[] patch = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, 9, 9 };
		a.SendReliableFile(new NetBenchPacket { msgType = NetBenchPacket.MessageType.PersistentDataPatch, from = a.myClientID, data1 = patch });
		World.Until(() => b.persistentData[0].data0.SequenceEqual(new byte[] { 9, 9 }), "patch relayed");
		Assert.Equal(new byte[] { 9, 9 }, server.persistentData[0].data0);

		// Unit 0 is removed by its serialized ID.
		a.SendReliableFile(new NetBenchPacket { msgType = NetBenchPacket.MessageType.PersistentDataRemove, from = a.myClientID, data1 = a.SerializeData(0).ToArray() });
		World.Until(() => server.persistentData.Count == 0 && a.persistentData.Count == 0 && b.persistentData.Count == 0, "removed everywhere");
	}

	[Fact]
	public void AdminLoginNeedsTheAdminPassword()
	{
		World.New();
		NetBench[] n = Start(1);
		NetBench server = Host(n[0], "s3cret"), client = Join(n[1], Application.version);
		World.Until(() => client.fullAuthLocal, "client admitted");

		// A wrong password gets no admin: after 20 frames the client is still not kept alive.
		client.SendReliableFile(new NetBenchPacket { msgType = NetBenchPacket.MessageType.RQusConvArray, data1 = client.SerializeData("guess").ToArray() });
		World.Frames(20);
		Assert.False(server.clients[client.myClientID].keepAlive);

		// The right password is answered with GRarrayConvert and marks the client kept alive.
		client.SendReliableFile(new NetBenchPacket { msgType = NetBenchPacket.MessageType.RQusConvArray, data1 = client.SerializeData("s3cret").ToArray() });
		World.Until(() => Got(client, NetBenchPacket.MessageType.GRarrayConvert), "admin granted");
		Assert.True(server.clients[client.myClientID].keepAlive);
	}

	[Fact]
	public void WithoutAnAdminPasswordNoOneLogsInAsAdmin()
	{
		World.New();
		NetBench[] n = Start(1);
		NetBench server = Host(n[0]), client = Join(n[1], Application.version);
		World.Until(() => client.fullAuthLocal, "client admitted");

		// Without an admin password on the server, even an empty one is refused.
		client.SendReliableFile(new NetBenchPacket { msgType = NetBenchPacket.MessageType.RQusConvArray, data1 = client.SerializeData("").ToArray() });
		World.Frames(20);
		Assert.False(server.clients[client.myClientID].keepAlive);
	}

	[Fact]
	public void PacketsCompressAndInflateBackAndShortOnesAreRejected()
	{
		NetBenchPacket p = new NetBenchPacket { msgType = NetBenchPacket.MessageType.SetShard, from = 3, to = -2, data1 = new byte[] { 5, 6 } };
		// A round trip keeps the type, both ends and the data.
		NetBenchPacket back = NetBenchPacket.Inflate(p.Compress());
		Assert.Equal((p.msgType, p.from, p.to), (back.msgType, back.from, back.to));
		Assert.Equal(p.data1, back.data1);
		// A packet compressed without data inflates with null data.
		Assert.Null(NetBenchPacket.Inflate(new NetBenchPacket { msgType = NetBenchPacket.MessageType.IDget }.Compress()).data1);
		// An 11-byte buffer is rejected, and Inflate returns null.
		Assert.Null(NetBenchPacket.Inflate(new byte[11]));
	}
}
