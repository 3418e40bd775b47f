using UnityEngine;

/// <summary>
/// Toggle a parameter in an Animator when this game object is enabled.
/// </summary>
[AddComponentMenu("Uber/Anim/AnimBoolOnEnable")]
public class AnimBoolOnEnable : MonoBehaviour
{
    /// <summary>
    /// Enable the bool when this game object is enabled.
    /// </summary>
    [Tooltip("Enable the bool when this game object is enabled.")]
    public bool whenEnabled = true;
    
    /// <summary>
    /// Disable the bool when this game object is disabled.
    /// </summary>
    [Tooltip("Disable the bool when this game object is disabled.")]
    public bool whenDisabled = false;

    /// <summary>
    /// Animation bool parameter.
    /// </summary>
    public string parameter;
    
    /// <summary>
    /// Animator to modify
    /// </summary>
    public Animator animator;

    private int? _parameterHash;

    /// <summary>
    /// Disable on enable and enable on disable.
    /// </summary>
    [Tooltip("Disable on enable and enable on disable.")]
    public bool invert;

    private void OnEnable()
    {
        // With invert set, enabling writes false instead of true.
        if (whenEnabled)
            SetParameter(!invert);
    }

    private void OnDisable()
    {
        // Disabling writes false, or true when inverted.
        if (whenDisabled)
            SetParameter(invert);
    }

    /// <summary>
    /// Set the hash
    /// </summary>
    protected void SetParameter(bool val)
    {
        var hash = ChooseParameter();
        if (hash != null)
            animator.SetBool(hash.Value, val);
    }
    
    /// <summary>
    /// Choose the Animator parameter.
    /// </summary>
    private int? ChooseParameter()
    {
        // This falls back to this object's Animator. With neither, nothing is set.
        animator = animator.Unwrap() ?? GetComponent<Animator>();
        if (animator == null) return null;

        if (!string.IsNullOrEmpty(this.parameter))
        {
            // The hash is cached on first use, so a later change to parameter keeps the old hash.
            return _parameterHash ?? (_parameterHash = Animator.StringToHash(this.parameter));
        }

        return null;
    }
}
