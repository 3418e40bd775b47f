/*
 * Posts a Wwise sound event when the Conductor raises the named user cue, registering on enable
 * and cancelling on disable.
 */
using UnityEngine;

[AddComponentMenu("Uber/Conductor/SoundEventOnUserCue")]
public class SoundEventOnUserCue : MonoBehaviour, Conductor.IWatcher
{
    public string cue;
    public string @event;
    public bool repeat = false;

    void OnEnable()
    {
        Nexus.Get<Conductor>().WatchOnUserCue(this, this, cue, repeat);
    }

    void OnDisable()
    {
        if (!string.IsNullOrEmpty(cue))
            Nexus.If<Conductor>()?.CancelOnUserCue(this, cue);
    }

    void Conductor.IWatcher.UserCue(string cue, object token)
    {
        // The event name is passed straight to the sound engine, with this GameObject as the
        // emitter.
        AkSoundEngine.PostEvent(@event, gameObject);
    }

    void Conductor.IWatcher.Beat(object token)
    {
    }

    void Conductor.IWatcher.Bar(object token)
    {
    }

    void Conductor.IWatcher.Reset()
    {
    }

    void Conductor.IWatcher.ChangeTempo()
    {
    }
}
