/*
 * Copies Mech3DotNet vector, range, color, quaternion, name-list and activation values into Unity
 * and AnimDef types, one overload per source type.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mech3DotNet values (anim.zbd) into the Unity and project types that AnimDef keeps.
/// </summary>
public static class Conversions
{
    public static Vector3 ToUnity(Mech3DotNet.Types.Vec3 v)
    {
        return new Vector3(v.x, v.y, v.z);
    }

    public static Vector2 ToUnity(Mech3DotNet.Types.Range r)
    {
        // Min goes to x and max to y, so min 2, max 5 gives (2, 5).
        return new Vector2(r.min, r.max);
    }

    public static Color ToUnity(Mech3DotNet.Types.Color c)
    {
        // Unity's three-argument Color sets alpha to 1.
        return new Color(c.r, c.g, c.b);
    }

    public static Quaternion ToUnity(Mech3DotNet.Types.Quaternion q)
    {
        return new Quaternion(q.x, q.y, q.z, q.w);
    }

    public static string[] ToUnity(List<Mech3DotNet.Types.Anim.NamePad> names)
    {
        // Null gives null; an empty list gives an empty array.
        if (names == null)
            return null;
        var arr = new string[names.Count];
        for (var i = 0; i < arr.Length; i++)
        {
            arr[i] = names[i].name;
        }
        return arr;
    }

    // Same numbers on both sides.
    public static AnimDef.AnimActivation ToUnity(Mech3DotNet.Types.Anim.AnimActivation a)
    {
        return (AnimDef.AnimActivation)a;
    }

    public static AnimDef.SeqActivation ToUnity(Mech3DotNet.Types.Anim.SeqActivation a)
    {
        return (AnimDef.SeqActivation)a;
    }
}
