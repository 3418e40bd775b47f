/*
 * Turns this transform toward the target every frame.
 */
using UnityEngine;

[AddComponentMenu("Uber/Dynamics/LookAt")]
public class LookAt : MonoBehaviour
{
	public Transform target;

	private void Update() {
		transform.LookAt(target);
	}
}
