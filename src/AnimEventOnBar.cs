/*
 * Calls the inherited PlayTrigger each time the Conductor reports a bar, and registers with the
 * Conductor while the component is enabled. With repeat set it uses the pulse registration;
 * otherwise it makes a one-shot watch and registers again from Reset.
 */
using UnityEngine;

[AddComponentMenu("Lanritro/Conductor/AnimEventOnBar")]
public class AnimEventOnBar : AnimEventBehaviour, Conductor.IWatcher
{
    /// <summary>
    /// Picks PulseOnBar or WatchOnBar in OnEnable, and OnDisable reads the same flag to cancel the
    /// matching registration.
    /// </summary>
    public bool repeat = true;
    public float barOffset = 1;
    public float timeOffset = 0;

    void OnEnable() {
        if (repeat)
            Nexus.Get<Conductor>().PulseOnBar(this, this, barOffset, timeOffset, null);
        else
            Nexus.Get<Conductor>().WatchOnBar(this, this, barOffset, timeOffset, null);
    }

    void OnDisable() {
        if (repeat)
            Nexus.If<Conductor>()?.CancelPulseOnBar(this);
        else
            Nexus.If<Conductor>()?.CancelOnBar(this);
    }

    void Conductor.IWatcher.Bar(object token) {
        PlayTrigger();
    }

    void Conductor.IWatcher.Reset() {
        // Only one-shot mode re-arms on Reset; a pulse registration is left as it is.
        if (!repeat) OnEnable();
    }

    void Conductor.IWatcher.Beat(object token) {}

    void Conductor.IWatcher.UserCue(string cue, object token) {}
    void Conductor.IWatcher.ChangeTempo() { }
}
