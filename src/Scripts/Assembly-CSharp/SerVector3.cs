/*
 * Serializable three-float vector with implicit conversions to and from Vector3 that copy x, y and
 * z unchanged, unlike the y/z swap in spawnLocationUI.
 */
using System;
using UnityEngine;

[Serializable]
public struct SerVector3
{
    public float x;
    public float y;
    public float z;

    public SerVector3(float a, float b, float c)
    {
        x = a;
        y = b;
        z = c;
    }

    public static implicit operator SerVector3(Vector3 v)
    {
        return new SerVector3 { x = v.x, y = v.y, z = v.z };
    }
    public static implicit operator Vector3(SerVector3 v)
    {
        return new Vector3 { x = v.x, y = v.y, z = v.z };
    }
}
