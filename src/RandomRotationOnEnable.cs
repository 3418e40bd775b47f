/*
 * Gives the target, or this transform when unset, a uniformly random world rotation on each
 * enable.
 */
using UnityEngine;

[AddComponentMenu("Uber/Dynamics/RandomRotationOnEnable")]
public class RandomRotationOnEnable : MonoBehaviour
{
	public Transform target;

	private void OnEnable() {
		target = target.Unwrap() ?? transform;
		target.rotation = Random.rotationUniform;
	}
}
