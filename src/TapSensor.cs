/*
 * Turns gyro readings from GvrController.Gyro into tap outputs: each axis feeds two mirrored state
 * machines, the negative one given the negated sample, and a machine holds its output on from
 * crossing triggerThreshold until falling back below it.
 */
using UnityEngine;

[AddComponentMenu("Uber/Sensor/TapSensor")]
public class TapSensor : MonoBehaviour {
  // Gyro thresholds to consider the origin, exclusive
  public float posThreshold = 0.5f;
  public float negThreshold = -0.5f;
  // Gyro threshold to consider a tap event, exclusive
  public float triggerThreshold = 2.0f;

  enum AxisState {
    Positive,
    Negative,
    Trigger,
  }

  /// <summary>
  /// Fields default to Positive, so each machine starts armed.
  /// </summary>
  AxisState statePitchNeg;
  AxisState statePitchPos;
  AxisState stateYawNeg;
  AxisState stateYawPos;
  AxisState stateRollNeg;
  AxisState stateRollPos;

  public GameObject outputPitchNeg;
  public GameObject outputPitchPos;
  public GameObject outputYawNeg;
  public GameObject outputYawPos;
  public GameObject outputRollNeg;
  public GameObject outputRollPos;

  void Update() {
    UpdateState(ref statePitchNeg, GvrController.Gyro.x, true, outputPitchNeg);
    UpdateState(ref statePitchPos, GvrController.Gyro.x, false, outputPitchPos);
    UpdateState(ref stateYawNeg, GvrController.Gyro.y, true, outputYawNeg);
    UpdateState(ref stateYawPos, GvrController.Gyro.y, false, outputYawPos);
    UpdateState(ref stateRollNeg, GvrController.Gyro.z, true, outputRollNeg);
    UpdateState(ref stateRollPos, GvrController.Gyro.z, false, outputRollPos);
  }

  void UpdateState(ref AxisState state, float sample, bool negate, GameObject output) {
    if (output == null) {
      return;
    }

    if (negate) {
      sample = -sample;
    }

    // At most two passes, so a state change gets one re-check of the same sample; e.g. in Negative
    // a sample of 3 moves to Positive, then fires Trigger in the same frame.
    for (int i = 0; i < 2; i++) {
      AxisState oldState = state;
      switch (state) {
        case AxisState.Positive:
          if (sample > triggerThreshold) {
            output.SetActive(true, this);
            state = AxisState.Trigger;
          } else if (sample < negThreshold) {
            state = AxisState.Negative;
          }
          break;
        case AxisState.Negative:
          if (sample > posThreshold) {
            state = AxisState.Positive;
          }
          break;
        case AxisState.Trigger:
          // Release goes to Negative; the second pass moves on to Positive at once if the sample
          // is still above posThreshold, so 1.0 re-arms immediately while 0.2 waits.
          if (sample < triggerThreshold) {
            output.SetActive(false, this);
            state = AxisState.Negative;
          }
          break;
      }

      // Loop back around and double-check trigger threshold crossings
      if (state == oldState) {
        break;
      }
    }
  }
}
