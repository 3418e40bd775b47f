using UnityEngine;

/// <summary>
/// Turns output on while movement points within forwardThreshold degrees of where forwardSource
/// faces. The threshold is the full cone width, so each side gets half.
/// </summary>
[AddComponentMenu("Uber/Sensor/ForwardMovementSensor")]
public class ForwardMovementSensor : MonoBehaviour, ISerializationCallbackReceiver {
  // The direction you're facing.
  public Transform forwardSource;
  // The direction you're walking looking at.
  public Transform movementSource;
  // The output.
  public GameObject output;
  // The forward threshold angle in degrees.
  public float forwardThreshold = 10;
  // Skip updates when not moving.
  [Tooltip("Skips processing while no movement has occurred.")]
  public bool filterIdle = true;

  float _cookedForwardThreshold;
  bool _hasData;
  Vector3 _lastForward;
  Vector3 _lastPos;
  float _lastTime;
  float _facing;

  // Note: if the enclosing GameObject is disabled, then this will not run.
  // This makes sense, since there is no movement  in that case.
  void OnEnable() {
    _lastTime = Time.time;
  }

  void OnDisable() {
    _hasData = false;
  }

  void Update() {
    // Unassigned or destroyed sources fall back to this object's own transform.
    forwardSource = forwardSource.Unwrap() ?? transform;
    movementSource = movementSource.Unwrap() ?? transform;

    // Get data.
    Vector3 p = movementSource.position;
    Vector3 f = forwardSource.forward;

    if (_hasData) {
      float now = Time.time;
      // dt is measured from the last frame that updated the output. With filterIdle, a pause
      // stretches dt across the idle frames, so the first move after it reads slower, but its
      // direction is unaffected.
      float dt = now - _lastTime;

      // Note that _lastPos is updated after the velocity calc. One drawback
      // of this approach is that we don't detect forward movement through
      // rotation.
      // While time stands still (dt 0) there is no velocity to read.
      Vector3 velocity = dt > 0 ? (p - _lastPos) / dt : Vector3.zero;

      // A zero velocity has no direction. With filterIdle set, the output keeps its last value
      // instead of being recomputed.
      if (!filterIdle || velocity != Vector3.zero) {
        // Determine whether we're looking forward, and fire an event if so.
        _facing = Vector3.Dot(f, velocity.normalized);
        bool onValue = (_facing > _cookedForwardThreshold);
        output.SetActive(onValue, this);
        _lastTime = now;
      }
    } else {
      // Do nothing at first since there is no past data.
      output.SetActive(false, this);
    }

    // Save away
    _lastForward = f;
    _lastPos = p;
    _hasData = true;
  }

  void ISerializationCallbackReceiver.OnBeforeSerialize() {
    // ignore.
  }

  void ISerializationCallbackReceiver.OnAfterDeserialize() {
    // The threshold is stored as a cosine so it can be compared directly with the dot product. For
    // example, 10 degrees gives a half angle of 5 degrees and cos(5 degrees) ≈ 0.996. The half
    // angle is clamped to 0..180, so the full cone goes up to 360 degrees.
    float halfAngleRadians = Mathf.Clamp(forwardThreshold / 2f, 0f, 180f) * Mathf.Deg2Rad;
    _cookedForwardThreshold = Mathf.Cos(halfAngleRadians);
  }
}
