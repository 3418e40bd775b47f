/*
 * Rebinds an Animator when this component is enabled and/or disabled, as set by the two flags.
 * Apply does nothing while target is reported destroyed, and falls back to an Animator on this
 * game object when target unwraps to null.
 */
using UnityEngine;

/// <summary>
/// Rebind an animator on MonoBehaviour enable/disable.
/// </summary>
[AddComponentMenu("Uber/Anim/AnimResetOnEnable")]
public class AnimResetOnEnable : MonoBehaviour
{
	public Animator target;
	
	[Tooltip("Run/clear the trigger when this game object is enabled.")]
	public bool whenEnabled = true;
	
	[Tooltip("Run/clear the trigger when this game object is disabled.")]
	public bool whenDisabled = false;

	private void OnEnable()
	{
		if (whenEnabled)
			Apply();
	}
	
	private void OnDisable()
	{
		if (whenDisabled)
			Apply();
	}

	private void Apply()
	{
		if (!target.IsDestroyed())
		{
			var animator = target.Unwrap() ?? GetComponent<Animator>();
			animator.Rebind();
		}
	}
}
