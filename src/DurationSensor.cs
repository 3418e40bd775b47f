using UnityEngine;

/// <summary>
/// Switches output on once the input has stayed on longer than onThreshold seconds, and off once it
/// has stayed off longer than offThreshold. The component disables itself while the output is off
/// and is re-enabled by the probe callback.
/// </summary>
[AddComponentMenu("Uber/Sensor/DurationSensor")]
class DurationSensor : MonoBehaviour, EnableSyncProbe.IWatcher {
  // What to monitor.
  public EnableSyncProbe input = null;
  // Where to write to.
  public GameObject output = null;
  // Number of seconds to deem true.
  [Tooltip("The output will turn on after the input has been enabled for this many seconds.")]
  public float onThreshold = 0.2f;
  [Tooltip("The output will turn off if the input has been off for this many seconds.")]
  public float offThreshold = 0.0f;

  // onTime is the last time the input was seen to be on.
  // offTime is the last time the input was seen to be off.
  //
  // The distinction is included to prevent odd behaviour with initial value and threshold = 0.
  private float? onTime;
  private float? offTime;

  void Start() {
    // A sensor cannot drive its own GameObject, because switching that object off would also stop
    // this component.
    if (output == gameObject) {
      Debug.LogWarning(string.Format(
          "DurationSensor {0} is attempting to output to itself, " +
          "which is not possible.", name), this);
      enabled = false;
    } else {
      input.AddSync(this);
    }
  }

  void OnDisable() {
    // Clearing both times makes Update treat the input as off, so the output is flushed the next
    // time this runs.
    onTime = null;
    offTime = null;
  }

  void OnDestroy() {
    if (input != null) {
      input.RemoveSync(this);
    }
  }

  void Update() {
    // Flush output if somehow input was destructed.
    if (input == null || onTime == null) {
      PushOutput(false);
      return;
    }

    float now = Time.time;
    if (offTime != null) {
      // The input is off, we should check to see if the output should be off.
      float offDuration = now - offTime.Value;
      // The comparison is strict. With offThreshold 0 the output drops on the first frame whose
      // time is later than offTime.
      if (offDuration > offThreshold) {
        PushOutput(false);
      }
    } else if (onTime != null) {
      // The input is on, we should check to see if we should turn on the output.
      float onDuration = now - onTime.Value;
      if (onDuration > onThreshold) {
        PushOutput(true);
      }
    }
  }

  void EnableSyncProbe.IWatcher.ProbeDelta(EnableSyncProbe probe, bool on) {
    float now = Time.time;
    if (on) {
      // Track the most recent input. This is important when there is a toggle
      // from on, off, on very quickly.
      offTime = null;
      if (onTime == null) {
        onTime = now;
        enabled = true;  /* Needed to invoke Update */
      }
    } else if (offTime == null) {
        offTime = now;
    }
  }

  void EnableSyncProbe.IWatcher.ProbeDestroy(EnableSyncProbe probe) {
    // ignore
  }

  private void PushOutput(bool on) {
    if (output != null) {
      output.SetActive(on, this);
    }
    if (!on) {
      enabled = false;  /* No need to invoke Update if we're off */
    }
  }
}
