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
		// With a source, world position and rotation are saved and copied as its flags allow;
		// otherwise only position changes, local or world by the local flag.
		Transform t = target.Unwrap() ?? transform;
		if (source != null) {
			originalPos = t.position;
			originalRotation = t.rotation;
			if (sourcePosition) t.position = source.position;
			if (sourceRotation) t.rotation = source.rotation;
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
		Transform t = target.Unwrap() ?? transform;
		if (restore) {
			// Restore takes the same branch as Snap, so source and local should not change while
			// enabled.
			if (source != null) {
				if (sourcePosition) t.position = originalPos;
				if (sourceRotation) t.rotation = originalRotation;
			} else if (local)
				t.localPosition = originalPos;
			else
				t.position = originalPos;
		}
	}
}
