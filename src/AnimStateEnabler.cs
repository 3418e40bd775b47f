/*
 * Switches on the objects that Pin finds for a Label when an animator state is entered, and
 * switches them off when the state exits; invert swaps the two. The search is limited to the
 * animator's object unless global is set. A warning is logged when no object matches.
 */
using UnityEngine;

[AddComponentMenu("Lanritro/Anim/AnimStateEnabler")]
public class AnimStateEnabler : StateMachineBehaviour
{
    [Tooltip("Label in animator hierarchy to find for enable/disable")]
    public Label output;
    [Tooltip("Reverses output enable state.")]
    public bool invert = false;
    [Tooltip("Enable output on state enter.")]
    public bool onEnter = true;
    [Tooltip("Disable output on state exit.")]
    public bool onExit = true;
    [Tooltip("Search for the output globally instead of as a child of the animator.")]
    public bool global = false;
    public bool warnOnMissing = true;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (onEnter) Apply(animator, !invert);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Exit applies invert directly: false turns the output off, while true (inverted mode)
        // turns it back on.
        if (onExit) Apply(animator, invert);
    }

    private void Apply(Animator animator, bool on)
    {
        // The search runs again on every call, so objects added after an earlier state change are
        // still found.
        var pins = global ? Pin.Find(output) : Pin.Find(output, animator.gameObject);
        var found = false;
        foreach (var pin in pins)
        {
            pin.gameObject.SetActive(on, animator);
            found = true;
        }
        if (!found)
        {
            if (warnOnMissing)
            {
                Debug.LogWarning($"AnimStateEnabler {name} did not find label {output?.name} for turning {(on ? "on" : "off")}", this);
            }
        }
    }
}
