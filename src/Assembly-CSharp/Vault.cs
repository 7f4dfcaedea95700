/*
 * Builds the item catalogue from tab-separated text, resolving each row's weapon column against a
 * set of ballistic definitions looked up by codename, and keeps the items in a list sorted by id.
 * The parameterless constructor reads the file and the weapons entry, then hands both to the
 * parsing constructor. Later lookups read that list: by id, or through getters that scan it in
 * ascending id order and cache the first match.
 */
using System;
using System.Collections.Generic;
using System.IO;

//The item catalogue (blueprints.tsv, beside the game): one CriticalBlueprint a row, its weapons defined by the "weapons" entry of reader.zbd.
public class Vault {

    static readonly string path = Path.Combine(AppContext.BaseDirectory, "blueprints.tsv");

    /// <summary>
    /// Reads the file and parses the weapons entry of Main.reader's raw data before the parsing
    /// constructor runs.
    /// </summary>
    public Vault() : this(File.ReadAllText(path), ZBallistic.ReadFromZRD(Mech3AxInterop.Wrapper.GetBlockEntry(Main.reader.rawMainReaderData, "weapons").dataAsText)) {
    }

    //First line names the columns after CriticalBlueprint's fields and properties; an empty cell keeps the default.
    //weaponDfn names the weapon's ballistic by codename. Without a displayName of its own, an item shows its name.
    public Vault(string tsv, ZBallistic[] weapons) {
        Dictionary<string, ZBallistic> ballistics = new Dictionary<string, ZBallistic>();
        // If two ballistics share a codename, the later one replaces the earlier.
        foreach (ZBallistic b in weapons) {
            ballistics[b.codename] = b;
        }

        string[] header;
        foreach (string[] cells in TsvTable.Rows(tsv, out header)) {
            CriticalBlueprint bp = new CriticalBlueprint();

            // Stops at the shorter of header and row. Extra cells are ignored, and trailing
            // columns missing from a short row keep their defaults.
            for (int c = 0; c < header.Length && c < cells.Length; c++) {
                if (cells[c] == "") {
                    continue;
                }
                if (header[c] == "weaponDfn") {
                    // The dictionary indexer throws KeyNotFoundException if a row names a codename
                    // absent from the weapons.
                    bp.weaponDfn = ballistics[cells[c]];
                    continue;
                }
                TsvTable.Set(bp, header[c], cells[c]);
            }

            if (bp.displayName == null) {
                bp.displayName = bp.name;
            }
            // SortedList.Add throws ArgumentException on a repeated id, so each row needs a
            // distinct id. The id also fixes the scan order used by the type getters.
            stockpile.Add(bp.id, bp);
        }
    }

    private SortedList<int,CriticalBlueprint> _stockpile;
    public SortedList<int,CriticalBlueprint> stockpile {
        get {
            // Created on first access, so the constructor can fill it through this property.
            if (_stockpile == null) {
                _stockpile = new SortedList<int, CriticalBlueprint>();
            }
            return _stockpile;
        }
    }

    /// <summary>
    /// Resets cached effects on each item's weapon flyout, skipping items with no weapon or no
    /// flyout.
    /// </summary>
    public void RecacheWeaponGraphics() {
        foreach (KeyValuePair<int, CriticalBlueprint> kvp in stockpile) {
            if (kvp.Value.weaponDfn != null) {
                if (kvp.Value.weaponDfn.flyout != null) {
                    kvp.Value.weaponDfn.flyout.ResetCachedFX();
                }
            }
        }
    }

    public CriticalBlueprint GetFromID(int id) {
        CriticalBlueprint s = null;

        // TryGetValue leaves s null for an unknown id, so callers get null rather than an
        // exception.
        stockpile.TryGetValue(id,out s);
        return s;
    }

    private CriticalBlueprint _laserType;
    public CriticalBlueprint laserType {
        get {
            if (_laserType == null) {
                // n counts lasers already passed, so the seventh laser by id is chosen. For
                // example, with lasers at ids 2, 4, 6, 8, 10, 12 and 14, n reaches 6 at id 14.
                // With fewer than seven lasers the result stays null and the scan repeats on every
                // call.
                int n = 0;
                foreach (KeyValuePair<int, CriticalBlueprint> kvp in stockpile) {
                    if (kvp.Value.specificType == CriticalBlueprint.SpecificType.Laser
                            && n == 6) {
                        _laserType = kvp.Value;
                        break;
                    } else if (kvp.Value.specificType == CriticalBlueprint.SpecificType.Laser) {
                        n++;
                    }
                }
            }
            return _laserType;
        }
    }

    private CriticalBlueprint _ppcType;
    public CriticalBlueprint ppcType {
        get {
            if (_ppcType == null) {
                // Takes the lowest-id particle cannon. A null result is not cached, so each call
                // scans again.
                foreach (KeyValuePair<int, CriticalBlueprint> kvp in stockpile) {
                    if (kvp.Value.specificType == CriticalBlueprint.SpecificType.ParticleCannon) {
                        _ppcType = kvp.Value;
                        break;
                    }
                }
            }
            return _ppcType;
        }
    }

    private CriticalBlueprint _gaussType;
    public CriticalBlueprint gaussType {
        get {
            if (_gaussType == null) {
                // Both the type and the weapon codename must match, so other gauss cannons are
                // passed over.
                foreach (KeyValuePair<int, CriticalBlueprint> kvp in stockpile) {
                    if (kvp.Value.specificType == CriticalBlueprint.SpecificType.GaussCannon
                        && kvp.Value.weaponDfn.codename == "GaussRifle") {
                        _gaussType = kvp.Value;
                        break;
                    }
                }
            }
            return _gaussType;
        }
    }

    private CriticalBlueprint _cannonType;
    public CriticalBlueprint cannonType {
        get {
            if (_cannonType == null) {
                // Picks the lowest-id bullet cannon whose weapon codename matches.
                foreach (KeyValuePair<int, CriticalBlueprint> kvp in stockpile) {
                    if (kvp.Value.specificType == CriticalBlueprint.SpecificType.BulletCannon
                        && kvp.Value.weaponDfn.codename == "UltraAC20") {
                        _cannonType = kvp.Value;
                        break;
                    }
                }
            }
            return _cannonType;
        }
    }

    private CriticalBlueprint _missileType;
    public CriticalBlueprint missileType {
        get {
            if (_missileType == null) {
                // Picks the lowest-id missile launcher whose weapon codename matches.
                foreach (KeyValuePair<int, CriticalBlueprint> kvp in stockpile) {
                    if (kvp.Value.specificType == CriticalBlueprint.SpecificType.MissileLauncher 
                        && kvp.Value.weaponDfn.codename == "LRM5") {
                        _missileType = kvp.Value;
                        break;
                    }
                }
            }
            return _missileType;
        }
    }

}
