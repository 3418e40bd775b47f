/*
 * Scales an animator so that a clip nativeTime seconds long plays over the time returned by
 * Conductor.RoundTimeToBeat. The rate is recomputed on each tempo-change notification and written
 * into animator.speed or a named float parameter.
 */
using UnityEngine;

[AddComponentMenu("Lanritro/Conductor/AnimSyncToBeat")]
public class AnimSyncToBeat : MonoBehaviour, Conductor.IWatcher 
{
    public float nativeTime = 1f;
    public Animator animator;
    [Tooltip("Float parameter to push the speed into instead of the entire animator.")]
    public string parameter;

    void OnEnable() {
        Nexus.Get<Conductor>().WatchOnChangeTempo(this, this);
    }

    void OnDisable() { 
        Nexus.If<Conductor>()?.CancelOnChangeTempo(this);
    }

    void UpdateTempo()
    {
        // When no animator is assigned, it is looked up once on this object; if there is none,
        // nothing is written.
        if (animator == null) animator = GetComponent<Animator>();
        if (animator != null) {
            // Speed is the native length divided by the rounded length; for example, 0.9 s rounded
            // to 1.0 s gives 0.9. nativeTime must not round to zero.
            float speed = Conductor.isPlaying ? 
                nativeTime / Conductor.RoundTimeToBeat(nativeTime) : 1.0f;
            // A non-empty parameter receives the rate, and animator.speed is then left untouched.
            if (!string.IsNullOrEmpty(parameter)) animator.SetFloat(parameter, speed);
            else animator.speed = speed;
        }
    }

    void Conductor.IWatcher.ChangeTempo() {
        UpdateTempo();
    }
    
    void Conductor.IWatcher.Beat(object token) { }
    void Conductor.IWatcher.Reset() { }

    void Conductor.IWatcher.Bar(object token) { }

    void Conductor.IWatcher.UserCue(string cue, object token) { }
}
