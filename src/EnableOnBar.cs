/*
 * Sets a target's active state on a bar offset from the conductor. Enabling registers either a
 * repeating pulse or a single watch, depending on repeat, and disabling cancels with the matching
 * call. Each Bar callback activates the target, or deactivates it when invert is set.
 */
using UnityEngine;

/**
 * Controls the target on bars.
 */
[AddComponentMenu("Uber/Conductor/EnableOnBar")]
public class EnableOnBar : MonoBehaviour, Conductor.IWatcher
{
    public GameObject target;
    public bool invert = false;
    public bool repeat = true;

    /// <summary>
    /// Passed as the bar offset to PulseOnBar or WatchOnBar, together with timeOffset in seconds.
    /// </summary>
    public float barOffset = 1;

    public float timeOffset = 0;

    void OnEnable()
    {
        if (repeat)
            Nexus.Get<Conductor>().PulseOnBar(this, this, barOffset, timeOffset);
        else
            Nexus.Get<Conductor>().WatchOnBar(this, this, barOffset, timeOffset);
    }

    void OnDisable()
    {
        // Pulses and one-shot watches are cancelled separately, so the cancel has to match the
        // registration.
        if (repeat)
            Nexus.If<Conductor>()?.CancelPulseOnBar(this);
        else
            Nexus.If<Conductor>()?.CancelOnBar(this);
    }

    void Conductor.IWatcher.Bar(object token)
    {
        if (target != null)
            target.SetActive(!invert, this);
    }

    void Conductor.IWatcher.Reset()
    {
        // A conductor reset re-registers a one-shot watch; repeating pulses are not registered
        // again here.
        if (!repeat)
            OnEnable();
    }

    void Conductor.IWatcher.Beat(object token)
    {
    }

    void Conductor.IWatcher.UserCue(string cue, object token)
    {
    }

    void Conductor.IWatcher.ChangeTempo()
    {
    }
}
