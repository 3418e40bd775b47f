/*
 * Chooses one weighted entry from targets each time it is applied on enable or disable. It then
 * switches that entry's GameObject and every pin found for its label. With cleanup, the state of
 * each object is recorded the first time it is touched, and all of them are restored on disable.
 * Applying on disable runs before that restore, so its change is undone too.
 */
using System.Collections.Generic;

using UnityEngine;

[AddComponentMenu("Uber/Enable/Randomizer")]
public class Randomizer : MonoBehaviour {
  [System.Serializable]
  public struct RandomTarget {
    public GameObject target;
    public Label      label;
    public Transform  labelParent;
    /// <summary>
    /// Without normalize, weights are read as chances out of 1. A single target with weight 0.25 is
    /// picked about a quarter of the time.
    /// </summary>
    public float      weight;
  }

  [Tooltip("When enabled, uses the weight of all targets to choose a target.  " +
    "(Assumes a total weight of 1 otherwise.)")]
  public bool normalize;

  [Tooltip("Invert enabling and disabling when this object is enabled or disabled.")]
  public bool invert;

  [Tooltip("Will enable when this game object is enabled.")]
  public bool whenEnabled = true;

  [Tooltip("Will disable when this game object is disable.")]
  public bool whenDisabled;

  [Tooltip("Applies the opposite result immediately afterward.")]
  public bool flash;

  [Tooltip("Modified targets will be restored on disable.")]
  public bool cleanup = true;
  public List<RandomTarget>  targets = new List<RandomTarget>();

  Dictionary<GameObject, bool>
              _cleanupData = new Dictionary<GameObject, bool>();

  //
  // MonoBehaviour
  //
  private void OnEnable() {
    if (whenEnabled) {
      Apply (! invert);
    }
  }

  private void OnDisable() {
    if (whenDisabled) {
      Apply (invert);
    }

    // Runs after the disable-time Apply, so the restore covers that change as well.
    if (cleanup) Cleanup();
  }

  //
  // Internal Implementation
  //

  private void Cleanup() {
    foreach (var entry in _cleanupData) {
      if (entry.Key) entry.Key.SetActive(entry.Value, this);
    }

    _cleanupData.Clear();
  }

  private RandomTarget ChooseRandomTarget() {
    // The default entry has no target and no label, so Apply changes nothing.
    if (targets.Count == 0) return default(RandomTarget);
    else if (targets.Count == 1) {
      // With normalize, a lone target is always chosen, whatever its weight.
      if (normalize || Random.value < targets[0].weight) return targets[0];
      else return default(RandomTarget);
    }

    float     total = 0;

    foreach (var target in targets) {
      total += target.weight;
    }

    float     sum = 0;
    // Weights are accumulated until they reach the pick; with weights 1, 3 and a pick of 2, the
    // second target is chosen. Without normalize the pick is taken from 0 to 1.
    float     pick = Random.Range(0, normalize ? total : 1);

    int       i;

    for (i = 0; i < targets.Count; i++) {
      var target = targets[i];

      sum += target.weight;

      if (sum >= pick) {
        break;
      }
    }

    // If the pick exceeds every running sum, i ends at targets.Count, and that index is passed to
    // GetValueOrDefault.
    return targets.GetValueOrDefault(i);
  }

  private void Apply (bool on) {
    var     rt = ChooseRandomTarget();

    if (rt.target) {
      if (cleanup) {
        // Only the first recorded state is kept, so after repeated applies the restore still
        // returns to the state before any change.
        if (!_cleanupData.ContainsKey(rt.target))
          _cleanupData.Add(rt.target, rt.target.activeSelf);
      }

      rt.target.SetActive(on, this);
      if (flash) rt.target.SetActive (! on, this);
    }

    if (rt.label) {
      var       pins = Pin.Find(rt.label, rt.labelParent);

      foreach (var pin in pins) {
        if (cleanup) {
          if (!_cleanupData.ContainsKey(pin.gameObject))
            _cleanupData.Add(pin.gameObject, pin.gameObject.activeSelf);
        }

        pin.gameObject.SetActive(on, this);
        if (flash) pin.gameObject.SetActive(!on, this);
      }
    }
  }
}
