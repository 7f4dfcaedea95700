using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A named world command. Init registers it in worldValves so that other valves can address it by
/// valveName.
/// </summary>
public class Valve : MonoBehaviour
{
    /// <summary>
    /// List of delayed updates currently ongoing
    /// </summary>
    private List<DelayedUpdate> _delayedUpdates;
    public List<DelayedUpdate> delayedUpdates
    {
        get
        {
            if (_delayedUpdates == null)
                _delayedUpdates = new List<DelayedUpdate>();
            return _delayedUpdates;
        }
    }

    /// <summary>
    /// List of valves in the world
    /// </summary>
    private static List<Valve> _worldValves;
    /// <summary>
    /// Static, so it outlives scenes; a valve leaves it only when destroyed after Init has run.
    /// </summary>
    public static List<Valve> worldValves
    {
        get
        {
            if (_worldValves == null)
                _worldValves = new List<Valve>();
            return _worldValves;
        }
    }

    /// <summary>
    /// Name of the valve to recieve the command
    /// </summary>
    public string valveName;
    /// <summary>
    /// Command to send to the valve
    /// </summary>
    public string commandType;
    /// <summary>
    /// String argument 
    /// </summary>
    public string unk1;
    /// <summary>
    /// Int (or generic float) argument
    /// </summary>
    public int unk2;
    /// <summary>
    /// True if we have begun execution
    /// </summary>
    private bool _began;
    /// <summary>
    /// The sound to play
    /// </summary>
    public ZSound UISound;

    void Start()
    {
        Init();
    }

    // Update is called once per frame
    void Update()
    {
        if(delayedUpdates.Count > 0)
        {
            List<DelayedUpdate> toRemove = null;
            // Iterates a snapshot because a delegate can run Execute and add new delays to this
            // list; those are first ticked next frame.
            foreach(var i in delayedUpdates.ToArray())
            {
                i.Update();
                // Removing it once it hits 0 ensures its delegate runs only once.
                if(i.duration == 0)
                {
                    if (toRemove == null)
                        toRemove = new List<DelayedUpdate>();

                    toRemove.Add(i);
                }
            }
            if(toRemove != null)
            {
                foreach(var t in toRemove)
                {
                    delayedUpdates.Remove(t);
                }
            }
        }
    }

    void OnDestroy()
    {
        if (_began)
        {
            worldValves.Remove(this);
        }
    }

    /// <summary>
    /// Guarded by _began, so calling it before Start is harmless and registration happens once.
    /// </summary>
    public void Init()
    {
        if (!_began)
        {
            switch (commandType)
            {
                case "sound":
                case "sound_once":
                    {
                        string diskLocation = Main.reader.cWorld + Main.reader.world.abbreviatedMissionName;
                        UISound = Mech.QuickSoundLoad(unk1, "SETS/" + diskLocation);
                    }
                    break;
                default:
                    break;
            }

            worldValves.Add(this);

            _began = true;
        }
    }


    /// <summary>
    /// "sound" and "sound_once" behave identically here; playback needs a loaded sound and a player
    /// mech.
    /// </summary>
    public void Execute(Mech player, ZRegInstance chosenReg)
    {
        switch(commandType)
        {
            case "sound":
            case "sound_once":
                if (UISound != null && Main.reader.playerMech != null)
                {
                    Main.reader.playerMech.betty.source.PlayOneShot(UISound.clip);
                    return;
                }
                break;
            case "delayupdate":
                {
                      // Every valve named unk1 is scheduled, including this one. unk2 is whole
                      // seconds. The delay lives on the target, so destroying the target drops it.
                      foreach (var i in worldValves)
                      {
                        if (i.valveName == unk1)
                        {
                            //okay lets do it and deliver the same command after x amount of time

                            var delayed = new DelayedUpdate(unk2, i);
                            // The foreach variable is fresh per iteration, so each delegate
                            // executes its own valve.
                            delayed.DelayedDelegates += () => { i.Execute(player, chosenReg); };

                        }
                      }
                    }
                break;
            default:
                break;
        }
    }
}
