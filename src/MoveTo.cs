using UnityEngine;

[AddComponentMenu("Uber/Dynamics/MoveTo")]
public class MoveTo : MonoBehaviour
{
	public Transform target;
	public Vector3 newPos = Vector3.zero;
	public bool local = true;
	public bool restore = true;
	[Tooltip("When set, local & newPos are ignored, and the target is moved to the source location")]
	public Transform source;
	public bool sourcePosition = true;
	public bool sourceRotation = true;

	private Vector3 originalPos;
	private Quaternion originalRotation;

	[ContextMenu("Snap")]
	public void Snap()
	{
		// With a source, world position and rotation are copied and saved; otherwise only position
		// changes, local or world by the local flag.
		Transform t = target.Unwrap() ?? transform;
		if (source != null) {
			originalPos = t.position;
			originalRotation = t.rotation;
			t.position = source.position;
			t.rotation = source.rotation;
		}
		else if (local) {
			originalPos = t.localPosition;
			t.localPosition = newPos;
		} else {
			originalPos = t.position;
			t.position = newPos;
		}
	}

	void OnEnable() {
		// Each enable snaps again and overwrites the saved original, so restore returns to the
		// pose held at the latest enable.
		Snap();
	}

	void OnDisable() {
		if (restore && target != null) {
			// Restore takes the same branch as Snap, so source and local should not change while
			// enabled.
			if (source != null) {
				target.position = originalPos;
				target.rotation = originalRotation;
			} else if (local)
				target.localPosition = originalPos;
			else
				target.position = originalPos;
		}
	}
}
