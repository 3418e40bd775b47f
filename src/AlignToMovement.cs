/*
 * Turns the output transform to face the way the input transform moved since the last LateUpdate,
 * after subtracting any movement of the parent found through rootParent, so carrying the whole rig
 * does not count as motion. OnEnable resolves input and output, falling back to this transform,
 * and saves the default local rotation. With localUp the output only yaws about that rotation's up
 * axis, blending by speed; otherwise it uses LookAt, or resets on idle.
 */
using UnityEngine;

[AddComponentMenu("Uber/Dynamics/AlignToMovement")]
public class AlignToMovement : MonoBehaviour
{
	public Transform input;
	public Transform output;
	[Tooltip("Speed below which the movement will be considered idle")]
	public float idleSpeed = 0.005f;
	[Tooltip("When set, the movement will be reset to the default rotation on idle")]
	public bool resetOnIdle;
	public bool localUp = false;
	[Tooltip("Parent transform to use as the basis for movement.")]
	public Label rootParent;

	/// <summary>
	/// Cleared on disable, so the first frame after enabling only records positions instead of
	/// measuring a jump from stale ones.
	/// </summary>
	private bool _hasData;
	private Vector3 _lastPos;
	private Quaternion _defaultRotation;
	private Vector3 _lastRootPos;
	private Transform _root;

	private void OnEnable()
	{
		output = output.Unwrap() ?? transform;
		input = input.Unwrap() ?? transform;

		_defaultRotation = output.localRotation;

		_root = Pin.FindParent(gameObject, rootParent)?.transform;
	}

	private void OnDisable() {
		_hasData = false;
		if (resetOnIdle) output.localRotation = _defaultRotation;
	}

	private void LateUpdate() {
		Vector3 pos = input.position;
		Vector3 rootPos = _root.Unwrap()?.transform.position ?? Vector3.zero;
		if (_hasData) {
			// root pos compensation
			Vector3 rootMove = rootPos - _lastRootPos;
			// Input moving (1,0,0) while the root also moves (1,0,0) gives zero movement.
			Vector3 movement = pos - _lastPos - rootMove;
			if (localUp) {
				float movementMag = movement.magnitude;
				if (movementMag != 0) { // If no movement, just do nothing; thrashing wheel prevention
					Vector3 forward = _defaultRotation.Forward();
					Vector3 right = _defaultRotation.Right();

					float idle = 0;
					float curAngle = Quaternion.Angle(output.localRotation, _defaultRotation);

					Vector3 localMoveDir = Quaternion.Inverse(_defaultRotation) * (output.parent?.InverseTransformDirection(movement) ?? movement);
					// Yaw in degrees comes from the move direction's right and forward parts in
					// the default frame; below 0.001 the target is 0.
					float targAngle = (movementMag >= 0.001f) ? Mathf.Rad2Deg * Mathf.Atan2(right.Dot(localMoveDir), forward.Dot(localMoveDir)) : 0;

					// The weight ramps from 0 at a speed of 0.001 to 1 at idleSpeed: with
					// idleSpeed 0.005 and a move of 0.003, a = 0.002 / 0.004 = 0.5.
					float a = Mathf.Max(movementMag - 0.001f, 0) / (idleSpeed - 0.001f);
					float alignMov = Mathf.LerpAngle(curAngle, targAngle, a);
					// Below idleSpeed the angle is pulled toward zero, the default heading, using
					// a + 0.5 as the weight.
					float angle = (movementMag > idleSpeed)
						? alignMov
						: Mathf.LerpAngle(idle, alignMov, a + 0.5f);
					output.localRotation = _defaultRotation * Quaternion.AngleAxis(angle, Vector3.up);
				}
			} else {
				// In moving state
				if (movement.sqrMagnitude >= idleSpeed * idleSpeed) {
					output.LookAt(pos + movement);
				}
				else if (resetOnIdle) {
					// We're in idle state
					output.localRotation = _defaultRotation;
				}
			}
		}
		_lastPos = pos;
		_lastRootPos = rootPos;
		_hasData = true;
	}
}
