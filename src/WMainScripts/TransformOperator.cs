/*
 * A reusable pool of empty GameObjects kept in Main.reader.tOperators. Get hands out the first
 * entry not in use, or creates, registers and marks a new one, and returns null if Main.reader is
 * unset. Release marks an entry free and unparents it. ReleaseAll frees every entry, and DeleteAll
 * also destroys the objects and empties the pool. The objects are kept across scene loads.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;

public class TransformOperator {
    public GameObject tOperator;

    public bool inUse;

    public Transform tr {
        get {
            if (tOperator != null) {
                return tOperator.transform;
            }
            return null;
        }
    }

    /// <summary>
    /// Only the first free entry is taken; the loop breaks as soon as one is found.
    /// </summary>
    public static TransformOperator Get() {
        TransformOperator tO = null;

        if (Main.reader != null) {
            TransformOperator oldt = null;
            foreach (var t in Main.reader.tOperators) {
                if (oldt == null) {
                    if (!t.inUse) {
                        oldt = t;
                        break;
                    }
                }
            }

            if (oldt == null) {
                tO = new TransformOperator();
                tO.tOperator = new GameObject();

                tO.tOperator.name = "W Transform Operator";

                tO.inUse = true;
                GameObject.DontDestroyOnLoad(tO.tOperator);
                Main.reader.tOperators.AddLast(tO);
            }
            else {
                tO = oldt;
                tO.inUse = true;
            }
        }

        bool deleted = false;
        // If the GameObject was destroyed, Unity's null check catches it. The entry is dropped and
        // Get runs again, which resets the scale on its own, so the flag skips a second reset.
        if (tO != null && tO.tOperator == null) {
            Main.reader.tOperators.Remove(tO);
            tO = Get();
            deleted = true;
        }


        if (!deleted) {
            if (tO != null) {
                // Only scale is reset on hand-out; position, rotation and parent stay as the
                // previous user left them.
                tO.tOperator.transform.localScale = Vector3.one;
            }
        }

        return tO;
    }

    /// <summary>
    /// The entry remains in the pool, and calling Release again on a free entry does nothing.
    /// </summary>
    public void Release() {
        if (inUse) {
            inUse = false;
            if (tOperator != null) {
                tOperator.transform.SetParent(null);
            }
        }
    }

    public static void ReleaseAll() {
        {
            if (Main.reader != null && Main.reader.tOperators != null) {
                foreach (var t in Main.reader.tOperators) {
                    t.Release();
                }
            }
        }
    }

    /// <summary>
    /// Releases first, then destroys each object immediately and clears the list so no destroyed
    /// entries remain.
    /// </summary>
    public static void DeleteAll() {
        ReleaseAll();

        {
            if (Main.reader != null && Main.reader.tOperators != null) {
                foreach (var t in Main.reader.tOperators) {
                    GameObject.DestroyImmediate(t.tOperator);
                }
                Main.reader.tOperators.Clear();
            }
        }
    }
}
