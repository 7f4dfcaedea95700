// Stand-in for the small types of UNet's low-level API (ConnectionConfig, HostTopology, QosType, NetworkEventType, NetworkError ...).
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public enum QosType
	{
		Unreliable,
		UnreliableFragmented,
		UnreliableSequenced,
		Reliable,
		ReliableFragmented,
		ReliableSequenced,
		StateUpdate,
		ReliableStateUpdate,
		AllCostDelivery,
		UnreliableFragmentedSequenced,
		ReliableFragmentedSequenced
	}

	public enum NetworkEventType
	{
		DataEvent,
		ConnectEvent,
		DisconnectEvent,
		Nothing,
		BroadcastEvent
	}

	public enum NetworkError
	{
		Ok,
		WrongHost,
		WrongConnection,
		WrongChannel,
		NoResources,
		BadMessage,
		Timeout,
		MessageToLong,
		WrongOperation,
		VersionMismatch,
		CRCMismatch,
		DNSFailure,
		UsageError
	}

	public class ConnectionConfig
	{
		internal readonly List<QosType> channels = new List<QosType>();

		// ms; a connect request that gets no accept within this time fails with Timeout
		public uint DisconnectTimeout { get; set; } = 2000;

		public byte AddChannel(QosType value)
		{
			// The QosType is only stored here: this stub's transport sends every channel as a
			// plain UDP datagram with no reliability, ordering or fragmentation, while UNet
			// delivers each channel as its QosType asks.
			channels.Add(value);
			return (byte)(channels.Count - 1);
		}

		public QosType GetChannel(byte idx)
		{
			return channels[idx];
		}
	}

	public class HostTopology
	{
		public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
		{
			if (defaultConfig == null)
				throw new ArgumentNullException(nameof(defaultConfig));
			if (maxDefaultConnections <= 0)
				throw new ArgumentOutOfRangeException(nameof(maxDefaultConnections));
			DefaultConfig = defaultConfig;
			MaxDefaultConnections = maxDefaultConnections;
		}

		public ConnectionConfig DefaultConfig { get; }
		public int MaxDefaultConnections { get; }
	}

	// held only: no delay or loss is simulated
	public class ConnectionSimulatorConfig
	{
		public ConnectionSimulatorConfig(int outMinDelay, int outAvgDelay, int inMinDelay, int inAvgDelay, float packetLossPercentage)
		{
			this.outMinDelay = outMinDelay;
			this.outAvgDelay = outAvgDelay;
			this.inMinDelay = inMinDelay;
			this.inAvgDelay = inAvgDelay;
			this.packetLossPercentage = packetLossPercentage;
		}

		internal readonly int outMinDelay, outAvgDelay, inMinDelay, inAvgDelay;
		internal readonly float packetLossPercentage;
	}
}

namespace UnityEngine.Networking.Types
{
	public enum NetworkID : ulong
	{
		Invalid = ulong.MaxValue
	}

	public enum NodeID : ushort
	{
		Invalid = 0
	}
}
