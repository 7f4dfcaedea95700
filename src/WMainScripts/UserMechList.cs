/*
 * Serializable data for the user's own mech list: each entry pairs a chassis with a variant name
 * string, and UserMechList holds them as an array.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.SceneManagement;
using System.Xml.Serialization;

//List of user defined mechs
[Serializable]
public class UserMechListEntry {
    public Mech.Chassis mech;
    public string variant;

    /// <summary>
    /// Stores both values as given; neither is validated.
    /// </summary>
    public UserMechListEntry(Mech.Chassis ch, string v) {
        mech = ch;
        variant = v;
    }
}

[Serializable]
public class UserMechList {

    public UserMechListEntry[] variants;
}
