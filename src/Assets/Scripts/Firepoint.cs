using UnityEngine;

/// <summary>
/// A weapon mount point of a mech: sits on the model node that the mech definition names for a body part, and the weapons
/// mounted on that part shoot from it (Mech.NextAvailFirepoint hands them out in turn).
/// </summary>
public class Firepoint : MonoBehaviour
{
    public Mech owner;
    public Critical.MechPart part;

    /// <summary>
    /// The muzzle the weapon shoots and aims from: the mount point's own node
    /// </summary>
    public Transform gun
    {
        get
        {
            return transform;
        }
    }
}
