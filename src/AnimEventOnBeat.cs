/*
 * Calls the inherited PlayTrigger each time the Conductor reports a beat, and registers with the
 * Conductor while the component is enabled. With repeat set it uses the pulse registration;
 * otherwise it makes a one-shot watch and registers again from Reset.
 */
using UnityEngine;

[AddComponentMenu("Lanritro/Conductor/AnimEventOnBeat")]
public class AnimEventOnBeat : AnimEventBehaviour, Conductor.IWatcher
{
    /// <summary>
    /// Picks PulseOnBeat or WatchOnBeat in OnEnable, and OnDisable reads the same flag to cancel
    /// the matching registration.
    /// </summary>
    public bool repeat = true;
    public float beatOffset = 1.0f;
    public float timeOffset = 0.0f;

    void OnEnable() {
        if (repeat)
            Nexus.Get<Conductor>().PulseOnBeat(this, this, beatOffset, timeOffset, null);
        else
            Nexus.Get<Conductor>().WatchOnBeat(this, this, beatOffset, timeOffset, null);
    }

    void OnDisable() {
        if (repeat)
            Nexus.If<Conductor>()?.CancelPulseOnBeat(this);
        else
            Nexus.If<Conductor>()?.CancelOnBeat(this);
    }

    void Conductor.IWatcher.Beat(object token) {
        PlayTrigger();
    }

    void Conductor.IWatcher.Reset() {
        // Only one-shot mode re-arms on Reset; a pulse registration is left as it is.
        if (!repeat) OnEnable();
    }

    void Conductor.IWatcher.Bar(object token) {}

    void Conductor.IWatcher.UserCue(string cue, object token) {}
    void Conductor.IWatcher.ChangeTempo() { }
}
