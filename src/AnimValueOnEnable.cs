/*
 * Writes a float animator parameter when the component is enabled, either replacing its current
 * value or adding to it. When disabled it can restore the earlier value.
 */
using UnityEngine;

[AddComponentMenu("Lanritro/Anim/AnimValueOnEnable")]
public class AnimValueOnEnable : MonoBehaviour
{
    [Tooltip("Parameter to set")]
    public string parameter = "";
    [Tooltip("Value to apply")]
    public float value = 1.0f;
    [Tooltip("Add the value to the parameter")]
    public bool add = false;
    [Tooltip("Reset the parameter to its old value on disable")]
    public bool cleanup = true;
    public Animator animator = null;

    private int _parameterHash;
    private float _oldValue;

    void OnEnable()
    {
        _parameterHash = Animator.StringToHash(parameter);
        // OnDisable restores the value read here, so it must be captured before the write; for
        // example, an old value of 2 with add and value 1 gives 3 now and 2 later.
        _oldValue = animator.GetFloat(_parameterHash);
        var v = value;
        if (add) v += _oldValue;
        animator.SetFloat(_parameterHash, v);
    }

    void OnDisable()
    {
        if (cleanup) animator.Unwrap()?.SetFloat(_parameterHash, _oldValue);
    }

}
