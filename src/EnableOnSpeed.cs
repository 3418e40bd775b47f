using Debug = UnityEngine.Debug;

using UnityEngine;

[AddComponentMenu("Uber/Enable/EnableOnSpeed")]
public class EnableOnSpeed : MonoBehaviour {
  public GameObject target;
  public float      speed = 0;
  public bool       invert;
  public bool       flash;
  /// <summary>
  /// Turns the target on or off by comparing the distance moved each frame against speed.
  /// </summary>
  public bool       cleanup = true;            // Revert to original value on disable?

  private float   _lastSpeed;
  private Vector3 _lastPosition;
  private bool    _missed;

  private void OnEnable()  {
    // A missing target or a threshold of zero or less stops the component, because no speed could
    // be measured against it.
    if (target == null || speed <= 0) enabled = false;

    _lastPosition = transform.position;
  }

  private void OnDisable() {
    if (cleanup && target) target.SetActive(invert, this);
  }

  private void LateUpdate() {
    if (target == null) {
      enabled = false;

      return;
    }

    Vector3 position = transform.position;

    // A frame without movement is skipped and remembered, so the next step is taken to span two
    // frames; a second still frame in a row is measured, as standing still.
    if (position == _lastPosition && !_missed) {
      _missed = true;

      return;
    }

    float measuredSpeed = (_lastPosition - position).magnitude / Time.deltaTime;

    // The distance after a skipped frame covers about two frames, so it is halved; for example 2
    // units over a 0.1 s frame gives 20, halved to 10.
    if (_missed) measuredSpeed *= 0.5f;

    _lastPosition = position;
    _missed = false;

    if (measuredSpeed >= speed) {
      target.SetActive(!invert, this);
      if (!invert && flash) target.SetActive(false, this);
    } else if (measuredSpeed < speed && _lastSpeed < speed) {
      target.SetActive(invert, this);
      if (invert && flash) target.SetActive(false, this);
    }

    _lastSpeed = measuredSpeed;
  }
}
