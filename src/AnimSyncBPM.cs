/*
 * Keeps an animator's playback rate matched to the Conductor's tempo. On each tempo-change
 * notification it writes the rate into either animator.speed or a named float parameter.
 */
using UnityEngine;

[AddComponentMenu("Lanritro/Conductor/AnimSyncBPM")]
public class AnimSyncBPM : MonoBehaviour, Conductor.IWatcher 
{
    public float nativeBPM = 100f;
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
        // When no animator is assigned, the Animator on this object is used; if there is none, the
        // update does nothing.
        if (animator == null) animator = GetComponent<Animator>();
        if (animator != null) {
            // Ratio of the current tempo to the authored tempo; for example, 120 BPM against a
            // nativeBPM of 100 gives 1.2. When the Conductor is not playing, the rate falls back
            // to 1.
            float speed = Conductor.isPlaying ? 
			Conductor.beatsPerMinute / nativeBPM : 1.0f;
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
