using UnityEngine;

[AddComponentMenu("Uber/Sensor/VelocityTracker")]
public class VelocityTracker : MonoBehaviour {
  public Vector3 velocity;

  private Vector3 _lastPos;
  private float _lastTime;

  void Start() {
    _lastPos = transform.position;
    _lastTime = Time.time;
  }

  /// <summary>
  /// Velocity is only recomputed on frames where the object moved. When it stops, the field keeps
  /// the last nonzero value. Over a stall, the time span includes the frames spent standing still;
  /// a move while time stands still waits for time to pass.
  /// </summary>
  void Update() {
    var currentPos = transform.position;
    if (currentPos != _lastPos && Time.time > _lastTime) {
      velocity = (currentPos - _lastPos) / (Time.time - _lastTime);
      _lastPos = currentPos;
      _lastTime = Time.time;
    }
  }
}
