/*
 * Sets the target's local scale on enable, and on disable puts the saved original back if restore
 * is set.
 */
using UnityEngine;

[AddComponentMenu("Uber/Dynamics/Scaler")]
public class Scaler : MonoBehaviour
{
	public Transform target;
	public Vector3 newScale = Vector3.one;
	public bool restore = true;
	public bool additive = false;

	private Vector3 originalScale;

	void OnEnable() {
		originalScale = target.localScale;
		// Additive mode adds to the original scale: (1,1,1) plus (0.5,0,0) gives (1.5,1,1).
		if (additive)
			target.localScale = originalScale + newScale;
		else
			target.localScale = newScale;
	}

	void OnDisable() {
		if (restore && target != null)
			target.localScale = originalScale;
	}
}
