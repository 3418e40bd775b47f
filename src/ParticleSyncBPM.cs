/*
 * Scales a particle system's playback speed with the Conductor tempo on each tempo change,
 * relative to the tempo set as nativeBPM.
 */
using UnityEngine;

[AddComponentMenu("Uber/Conductor/ParticleSyncBPM")]
public class ParticleSyncBPM : MonoBehaviour, Conductor.IWatcher
{
    public ParticleSystem system;
    public float nativeBPM = 100f;

    void OnEnable()
    {
        Nexus.Get<Conductor>().WatchOnChangeTempo(this, this);
    }

    void OnDisable()
    {
        Nexus.If<Conductor>()?.CancelOnChangeTempo(this);
    }

    void UpdateTempo()
    {
        // Falls back to a ParticleSystem on this object when none is assigned; without one, tempo
        // changes are ignored.
        if (system == null)
            system = GetComponent<ParticleSystem>();
        // Example: 120 BPM with nativeBPM 100 plays the system at 1.2x speed.
        if (system != null)
            system.playbackSpeed = Conductor.beatsPerMinute / nativeBPM;
    }

    void Conductor.IWatcher.ChangeTempo()
    {
        UpdateTempo();
    }

    void Conductor.IWatcher.Beat(object token)
    {
    }

    void Conductor.IWatcher.Reset()
    {
    }

    void Conductor.IWatcher.Bar(object token)
    {
    }

    void Conductor.IWatcher.UserCue(string cue, object token)
    {
    }
}
