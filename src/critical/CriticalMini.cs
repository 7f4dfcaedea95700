/*
 * Compact serializable record of one placed critical: it keeps the blueprint only as an id and the
 * mech part as an int, and is turned back into a full Critical by an implicit conversion.
 */
using System;
using UnityEngine;


[System.Serializable]
public class CriticalMini
{
    public int sheet;
	public int id;
	public int mechPart;

    public bool customFlag1;
    public bool customFlag2;
    public bool customFlag3;

    public int customInt1;

    public float customFloat1;
    public float customFloat2;

    public Critical.Group group;

	/// <summary>
	/// The blueprint is resolved through Main.vault.GetFromID, and a null record converts to null;
	/// sheet is not carried over.
	/// </summary>
	public static implicit operator Critical(CriticalMini cMini)
	{
		if (cMini != null)
		{
			return new Critical
			{
				blueprint = Main.vault.GetFromID(cMini.id),
				mechPart = (Critical.MechPart)cMini.mechPart,
                customFlag1 = cMini.customFlag1,
                customFlag2 = cMini.customFlag2,
                customFlag3 = cMini.customFlag3,
                customInt1 = cMini.customInt1,
                customFloat1 = cMini.customFloat1,
                customFloat2 = cMini.customFloat2,
                group = cMini.group
            };
		}
		else
			return null;
	}
}
