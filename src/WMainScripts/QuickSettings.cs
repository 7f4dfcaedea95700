/*
 * A serializable bundle of player, input, audio and connection settings, where each field
 * initializer supplies the default a freshly created instance starts with.
 */
using System;
using UnityEngine;

[Serializable]
public class QuickSettings {
    public string mech3GameLocation;


    public string map = "c1";
    public string mission = "readerc1m1";
    public Mech.Chassis chassis;
    public int team;
    public float appliedTorsoTwist = 10;
    public float torsoTwistMouseSens = 1;
    public bool torsoAutoReturn = false;
    public bool bettyWeapons = false;

    public string playerName = "Sinclair";
    public string lastServer = "127.0.0.1";
    public string lastPort = "2400";

    public float axisXsens = 1;
    public float axisYsens = 1;
    public float axisZsens = 1;

    public float axisXdeadZone = 0.01f;
    public float axisYdeadZone = 0.01f;
    public float axisZdeadZone = 0.01f;

    public float soundVolume = 1f;
    public float musicVolume = 1f;

    public int uiScale = 1;
}
