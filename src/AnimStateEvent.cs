/*
 * Switches a Label's pinned objects once a set number of seconds into an animator state has
 * passed. OnStateEnter resets the remembered value, and OnStateUpdate applies a change only when
 * the computed value differs from it. OnStateExit restores the value from before the time when
 * cleanup is on.
 */
using UnityEngine;

[AddComponentMenu("Lanritro/Anim/AnimStateEvent")]
public class AnimStateEvent : StateMachineBehaviour
{
    [Tooltip("Time in seconds from the beginning of the state.")]
    public float time = 0.5f;
    [Tooltip("Label in animator hierarchy to find for enable/disable")]
    public Label output;
    [Tooltip("Reverse output enable state.")]
    public bool invert = false;
    [Tooltip("Turn the output off when before the given time.")]
    public bool cleanup = true;
    [Tooltip("Immediately turn the output back off.")]
    public bool flash = false;
    [Tooltip("Search for the output globally instead of as a child of the animator.")]
    public bool global = false;
    public bool warnOnMissing = true;

    /// <summary>
    /// Last value applied, with invert already taken into account; it starts at invert, so nothing
    /// is applied before the time is reached.
    /// </summary>
    bool _wasOn;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _wasOn = invert;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Elapsed seconds are length times normalizedTime times animator speed; for example,
        // length 2, normalizedTime 0.3 and speed 1 give 0.6, which passes the default 0.5.
        var isOn = stateInfo.length * stateInfo.normalizedTime * animator.speed >= time;
        // Without cleanup, the value from before the time is never applied.
        if (!cleanup && !isOn) return;

        if (invert) isOn = !isOn;
        if (!isOn.Equals(_wasOn))
        {
            _wasOn = isOn;
            if (!ApplyState(animator, isOn, flash))
            {
                if (warnOnMissing)
                {
                    Debug.LogWarning($"AnimStateEnabler {name} did not find label {output?.name} for turning {(isOn ? "on" : "off")}", this);
                }
            }
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (cleanup && !flash && !_wasOn.Equals(invert)) ApplyState(animator, invert, false);
    }

    private bool ApplyState(Animator animator, bool on, bool flash)
    {
        var found = false;
        var pins = global ? Pin.Find(output) : Pin.Find(output, animator.gameObject);
        foreach (var pin in pins)
        {
            pin.gameObject.SetActive(on, animator);
            found = true;
        }
        if (found && flash)
        {
            // Flash reverses every object in a second pass, so each one is switched and switched
            // back in the same call.
            foreach (var pin in pins) pin.gameObject.SetActive(!on, animator);
        }
        return found;
    }
}
