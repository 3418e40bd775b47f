using UnityEngine;

/// <summary>
/// Turns output on while source moves faster than speedThreshold units per second.
/// </summary>
[AddComponentMenu("Uber/Sensor/SpeedSensor")]
public class SpeedSensor : MonoBehaviour {
  // The thing to measure the speed of.
  public Transform source;
  // The output.
  public GameObject output;
  // What's the speed threshold for the output?
  public float speedThreshold = 0.3f;
  // Skip updates when not moving.
  [Tooltip("Skips processing while no movement has occurred.")]
  public bool filterIdle = true;

  bool hasData;
  Vector3 lastForward;
  Vector3 lastPos;
  float lastTime;
  float speed;

  // Note: if the enclosing GameObject is disabled, then this will not run.
  // This makes sense, since there is no movement  in that case.
  void OnEnable() {
    lastTime = Time.time;
  }

  void OnDisable() {
    hasData = false;
  }

  void Update() {
    source = source.Unwrap() ?? transform;

    // Get data.
    Vector3 p = source.position;
    Vector3 f = source.forward;

    if (hasData) {
      float now = Time.time;
      // lastTime only advances when the output is evaluated. With filterIdle, the idle frames
      // therefore stretch dt, and the first move after a pause reads as slower.
      float dt = now - lastTime;

      // Note that lastPos is updated after the velocity calc. One drawback
      // of this approach is that we don't detect forward movement through
      // rotation.
      Vector3 velocity = (p - lastPos) / dt;

      // A zero displacement leaves the output as it was when filterIdle is set, instead of
      // reporting speed 0.
      if (!filterIdle || velocity != Vector3.zero) {
        speed = velocity.magnitude;
        bool onValue = speed > speedThreshold;
        output.SetActive(onValue, this);
        lastTime = now;
      }
    } else {
      // Do nothing at first since there is no past data.
      output.SetActive(false, this);
    }

    // Save away
    lastForward = f;
    lastPos = p;
    hasData = true;
  }
}
