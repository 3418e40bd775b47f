/*
 * Activates a target GameObject on Conductor beats, or deactivates it when invert is set. In
 * repeat mode it registers a pulse using beatOffset as the frequency; otherwise it watches a
 * single beat, either absolute or offset from the current beat when relative is set. Flash sets
 * the target and sets it back at once, so only the transition fires.
 */
using UnityEngine;

[AddComponentMenu("Uber/Conductor/EnableOnBeat")]
public class EnableOnBeat : MonoBehaviour, Conductor.IWatcher
{
    public bool invert = false;
    public bool repeat = true;
    public bool relative = false;
    public bool flash = false;

    [Tooltip("In repeat mode, the beat frequency to use.  In non-relative mode, the absolute beat, otherwise a beat offset relative to the enable time.")]
    public float beatOffset = 1f;
    public float timeOffset = 0f;
    public GameObject target;

    void OnEnable()
    {
        if (repeat)
            Nexus.Get<Conductor>().PulseOnBeat(this, this, beatOffset, timeOffset, null);
        else
        {
            // Example: relative with beatOffset 2 at current beat 5.5 fires at beat 7.5.
            var  beat = beatOffset;
            if (relative)
                beat += Conductor.currentBeat;
            Nexus.Get<Conductor>().WatchOnBeat(this, this, beat, timeOffset, null);
        }
    }

    void OnDisable()
    {
        if (repeat)
            Nexus.If<Conductor>()?.CancelPulseOnBeat(this);
        else
            Nexus.If<Conductor>()?.CancelOnBeat(this);
    }

    void Conductor.IWatcher.Beat(object token)
    {
        if (target != null)
        {
            target.SetActive(!invert, this);
            if (flash)
            {
                target.SetActive(invert, this);
            }
        }
    }

    /// <summary>
    /// After a Conductor reset a one-shot watch is registered again, so a relative beat is
    /// recomputed from the new current beat; pulses are left alone.
    /// </summary>
    void Conductor.IWatcher.Reset()
    {
        if (!repeat)
            OnEnable();
    }

    void Conductor.IWatcher.Bar(object token)
    {
    }

    void Conductor.IWatcher.UserCue(string cue, object token)
    {
    }

    void Conductor.IWatcher.ChangeTempo()
    {
    }
}
