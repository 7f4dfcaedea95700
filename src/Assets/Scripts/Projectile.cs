/*
 * Gives a projectile a small trigger sphere, radius 0.125, on physics layer 12 when it starts.
 */
using UnityEngine;
public class Projectile : MonoBehaviour
{
    public Weapon.ProjectileDef pdef;

    void Start()
    {
        var sphcol = gameObject.AddComponent<SphereCollider>();
        sphcol.radius = 0.125f;
        sphcol.isTrigger = true;

        gameObject.layer = 12; //Physics-related projectiles
    }

    void Update()
    {
    }
}
