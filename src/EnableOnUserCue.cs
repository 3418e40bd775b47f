/*
 * Activates a target when the Conductor raises the named user cue, or deactivates it when invert
 * is set; it registers with the repeat flag on enable. With flash the target is set and reverted
 * at once.
 */
using UnityEngine;

[AddComponentMenu("Uber/Conductor/EnableOnUserCue")]
public class EnableOnUserCue : MonoBehaviour, Conductor.IWatcher
{
    public bool invert = false;
    public bool repeat = false;
    public bool flash = false;
    public string cue = null;
    public GameObject target;

    void OnEnable()
    {
        Nexus.Get<Conductor>().WatchOnUserCue(this, this, cue, repeat);
    }

    void OnDisable()
    {
        // Cancellation is only requested for a non-empty cue.
        if (!string.IsNullOrEmpty(cue))
            Nexus.If<Conductor>()?.CancelOnUserCue(this, cue);
    }

    void Conductor.IWatcher.UserCue(string cue, object token)
    {
        if (target != null)
        {
            target.SetActive(!invert, this);
            if (flash)
                target.SetActive(invert, this);
        }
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
