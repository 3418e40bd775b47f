/*
 * Calls PlayTrigger when the Conductor reports the named user cue, registering through
 * WatchOnUserCue on enable and passing repeat on to it.
 */
using UnityEngine;

[AddComponentMenu("Lanritro/Conductor/AnimEventOnUserCue")]
public class AnimEventOnUserCue : AnimEventBehaviour, Conductor.IWatcher 
{
    public bool repeat;
    public string cue;
    void OnEnable() {
        Nexus.Get<Conductor>().WatchOnUserCue(this, this, cue, repeat);
    }

    void OnDisable() {
        // Cancellation is keyed by cue, so it is skipped when cue is null or empty.
        if (!string.IsNullOrEmpty(cue))
            Nexus.If<Conductor>()?.CancelOnUserCue(this, cue);
    }

    void Conductor.IWatcher.UserCue(string cue, object token) {
        PlayTrigger();
    }

    void Conductor.IWatcher.Beat(object token) {}

    void Conductor.IWatcher.Bar(object token) {}

    void Conductor.IWatcher.Reset() { }
    void Conductor.IWatcher.ChangeTempo() { }
}
