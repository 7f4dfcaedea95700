/*
 * Mirrors a 3D transform as a 2D trigger circle, mapping world x and z onto 2D x and y, and runs
 * subscribed callbacks when a ZRegInstance enters or leaves it. The kinematic Rigidbody2D added in
 * Start lets trigger events fire without physics moving the object. It destroys itself once the
 * tracked transform is gone.
 */
using UnityEngine;

using Mech3DotNet;

public class RegionCollidee : MonoBehaviour
{
    public delegate void EnterMultiDelegate();

    public EnterMultiDelegate EntryCommands;

    public delegate void ExitMultiDelegate();

    public ExitMultiDelegate ExitCommands;

    public ZRegInstance entity;

    public Transform trackedTransform;

    void Start()
    {
        gameObject.AddComponent<CircleCollider2D>();
        gameObject.layer = 15; //Physics checks against all layers and zones

        gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
    }

    void Update()
    {
        if (trackedTransform == null)
        {
            Destroy(gameObject);
            return;
        }

        transform.position = new Vector3(trackedTransform.position.x, trackedTransform.position.z, 0); //Translate position to effective 2D
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        var theinst = other.gameObject.GetComponent<ZRegInstance>();
        if (theinst != null)
        {
            // entity holds the touching instance only while the callbacks run, so subscribers must
            // read it during the call.
            entity = theinst;
            if (EntryCommands != null)
            {
                EntryCommands();
            }
            entity = null;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        var theinst = other.gameObject.GetComponent<ZRegInstance>();
        if (theinst != null)
        {
            entity = theinst;
            if (ExitCommands != null)
            {
                ExitCommands();
            }
            entity = null;
        }
    }
}
