/*
 * Turns this object about a vertical axis to face the main camera, on enable and/or in every
 * LateUpdate.
 */
using UnityEngine;

public class RotateToCamera : MonoBehaviour
{
	public bool whenEnabled = true;
	public bool whenUpdated = false;
	[Tooltip("Rotate around world or local Y axis")]
	public bool localSpace;

	private void OnEnable() {
		if (whenEnabled) {
			Apply();
		}
	}

	private void LateUpdate() {
		if (whenUpdated) {
			Apply();
		}
	}

	private void Apply() {
		if (localSpace) {
			Vector3 pos = transform.InverseTransformPoint(Camera.main.transform.position);
			// Flattening the camera position in local coordinates makes the object yaw only around
			// its own up axis.
			pos.y = 0;
			transform.LookAt(transform.TransformPoint(pos), transform.up);
		}
		else {
			Vector3 pos = Camera.main.transform.position;
			// Using the object's own height keeps the LookAt level in world space.
			pos.y = transform.position.y;
			transform.LookAt(pos, Vector3.up);
		}
	}
}
