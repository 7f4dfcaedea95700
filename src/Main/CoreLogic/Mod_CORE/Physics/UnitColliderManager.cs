/*
 * Builds mesh-collider copies of a mech's body pieces so that hits can be mapped to mech parts.
 * When the owner is a Mech, Start creates one piece each for the torso, thighs, calves and upper
 * arms, plus the lower arms where they have a mesh. It builds each one through PreparePiece, which
 * copies the source mesh, adds a collider and records the piece in the shared parts list.
 * LateUpdate then snaps every piece to its source transform each frame, RemovePart destroys pieces
 * by part, and HideAll and ShowAll toggle them. Pieces are separate GameObjects, so OnDestroy
 * destroys them along with the manager.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitColliderManager : MonoBehaviour
{

    #region Colliders
    //mesh collider for each part, since we only seem to have access to the mesh of the torsoPolygons and thigh calf lower arms. 
    public List<UnitColliderPart> parts
    {
        get
        {
            if (_parts == null) { _parts = new List<UnitColliderPart>(); }
            return _parts;
        }
    }

    /// <summary>
    /// Collects the matching pieces first and removes them afterwards, because removing from parts
    /// while enumerating it would throw. A piece matches when its part and p share at least one set
    /// bit.
    /// </summary>
    public void RemovePart(Critical.MechPart p)
    {
        List<UnitColliderPart> rem = null;
        foreach (var i in parts)
        {
            if ((i.part & p) != 0)
            {
                if (rem == null) { rem = new List<UnitColliderPart>(); }

                rem.Add(i);
            }
        }
        if (rem != null)
            foreach (var i in rem)
            {
                Destroy(i.gameObject);

                parts.Remove(i);
            }
    }

    static Material[] _defaultMatArray = null;

    /// <summary>
    /// Lazily built one-element array holding Main.dummyMaterial, shared by every piece's renderer.
    /// The material is read only on first access, so later changes to Main.dummyMaterial do not
    /// reach it.
    /// </summary>
    public static Material[] defaultMatArray
    {
        get
        {
            if (_defaultMatArray == null)
            {
                _defaultMatArray = new Material[1];
                _defaultMatArray[0] = Main.dummyMaterial;
            }
            return _defaultMatArray;
        }
    }
    #endregion Colliders

    /// <summary>
    /// Owner of the collider
    /// </summary>
    public object owner;

    /// <summary>
    /// List of collider pieces
    /// </summary>
    private List < UnitColliderPart > _parts;


    /// <summary>
    /// Typed view of owner: it yields the Mech only when owner holds one and null otherwise, so
    /// every mech-specific path in this class is skipped for other owner types.
    /// </summary>
    public Mech mechOwner
    {
        get
        {
            if (owner != null) { if (owner is Mech) { return owner as Mech; } else { return null; } }
            return null;
        }


        set
        {
            owner = value;
        }
    }


    /// <summary>
    /// Does nothing unless the owner is already a Mech when Start runs; a mech assigned later gets
    /// no pieces built.
    /// </summary>
    void Start()
    {
        if(mechOwner != null)
        {
            GameObject newcol = new GameObject("Torso collider");

            UnitColliderPart part = PreparePiece(newcol, mechActualTorso);
            part.left.center = mechOwner.torsoCollider.center;

            // Splits the torso collider box along x into three slices, each a third of its width.
            // Bounds is a struct, so center and right are independent copies of left. Example:
            // size.x 3 gives slices 1 wide; center keeps the torso collider's center, left moves
            // to x = 1 and right to x = -1, and both keep its y and z.
            part.left.size = new Vector3(mechOwner.torsoCollider.size.x / 3, mechOwner.torsoCollider.size.y, mechOwner.torsoCollider.size.z);
            part.center = part.left;
            part.right = part.left;
            float ct = mechOwner.torsoCollider.size.x / 3;
            part.left.center = new Vector3(ct, part.left.center.y, part.left.center.z);
            part.right.center = new Vector3(-ct, part.left.center.y, part.left.center.z);
            part.part = Critical.MechPart.TorsoC;

            GameObject newcol2 = new GameObject("Left thigh collider");
            part = PreparePiece(newcol2, mechOwner.lThigh);
            part.part = Critical.MechPart.LegL;

            GameObject newcol3 = new GameObject("Left calf collider");
            part = PreparePiece(newcol3, mechOwner.lCalf);
            part.part = Critical.MechPart.LegL;

            GameObject newcol4 = new GameObject("Right thigh collider");
            part = PreparePiece(newcol4, mechOwner.rThigh);
            part.part = Critical.MechPart.LegR;

            GameObject newcol5 = new GameObject("Right calf collider");
            part = PreparePiece(newcol5, mechOwner.rCalf);
            part.part = Critical.MechPart.LegR;

            GameObject newcol6 = new GameObject("Left arm collider");
            part = PreparePiece(newcol6, mechOwner.larm);
            part.part = Critical.MechPart.ArmL;

            // The lower arm piece is built only when the hand has a MeshFilter, because
            // PreparePiece reads that component's mesh and would fail on a missing one.
            if(mechOwner.lhand.GetComponent<MeshFilter>() != null)
            {
                newcol6 = new GameObject("Left lower arm collider");
                part = PreparePiece(newcol6, mechOwner.lhand);
                part.part = Critical.MechPart.ArmL;
            }

            GameObject newcol7 = new GameObject("Right arm collider");
            part = PreparePiece(newcol7, mechOwner.rarm);
            part.part = Critical.MechPart.ArmR;

            if (mechOwner.rhand.GetComponent<MeshFilter>() != null)
            {
                newcol6 = new GameObject("Right lower arm collider");
                part = PreparePiece(newcol6, mechOwner.rhand);
                part.part = Critical.MechPart.ArmR;
            }
        }
    }

    void OnDestroy()
    {
        // Pieces are created without a parent, so they are not destroyed along with this object.
        // The null check skips pieces that Unity has already destroyed.
        foreach(var i in parts)
        {
            if(i != null)
                Destroy(i.gameObject);
        }
    }

    /// <summary>
    /// Turns an empty GameObject into a hit piece that mirrors fromMeshedTransform. It copies the
    /// mesh, adds a renderer with the shared default material, a MeshCollider, and a
    /// UnitColliderPart linked back to this manager and the source, then appends the piece to
    /// parts. The source must have a MeshFilter.
    /// </summary>
    UnitColliderPart PreparePiece(GameObject onEmpty, Transform fromMeshedTransform)
    {
        onEmpty.AddComponent<MeshFilter>().mesh = fromMeshedTransform.GetComponent<MeshFilter>().mesh;
        onEmpty.AddComponent<MeshRenderer>().materials = defaultMatArray; //to avoid warp shader

        onEmpty.AddComponent<MeshCollider>();
        onEmpty.layer = 10;

        var component = onEmpty.AddComponent<UnitColliderPart>();
        component.owner = this;
        component.referencedTransform = fromMeshedTransform;
        parts.Add(component);


        return component;
    }

    /// <summary>
    /// Runs after the frame's Update calls and copies world position and rotation, but not scale,
    /// from each source transform so the colliders track the animated body. Nothing moves when the
    /// owner is not a Mech.
    /// </summary>
    void LateUpdate()
    {
        if(mechOwner != null)
        {
            foreach (var i in parts)
            {
                i.transform.position = i.referencedTransform.position;
                i.transform.rotation = i.referencedTransform.rotation;
            }
        }
    }

    public Transform mechActualTorso
    {
        get
        {
            if(mechOwner != null)
            {
                return mechOwner.torsoPolygons;
            }
            return null;
        }
    }

    /// <summary>
    /// Deactivating pieces also disables their colliders, so hidden pieces take no hits until
    /// ShowAll reactivates them.
    /// </summary>
    internal void HideAll()
    {
        foreach (var i in parts)
        {

            {
                i.gameObject.SetActive(false);
            }
        }
    }

    internal void ShowAll()
    {
        foreach (var i in parts)
        {

            {
                i.gameObject.SetActive(true);
            }
        }
    }
}
