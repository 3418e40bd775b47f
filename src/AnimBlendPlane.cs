using UnityEngine;

/// <summary>
/// Blend a directional animation against a player-aligned plane.
/// </summary>
[AddComponentMenu("Uber/Anim/AnimBlendPlane")]
public class AnimBlendPlane : MonoBehaviour
{
    /// <summary>
    /// Forward & Right upon which to project the input.
    /// </summary>
    [Tooltip("Forward & Right upon which to project the input.")]
    public Transform plane;
    
    /// <summary>
    /// Forward vector to use for comparison against the axis.
    /// </summary>
    [Tooltip("Forward vector to use for comparison against the axis.")]
    public Transform input;
    
    /// <summary>
    /// Animator to use for output.
    /// </summary>
    [Tooltip("Animator to use for output.")]
    public Animator animator;
    
    /// <summary>
    /// Forward parameter in the animation controller.
    /// </summary>
    [Tooltip("Forward parameter in the animation controller.")]
    public string forwardParameter;
    
    /// <summary>
    /// Right parameter in the animation controller.
    /// </summary>
    [Tooltip("Right parameter in the animation controller.")]
    public string rightParameter;

    /// <summary>
    /// Project the forward direction onto the plane.
    /// </summary>
    [Tooltip("Project the forward direction onto the plane.")]
    public bool normalize = true;

    private int _forwardParameterHash;
    private int _rightParameterHash;
    
    private void OnEnable()
    {
        _forwardParameterHash = Animator.StringToHash(forwardParameter);
        _rightParameterHash = Animator.StringToHash(rightParameter);
        // Running once on enable gives the animator values on the enabling frame.
        Update();
    }

    private void Update()
    {
        var vInput = input.forward;
        
        if (normalize)
            vInput = (vInput - Vector3.Dot(plane.up, vInput) * plane.up).normalized;

        // Without normalize, a tilted input gives forward and right whose squares sum to less than
        // 1.
        var forward = Vector3.Dot(plane.forward, vInput);
        var right = Vector3.Dot(plane.right, vInput);
        
        animator.SetFloat(_forwardParameterHash, forward);
        animator.SetFloat(_rightParameterHash, right);
    }
}
