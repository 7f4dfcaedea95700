/*
 * Counts a delay down by frame time and invokes its delegates once it reaches zero. The
 * constructor registers it with a Valve, whose Update ticks it and then drops it at zero.
 */
using UnityEngine;

public class DelayedUpdate
{
    public float duration;

    public DelayedDelegate DelayedDelegates;
    public delegate void DelayedDelegate();

    public DelayedUpdate(float maxLife, Valve v)
    {
        duration = maxLife;
        v.delayedUpdates.Add(this);
    }

    public void Update()
    {
        duration = Mathf.MoveTowards(duration, 0, Time.deltaTime);
        if(duration == 0)
        {
            if (DelayedDelegates != null)
            {
                DelayedDelegates();
            }
        }
    }
}
