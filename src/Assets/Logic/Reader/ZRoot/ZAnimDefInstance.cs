using UnityEngine;

/// <summary>
/// Sits on the manager node of a world animation (AnimDef.FromLib) and points back at its AnimDef.
/// </summary>
public class ZAnimDefInstance : MonoBehaviour
{
	public AnimDef def;

	/// <summary>
	/// Puts the animation's nodes back in their initial state: runs the reset sequence.
	/// </summary>
	public void ReInitialize()
	{
		if (def != null)
		{
			def.ReInit(AnimDef.AnimActivation.OnStartup, true);
		}
	}
}
