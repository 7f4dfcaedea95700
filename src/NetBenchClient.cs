/*
 * Holds one networked peer's state: its identity, auth flags, a byte quota and a queue of packets
 * to relay. The two verification setters notify the global NetBench with this id once both flags
 * become true. The static Remove drops a client from a dictionary, deletes relay links that touch
 * it, then clears the manager's partial PDUs for the id.
 */
using System.Collections.Generic;
using Mech3DotNet;
using UnityEngine;

public class NetBenchClient
{
	public int 	id;
	public string devHsh;
	public string 	ip;
	public int		shardChannel;

	public int 		cachedRank;
	public int 		customInt1;
	public int 		customInt2;
	public int 		customInt3;

	public bool		keepAlive;

	public NetBench	netBench; // the NetBench that holds this record, set as it hands it out (NetBench.myClientData)

	private bool _serverVersionVerified;
	public bool serverVersionVerified
	{
		set
		{
			bool doVerifyCallback = false;
			if (value != _serverVersionVerified)
			{
				// Fires only when this flag changes to true while the other is already true, so
				// setting true again does not notify twice.
				if (value && appVersionVerified)
				{
					doVerifyCallback = true;
				}
			}
			// The value is stored before the callback, so the callback already sees fullAuth as
			// true.
			_serverVersionVerified = value;
			if (doVerifyCallback)
			{
				if (NetBench.globalNetBench != null)
				{
					NetBench.globalNetBench.VerifiedClientConnect(this.id);
				}
			}

		}
		get
		{
			return _serverVersionVerified;
		}
	}

	public string 	clientName;
	public bool		blocked;
	public bool		blockedYou;

	private bool _appVersionVerified;

	public bool appVersionVerified
	{
		set
		{
			bool doVerifyCallback = false;
			if (value != _appVersionVerified)
			{
				if (value && serverVersionVerified)
				{
					doVerifyCallback = true;
				}
			}
			_appVersionVerified = value;
			if (doVerifyCallback)
			{
				if (NetBench.globalNetBench != null)
				{
					NetBench.globalNetBench.VerifiedClientConnect(this.id);
				}
			}

		}
		get
		{
			return _appVersionVerified;
		}
	}

	public bool fullAuth
	{
		get
		{
			bool v = false;
			if (serverVersionVerified == true && appVersionVerified == true)
				v = true;
			return v;
		}
	}

	public bool validHsh
	{ 
		get {

			// A hash counts only when both verifications have passed and devHsh is neither null
			// nor empty.
			if (fullAuth)
			{
				var hsh = devHsh;

				if ("" == hsh || null == hsh)
				{
					return false;
				}

				return true;
			}

			return false;
		}
	}





	private bool _byteQuotaFrozen;
	public bool byteQuotaFrozen { 
		get {
			return _byteQuotaFrozen;
		}
	}

	internal const int byteQuotaMax = 1024 * 1024 * 4		;// 4 mb
	private int _byteQuota;

	// get / set byte quota
	public int byteQuota 
	{	
		get
		{
			return _byteQuota;
		}
		set 
		{
			if (value != _byteQuota)
			{
				// Zero lifts a freeze, and a value above byteQuotaMax (4,194,304) sets one. Other
				// values leave the freeze as it is, so a quota of 5,000,000 stays frozen until it
				// reaches 0.
				if (value == 0f)
				{
					if (_byteQuotaFrozen)
					{
						// unfreeze
						_byteQuotaFrozen = false;
					}
				}
				else if (!byteQuotaFrozen && value > byteQuotaMax)
				{
					// freeze
					_byteQuotaFrozen = true;
				}
				this._byteQuota = value;
			}
		}
	}



	static public void Remove(Dictionary<int, NetBenchClient> original, int fromID, NetBench nbManager)
	{
		if (null != original)
		{
			NetBenchClient clientToRemove = null;
			original.TryGetValue(fromID, out clientToRemove);
			if (null != clientToRemove)
			{
				// unhook from forcedFileRelay
				if (nbManager != null )
				{
					// Matches are gathered first because removing from forcedFileRelay inside its
					// own foreach would break the enumeration.
					LinkedList<NetBenchPacket> list = new LinkedList<NetBenchPacket>();

					// keep list of links to remove
					foreach (var link in nbManager.forcedFileRelay)
					{
						if (link.from == clientToRemove.id || link.to == clientToRemove.id)
						{
							list.AddLast(link);
						}
					}

					// remove links in the list
					foreach (var link in list)
					{
						nbManager.forcedFileRelay.Remove(link);
					}

				}

				original.Remove (fromID);
			} 
		} 
		// Runs even when the dictionary is null or the id was not found.
		if (nbManager != null)
		{
			nbManager.ClientPartialPDUDeletion(fromID);
		}

	}

	private LinkedList<NetBenchPacket> _forcedRelayQue;

	// box with lazy allocation
	public LinkedList<NetBenchPacket> forcedRelayQue 
	{	get {
			if (null == _forcedRelayQue)
			{
				_forcedRelayQue = new LinkedList<NetBenchPacket> ();
			}
			return _forcedRelayQue;
		}
	}

	public void DeliverForcedRelayQue()
	{
		if (forcedRelayQue.Count > 0) {

			// send only the first packet
			foreach (var packet in forcedRelayQue) 
			{
				NetBench.globalNetBench.Send (packet, 
					NetBench.globalNetBench.m_Channel_UnreliableSequenced, 
					packet.to);
				break;
			}

			// delete all the way
			forcedRelayQue.Clear ();
		}

	}


	internal void RelieveByteQuota(int v) {
		// Clamps at zero. A quota of 100 relieved by 150 becomes 0, which also lifts any freeze.
		if (byteQuota > 0) {
			byteQuota -= v;
			if (byteQuota < 0)
				byteQuota = 0;
		}
	}
}
