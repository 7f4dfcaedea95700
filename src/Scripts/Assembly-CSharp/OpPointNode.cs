using System.Collections.Generic;
using UnityEngine;

// The node in the world of a networked OpPoint (drop point): who runs it, as for the mechs of a CustomAreaMechSpawner.
public class OpPointNode : MonoBehaviour
{
    public Mech.ControlMode controlMode;
    public OpPoint localOpPoint;

    public static OpPointNode SpawnNetAILocal(Vector3 position, OpPoint opPoint)
    {
        return Spawn(position, opPoint, Mech.ControlMode.NetAILocal);
    }

    public static OpPointNode SpawnNetAIRemote(Vector3 position, OpPoint opPoint)
    {
        return Spawn(position, opPoint, Mech.ControlMode.NetAIRemote);
    }

    static OpPointNode Spawn(Vector3 position, OpPoint opPoint, Mech.ControlMode mode)
    {
        GameObject go = new GameObject(opPoint.name);
        go.transform.position = position;
        OpPointNode node = go.AddComponent<OpPointNode>();
        node.controlMode = mode;
        node.localOpPoint = opPoint;
        Main.reader.opPointNodes.Add(node);
        return node;
    }

    //cycling the selection through the nodes, from the first when nothing of the list is selected
    public static OpPointNode NextOpPoint(List<OpPointNode> nodes, OpPointNode current)
    {
        return nodes[(nodes.IndexOf(current) + 1) % nodes.Count];
    }

    public static OpPointNode PrevOpPoint(List<OpPointNode> nodes, OpPointNode current)
    {
        int index = nodes.IndexOf(current);
        if (index < 0)
        {
            return nodes[0];
        }
        return nodes[(index + nodes.Count - 1) % nodes.Count];
    }

    void OnDestroy()
    {
        if (Main.reader != null)
        {
            Main.reader.opPointNodes.Remove(this);
        }
    }
}
