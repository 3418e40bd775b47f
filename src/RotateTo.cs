using UnityEngine;

[AddComponentMenu("Uber/Dynamics/RotateTo")]
public class RotateTo : MonoBehaviour
{
	[Tooltip("The object to rotate.  (None = self)")]
	public Transform target;

	[Tooltip("Where it's supposed to be facing.  (None = self)")]
	public Transform facing;

	public float duration;
	[Tooltip("Animation curve, in normalized (0-1) duration")]
	public AnimationCurve curve;

	private bool _once = false;
	private float _enableTime;
	private Quaternion _from;
	private Quaternion _to;

	private void OnEnable() {
		// Both rotations are captured in world space at enable; while duration is above 0, later
		// movement of facing is not followed.
		_from = (target.Unwrap() ?? transform).rotation;
		_to = (facing.Unwrap() ?? transform).rotation;
		_enableTime = Time.time;
		if (duration == 0) {
			_once = false; // Let it check again so facing can come into view first - otherwise we'd be baking the facing the target had last time it was destroyed, and we want facing when it comes back.
			Update();
		}
	}

	private void Update()
	{
		if (_once)
			return;

		Transform t = target.Unwrap() ?? transform;
		// Past the end x stays at 1, so the final rotation is held; _once is set only in the
		// zero-duration branch.
		if (duration > 0) {
			float time = Time.time;
			// x runs 0 to 1 over the duration and clamps; duration 2 with 0.5 s elapsed gives 0.25
			// before the curve.
			float x = Mathf.InverseLerp(_enableTime, _enableTime + duration, time);
			if (curve != null)
				x = curve.Evaluate(x);
			t.rotation = Quaternion.Slerp(_from, _to, x);
		}
		else {
			// Zero duration snaps to facing's current rotation once.
			t.rotation = (facing.Unwrap() ?? transform).rotation;
			_once = true;
		}
	}
}
