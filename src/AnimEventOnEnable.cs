using UnityEngine;

/// <summary>
/// Play the animator's trigger or clear the trigger when enabled/disabled.
/// </summary>
[AddComponentMenu("Uber/Anim/AnimEventOnEnable")]
public class AnimEventOnEnable : AnimEventBehaviour
{
    /// <summary>
    /// Run/clear the trigger when this game object is enabled.
    /// </summary>
    [Tooltip("Run/clear the trigger when this game object is enabled.")]
    public bool whenEnabled = true;
    
    /// <summary>
    /// Run/clear the trigger when this game object is disabled.
    /// </summary>
    [Tooltip("Run/clear the trigger when this game object is disabled.")]
    public bool whenDisabled = false;

    /// <summary>
    /// Clear the trigger instead of setting it.
    /// </summary>
    [Tooltip("Clear the trigger instead of setting it.  (Resets all triggers when using a random trigger.)")]
    public bool clear;

    private void OnEnable()
    {
        if (whenEnabled)
            Execute();
    }

    private void OnDisable()
    {
        if (whenDisabled)
            Execute();
    }

    private void Execute()
    {
        // clear resets the triggers instead of firing one.
        if (clear)
            ClearTriggers();
        else
            PlayTrigger();
    }
}
