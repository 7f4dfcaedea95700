/// <summary>
/// A character (a mech) of the game as NetBench.GetCharacter hands it out: the client that controls it.
/// </summary>
public class NetBenchCharacter
{
    NetBench netBench;

    /// <summary>
    /// The client that controls this character: this machine's own record until the game sets a remote client.
    /// </summary>
    public NetBenchClient myClientData;

    public NetBenchCharacter(NetBench netBench, NetBenchClient client)
    {
        this.netBench = netBench;
        myClientData = client;
    }

    /// <summary>
    /// Controlled on this machine (its player or one of its bots): its data is sent, not received.
    /// </summary>
    public bool isLocalBot
    {
        get
        {
            return myClientData != null && myClientData.id == netBench.myClientID;
        }
    }
}
