/*
 * Spins the target about its local up axis at speed degrees per second, and on disable restores
 * the rotation saved at enable.
 */
using UnityEngine;

[AddComponentMenu("Uber/Dynamics/Spinner")]
public class Spinner : MonoBehaviour
{
	public float speed;
	public Transform target;

	private Quaternion _startOrient;

	void OnEnable() {
		_startOrient = target.rotation;
	}

	private void OnDisable() {
		target.rotation = _startOrient;
	}

	void Update() {
		target.Rotate(Vector3.up, speed * Time.deltaTime);
	}
}
