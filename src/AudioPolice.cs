/*
 * Rations sound playback: a caller asks RequestAudio for a license before playing, and at most
 * limit sources hold one at once, each lapsing cooldown seconds after its last request or when its
 * GameObject is destroyed. Update prunes lapsed licenses and feeds the share of used slots to the
 * rumble emitter, and while banAll is set every request is refused.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using System.Linq;

public class SourceLicense
{
    public GameObject source;
    public float time;
    public float priority;

    public SourceLicense(GameObject source, float time, float priority)
    {
        this.source = source;
        this.time = time;
        this.priority = priority;
    }
}

public class AudioPolice : CalreFen.Simpleton<AudioPolice>
{
    public int limit;
    public float cooldown;
    public StudioEventEmitter rumbleEmitter;
    public bool banAll;

    private List<SourceLicense> sourceLicenses = new List<SourceLicense>();

    private void Update()
    {
        // Walking backwards lets RemoveAt drop an entry without skipping the one after it.
        for (int i = sourceLicenses.Count - 1; i >= 0; i--)
        {
            if (sourceLicenses[i].source == null || Time.time - sourceLicenses[i].time >= cooldown)
            {
                sourceLicenses.RemoveAt(i);
            }
        }

        // With limit 8 and 6 live licenses the "Rumble" parameter is 0.75.
        rumbleEmitter.SetParameter("Rumble", (float)sourceLicenses.Count / limit);
    }

    public bool RequestAudio(GameObject source, float priority = 0f)
    {
        if (banAll)
        {
            return false;
        }

        // A source that already holds a license only has its timer renewed, so it never fills two
        // slots.
        if (sourceLicenses.Any(sl => sl.source == source))
        {
            sourceLicenses.First(sl => sl.source == source).time = Time.time;
            return true;
        }

        if (sourceLicenses.Count < limit)
        {
            sourceLicenses.Add(new SourceLicense(source, Time.time, priority));
            return true;
        }
        else if (sourceLicenses.Any(sl => sl.priority < priority))
        {
            Debug.Log("GAVE PRIORITY");
            // When full, the first license with strictly lower priority is evicted; equal priority
            // never displaces, so a priority-0 request fails once all slots hold priority 0.
            sourceLicenses.Remove(sourceLicenses.First(sl => sl.priority < priority));
            sourceLicenses.Add(new SourceLicense(source, Time.time, priority));
            return true;
        }

        return false;
    }
}
