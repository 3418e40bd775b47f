/*
 * Keeps a target active only within a time window around a beat counted from enable time. Two
 * one-shot watches on the same beat, offset by minus and plus window seconds and told apart by the
 * static tokens, turn the target on and then off. _on records whether this component last turned
 * the target on.
 */
using UnityEngine;

[AddComponentMenu("Uber/Conductor/EnableOnBeatWindow")]
public class EnableOnBeatWindow : MonoBehaviour, Conductor.IWatcher
{
    static object startWindowToken = new object();
    static object endWindowToken = new object();

    [Tooltip("Beat relative to enable time.")]
    public float beat = 1f;
    [Tooltip("Window in seconds +/- around beat.")]
    public float window = 0.25f;
    [Tooltip("Turn off the target if disabled during the beat window")]
    public bool cleanup = true;

    public GameObject target;
    private bool _on;

    void OnEnable()
    {
        var conductor = Nexus.Get<Conductor>();
        // When WatchOnBeat returns false the target is set at once instead, on for the start and
        // off for the end, so if both calls fail the target ends up off.
        if (!conductor.WatchOnBeat(this, this, Conductor.currentBeat + beat, -window, startWindowToken))
            target.Unwrap()?.SetActive(_on = true, this);
        if (!conductor.WatchOnBeat(this, this, Conductor.currentBeat + beat, +window, endWindowToken))
            target.Unwrap()?.SetActive(_on = false, this);
    }

    void OnDisable()
    {
        Nexus.If<Conductor>()?.CancelOnBeat(this);
        // With cleanup, only a target this component turned on is turned off, so others are left
        // alone.
        if (cleanup && _on)
            target.Unwrap()?.SetActive(false, this);
    }

    void Conductor.IWatcher.Beat(object token)
    {
        // Any token other than the start token, including the end token, turns the target off.
        _on = token == startWindowToken;
        target.Unwrap()?.SetActive(_on, this);
    }

    /// <summary>
    /// After a Conductor reset the window is rebuilt from the new current beat.
    /// </summary>
    void Conductor.IWatcher.Reset()
    {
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
