/*
 * A faction record that also keeps a static registry of every faction built. The constructor adds
 * each new instance to the shared teams dictionary, keyed by its id, and GetTeam looks up that id
 * by short name. Each faction keeps its own friends and foes lists. SetBelligerance moves another
 * faction between these lists and can apply the same setting back to the other faction. IsAllied
 * and IsEnemy read the lists. Relations are one-way unless mutual is set, so A can list B as an
 * enemy while B stays neutral toward A.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

public class IFF {

    public enum Belligerance {
        Neutral, Allied, Enemy,
    }

    public enum TeamType {
        InnerSphere, Clan,
        Mercenary, Pirate,
    }

    public string title;
    public string demonym;
    public string shortName;
    public int id;
    public TeamType teamType;

    /// <summary>
    /// SetBelligerance removes a faction from one list whenever it adds it to the other, so through
    /// that method a faction is never both friend and foe.
    /// </summary>
    LinkedList<IFF> _friends;
    LinkedList<IFF> _foes;

    /// <summary>
    /// Both lists are created on first access, so a faction with no relations set costs no list
    /// until one is needed.
    /// </summary>
    LinkedList<IFF> friends {
        get {
            if (_friends == null) {
                _friends = new LinkedList<IFF>();
            }
            return _friends;
        }
    }
    LinkedList<IFF> foes {
        get {
            if (_foes == null) {
                _foes = new LinkedList<IFF>();
            }
            return _foes;
        }
    }

    /// <summary>
    /// A null other is ignored, and the Contains checks keep each list free of duplicates.
    /// </summary>
    public void SetBelligerance(IFF other, Belligerance ff, bool mutual = false) {
        if (other != null) {
            switch (ff) {
                case Belligerance.Allied:
                    if (!friends.Contains(other)) {
                        friends.AddLast(other);
                    }
                    foes.Remove(other);

                    break;
                case Belligerance.Enemy:
                    if (!foes.Contains(other)) {
                        foes.AddLast(other);
                    }
                    friends.Remove(other);
                    break;
                case Belligerance.Neutral:
                    foes.Remove(other);
                    friends.Remove(other);
                    break;
            }
            if (mutual) {
                // Passing false stops the reverse call from calling back again, so a mutual update
                // touches exactly two factions.
                other.SetBelligerance(this, ff, false);
            }
        }
    }
    /// <summary>
    /// Linear scan by reference equality; a null or unlisted faction gives false.
    /// </summary>
    public bool IsEnemy(IFF other) {
        if (other != null) {
            foreach (var v in foes) {
                if (other == v) {
                    return true;
                }
            }
            return false;
        }
        return false;
    }

    public bool IsAllied(IFF other) {
        if (other != null) {
            // A faction always counts as allied with itself, though it never appears in its own
            // friends list.
            if (other == this) {
                return true;
            }

            foreach (var v in friends) {
                if (other == v) {
                    return true;
                }
            }
            return false;
        }
        return false;
    }

    static Dictionary<int, IFF> _teams;

    /// <summary>
    /// Returns the key of the first faction, in dictionary enumeration order, whose shortName
    /// matches exactly, or -1 when none does.
    /// </summary>
    internal static int GetTeam(string v) {
        foreach (var t in teams) {
            if (t.Value.shortName == v) {
                return t.Key;
            }
        }
        return -1;
    }


    public static Dictionary<int, IFF> teams {
        get {
            if (_teams == null) {
                _teams = new Dictionary<int, IFF>();
            }
            return _teams;
        }
    }
    public IFF(string teamName, string houseDemonym, string houseShortName, TeamType tType) {
        title = teamName;
        teamType = tType;
        // The id is the registry size before adding, so factions get 0, 1, 2… in creation order;
        // the third one built gets id 2.
        this.id = teams.Count;
        teams.Add(teams.Count, this);
        demonym = houseDemonym;
        shortName = houseShortName;
    }

}
