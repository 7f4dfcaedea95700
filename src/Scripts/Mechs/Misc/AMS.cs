using UnityEngine;

/// <summary>
/// The anti-missile system of a mech: shoots down the enemy missiles that come close to its mech, a round of its ammo each.
/// </summary>
public class AMS : MonoBehaviour
{
    public Critical critical;

    // Its reach is its blueprint's range, and the time between two shots its fire delta
    float reach { get { return critical.blueprint.ammoRange; } }
    float reloadTime { get { return critical.blueprint.fireDelta; } }
    float reload;

    void LateUpdate()
    {
        Mech mech = critical != null ? critical.ownerMech : null;
        if (mech == null || mech.torso == null)
        {
            Destroy(gameObject);
            return;
        }
        transform.position = mech.torso.position;

        reload = Mathf.MoveTowards(reload, 0f, Time.deltaTime);
        if (reload > 0f || !critical.functional || !mech.power || mech.state == Mech.State.Destroyed)
        {
            return;
        }

        Critical ammo = critical.usingAmmo;
        if (!critical.unlimitedAmmo && (ammo == null || ammo.ammoRounds <= 0))
        {
            return;
        }

        foreach (Projectile missile in FindObjectsOfType<Projectile>())
        {
            Weapon.ProjectileDef pdef = missile.pdef;
            if (pdef == null || pdef.deleted || pdef.owner == null || pdef.mechOwner == null || !pdef.mechOwner.iff.IsEnemy(mech.iff))
            {
                continue;
            }
            if (Vector3.Distance(missile.transform.position, transform.position) <= reach)
            {
                pdef.deleted = true;
                pdef.owner.projectileDeletionPool.AddLast(pdef);
                if (!critical.unlimitedAmmo)
                {
                    ammo.ammoRounds -= 1;
                }
                reload = reloadTime;
                break;
            }
        }
    }
}
