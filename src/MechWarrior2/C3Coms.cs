/*
 * Keeps a trigger sphere with a radius of 1000 centred on a mech's torso and sorts the mechs that
 * enter and leave it into enemy, allied-master and allied-slave lists. The owning mech is reached
 * only through a Critical owner's ownerVariant. Start builds the physics parts only when that
 * lookup succeeds. LateUpdate then follows the torso each frame and destroys the object once no
 * owning mech resolves. The enter and exit handlers mirror each other and play a cockpit sound for
 * a player-controlled owner only when a list actually changed.
 */
using UnityEngine;
using System.Collections.Generic;

public class C3Coms : MonoBehaviour {
    public object owner;
    public C3Type c3Type;
    public enum C3Type {
        Slave,
        Master
    }
    /// <summary>
    /// Resolves to a mech only when owner is a Critical; a null owner or any other type yields
    /// null, which Start and LateUpdate both treat as having no owner.
    /// </summary>
    public Mech mechOwner {
        get {
            if (owner != null) {
                if (owner is Critical) {
                    var critCasted = (owner as Critical);
                    return critCasted.ownerVariant.mechUser;
                }
            }
            return null;
        }
    }
    void Start() {
        
        if (mechOwner != null) {

            if (mechOwner.controlMode == Mech.ControlMode.Player) {
                var sound = mechOwner.betty;
                sound.Play(sound.snd_c3com);
            }
            
            base.gameObject.name = "C3 " + c3Type.ToString();
            base.gameObject.layer = 13;
            // A kinematic rigidbody lets the trigger collider raise OnTriggerEnter/Exit events
            // without physics moving the object.
            base.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            var marg = base.gameObject.AddComponent<SphereCollider>();
            marg.isTrigger = true;
            marg.radius = 1000;
        }
    }
    void LateUpdate() {
        var mech = mechOwner;
        if (mech != null) {
            base.transform.position = mech.torso.position;
        }
        else {
            // Once the owner no longer resolves, the sensor removes itself instead of staying at
            // its last position.
            GameObject.Destroy(base.gameObject);
        }
    }
    /// <summary>
    /// The three lists are created lazily on first read, so callers never see null, only an empty
    /// list.
    /// </summary>
    private List<Mech> _enemies;
    public List<Mech> enemies {
        get {
            if (_enemies == null) {
                _enemies = new List<Mech>();
            }
            return _enemies;
        }
    }
    private List<Mech> _alliedMasters;
    public List<Mech> alliedMasters {
        get {
            if (_alliedMasters == null) {
                _alliedMasters = new List<Mech>();
            }
            return _alliedMasters;
        }
    }
    private List<Mech> _alliedSlaves;
    public List<Mech> alliedSlaves {
        get {
            if (_alliedSlaves == null) {
                _alliedSlaves = new List<Mech>();
            }
            return _alliedSlaves;
        }
    }
    void OnTriggerEnter(Collider other) {
        if (other != null) {
            // The Mech component is expected three parents above the collider's object; colliders
            // that are not nested that deep are not treated as mechs.
            var myBody = other.gameObject.transform.parent.parent.parent.GetComponent<Mech>();
            if (myBody != null) {
                bool flag = false;
                
                // Enemies go only into enemies. A non-enemy can go into both allied lists, but
                // slaves are tracked only by a Master unit. For example, an ally flagged as both
                // c3Master and c3Slave, seen by a Slave unit, lands only in alliedMasters.
                if (myBody.iff.IsEnemy(mechOwner.iff)) {
                    if (!enemies.Contains(myBody)) {
                        enemies.Add(myBody);
                        flag = true;
                    }
                }
                else {
                    if (myBody.c3Master) {
                        if (!alliedMasters.Contains(myBody)) {
                            alliedMasters.Add(myBody);
                            flag = true;
                        }
                    }
                    if (myBody.c3Slave && c3Type == C3Type.Master) {
                        if (!alliedSlaves.Contains(myBody)) {
                            alliedSlaves.Add(myBody);
                            flag = true;
                        }
                    }
                }
                
                // flag is set only when a list really changed, so a repeated enter for a mech
                // already listed makes no beep.
                if (flag && mechOwner.controlMode == Mech.ControlMode.Player) {
                    mechOwner.cockpitSounds.Play(mechOwner.cockpitSounds.snd_beep1);
                }
            }
        }
    }
    void OnTriggerExit(Collider other) {
        if (other != null) {
            var myBody = other.gameObject.transform.parent.parent.parent.GetComponent<Mech>();
            if (myBody != null) {
                bool flag = false;
                
                // The relationship is checked again at exit time, so removal looks in the list
                // that matches the mech's current IFF and flags.
                if (myBody.iff.IsEnemy(mechOwner.iff)) {
                    if (enemies.Contains(myBody)) {
                        enemies.Remove(myBody);
                        flag = true;
                    }
                }
                else {
                    if (myBody.c3Master) {
                        if (alliedMasters.Contains(myBody)) {
                            alliedMasters.Remove(myBody);
                            flag = true;
                        }
                    }
                    if (myBody.c3Slave && c3Type == C3Type.Master) {
                        if (alliedSlaves.Contains(myBody)) {
                            alliedSlaves.Remove(myBody);
                            flag = true;
                        }
                    }
                }
                
                if (flag && mechOwner.controlMode == Mech.ControlMode.Player) {
                    // Losing contact plays a different cockpit sound from the beep used when
                    // contact is gained.
                    mechOwner.cockpitSounds.Play(mechOwner.cockpitSounds.snd_heatWarning1);
                }
            }
        }
    }
}
