using UnityEngine;

/// <summary>
/// Sits on each node a world animation points at, one per AnimDef, so that hits and targeting find the animation.
/// </summary>
public class ZAnimDefRefNode : MonoBehaviour
{
	public AnimDef parentAnimDef;

	public static void AddRef(GameObject go, AnimDef def)
	{
		foreach (var r in go.GetComponents<ZAnimDefRefNode>())
		{
			if (r.parentAnimDef == def)
			{
				return;
			}
		}

		go.AddComponent<ZAnimDefRefNode>().parentAnimDef = def;
	}
}
