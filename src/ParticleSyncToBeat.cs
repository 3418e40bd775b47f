/*
 * On each tempo change, adjusts a particle system's playback speed so particle start lifetime
 * lasts the time Conductor.RoundTimeToBeat rounds it to.
 */
using UnityEngine;

[AddComponentMenu("Uber/Conductor/ParticleSyncToBeat")]
public class ParticleSyncToBeat : MonoBehaviour, Conductor.IWatcher
{
    public ParticleSystem system;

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
        if (system == null)
            system = GetComponent<ParticleSystem>();
        if (system != null)
        {
            var lifetime = system.startLifetime;
            // If a 1.8 s lifetime rounds to 2 s, the speed becomes 0.9, and particles then live 2
            // s of real time.
            system.playbackSpeed = lifetime / Conductor.RoundTimeToBeat(lifetime);
        }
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
