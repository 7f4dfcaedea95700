using UnityEngine;

using Mech3DotNet;

//Brief object that expires soon after appearing, then
//runs a quick set of commands.

public class RespawnGhost : MonoBehaviour
{
    public delegate void StartMultiDelegate();

    public StartMultiDelegate StartCommands;

    /// <summary>
    /// Seconds to wait after the first Update before running the commands.
    /// </summary>
    public float delay = 0.125f;

    void Update()
    {
        //Delay till destroy
        delay = Mathf.MoveTowards(delay, 0, Time.deltaTime);

        //When delay is over, perform commands
        if (delay == 0)
        {
            if (StartCommands != null)
            {
                StartCommands();
                StartCommands = null; //unsubscribe everything.
            }
            Destroy(gameObject); //Conveniently destroy self.
        }
    }
}
