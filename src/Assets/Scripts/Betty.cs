/*
 * SetOwner must run first: it creates a non-positional AudioSource if there is none and loads
 * every line's sound. Play drops silently unless the owner is player-controlled. Otherwise it
 * inserts the line into a priority-ordered queue and tries SayNext. SayNext starts the head of the
 * queue only while the source is idle, and Update calls it every frame, so lines are said one at a
 * time, each when the one before has ended.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Betty, the voice of a mech's computer: warnings, damage reports and weapon names, said in the local player's cockpit.
/// A line either cuts in (queued false: what she says and has still to say is dropped) or waits its turn, ahead of the
/// waiting lines of a lower priority.
/// </summary>
public class Betty : MonoBehaviour
{
    public Mech owner;
    public AudioSource source;

    public ZSound snd_gyro_ok;
    public ZSound snd_gyro_overload;
    public ZSound snd_targetDestroyed;
    public ZSound snd_linkFire;
    public ZSound snd_singleFire;
    public ZSound snd_groupFire;
    public ZSound snd_firstPowerup;
    public ZSound snd_shuttingDown;
    public ZSound snd_heatLevelCritical;
    public ZSound snd_coreMeltdown;
    public ZSound snd_shutdownOverride;
    public ZSound snd_mascEngaged;
    public ZSound snd_criticalHit;
    public ZSound snd_sensorsHit;
    public ZSound snd_hsinkHit;
    public ZSound snd_amsHit;
    public ZSound snd_jumpJetHit;
    public ZSound snd_ammoExpl;
    public ZSound snd_destroyed;
    public ZSound snd_c3com;

    // Lines waiting to be said, with their priority
    LinkedList<KeyValuePair<int, ZSound>> lines = new LinkedList<KeyValuePair<int, ZSound>>();

    public void SetOwner(Mech newOwner)
    {
        owner = newOwner;
        // The source is made only once. With bypassEffects on, doppler at 0 and spatialBlend at 0,
        // she sounds the same wherever the mech is.
        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
            source.bypassEffects = true;
            source.dopplerLevel = 0;
            source.spatialBlend = 0;
        }

        // Every call reloads all twenty sounds from "SETS/mech", even when the owner does not
        // change.
        snd_gyro_ok = Mech.QuickSoundLoad("snd_gyro_ok", "SETS/mech");
        snd_gyro_overload = Mech.QuickSoundLoad("snd_gyro_overload", "SETS/mech");
        snd_targetDestroyed = Mech.QuickSoundLoad("snd_targetDestroyed", "SETS/mech");
        snd_linkFire = Mech.QuickSoundLoad("snd_linkFire", "SETS/mech");
        snd_singleFire = Mech.QuickSoundLoad("snd_singleFire", "SETS/mech");
        snd_groupFire = Mech.QuickSoundLoad("snd_groupFire", "SETS/mech");
        snd_firstPowerup = Mech.QuickSoundLoad("snd_firstPowerup", "SETS/mech");
        snd_shuttingDown = Mech.QuickSoundLoad("snd_shuttingDown", "SETS/mech");
        snd_heatLevelCritical = Mech.QuickSoundLoad("snd_heatLevelCritical", "SETS/mech");
        snd_coreMeltdown = Mech.QuickSoundLoad("snd_coreMeltdown", "SETS/mech");
        snd_shutdownOverride = Mech.QuickSoundLoad("snd_shutdownOverride", "SETS/mech");
        snd_mascEngaged = Mech.QuickSoundLoad("snd_mascEngaged", "SETS/mech");
        snd_criticalHit = Mech.QuickSoundLoad("snd_criticalHit", "SETS/mech");
        snd_sensorsHit = Mech.QuickSoundLoad("snd_sensorsHit", "SETS/mech");
        snd_hsinkHit = Mech.QuickSoundLoad("snd_hsinkHit", "SETS/mech");
        snd_amsHit = Mech.QuickSoundLoad("snd_amsHit", "SETS/mech");
        snd_jumpJetHit = Mech.QuickSoundLoad("snd_jumpJetHit", "SETS/mech");
        snd_ammoExpl = Mech.QuickSoundLoad("snd_ammoExpl", "SETS/mech");
        snd_destroyed = Mech.QuickSoundLoad("snd_destroyed", "SETS/mech");
        snd_c3com = Mech.QuickSoundLoad("snd_c3com", "SETS/mech");
    }

    public void Play(ZSound z, int priority = 0, bool queued = true)
    {
        // A missing sound, clip or owner, or an owner not under player control, returns before
        // anything is stopped or queued, so such a call never cuts in.
        if (z == null || z.clip == null || owner == null || owner.controlMode != Mech.ControlMode.Player)
        {
            return;
        }
        if (!queued)
        {
            // Stop empties the queue and ends the current line, so the new line becomes the only
            // one and plays at once in SayNext.
            Stop();
        }

        // The walk skips every line of equal or higher priority, so equal priorities keep their
        // arrival order. For the queue 5, 3, 3, 0, a new 3 goes before the 0. An empty queue, or
        // one with nothing lower, appends.
        LinkedListNode<KeyValuePair<int, ZSound>> after = lines.First;
        while (after != null && after.Value.Key >= priority)
        {
            after = after.Next;
        }
        if (after == null)
        {
            lines.AddLast(new KeyValuePair<int, ZSound>(priority, z));
        }
        else
        {
            lines.AddBefore(after, new KeyValuePair<int, ZSound>(priority, z));
        }
        SayNext();
    }

    public void Stop()
    {
        lines.Clear();
        if (source != null && source.isPlaying)
        {
            source.Stop();
        }
    }

    void Update()
    {
        SayNext();
    }

    void SayNext()
    {
        // With no source, which is the case before SetOwner, lines stay queued and nothing plays.
        // The volume is read from the settings for each line, so a change applies from the next
        // line on.
        if (source != null && !source.isPlaying && lines.Count > 0)
        {
            ZSound z = lines.First.Value.Value;
            lines.RemoveFirst();
            source.clip = z.clip;
            // Looping is turned off, so isPlaying turns false when the clip ends and the next
            // Update starts the following line.
            source.loop = false;
            source.volume = Main.reader.quickSettings.soundVolume;
            source.Play();
        }
    }
}
