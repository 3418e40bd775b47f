/*
 * Switches the listed objects and every pin found for each label to on when this component is
 * enabled and to off when it is disabled; invert swaps the two. With flash, each object ends in
 * the opposite state. As a pooled spawnable, it records the listed objects' activeSelf when a new
 * instance finishes spawning. On retire it restores those states, but only if Apply ran since the
 * last spawn.
 */
using System.Collections.Generic;

using UnityEngine;

[AddComponentMenu("Uber/Enable/Enabler")]
public class Enabler : MonoBehaviour, PrefabPool.ISpawnable {
  [Tooltip("Invert enabling and disabling when this object is enabled or disabled.")]
  public bool                   invert;
  [Tooltip("Will enable when this game object is enabled.")]
  public bool                   whenEnabled = true;
  [Tooltip("Will disable when this game object is disable.")]
  public bool                   whenDisabled = true;
  [Tooltip("Applies the opposite result immediately afterward.")]
  public bool                   flash;
  public List <GameObject>        objects = new List <GameObject> ();
  public List<Label>              labels = new List<Label> ();
  public Transform                labelParent = null;
  public bool                   warnOnMissingLabels = true;

  /// <summary>
  /// Reset on each spawn and set by Apply, so retiring an instance that never applied leaves its
  /// objects alone.
  /// </summary>
  private bool                  _everApplied = false;
  /// <summary>
  /// Holds only the directly listed objects, not pins found by label, so those are never restored
  /// on retire.
  /// </summary>
  private Dictionary<GameObject, bool>
                                _spawnState = new Dictionary<GameObject, bool>();

  //
  // MonoBehaviour
  //

  void OnEnable() {
    if (whenEnabled) {
      Apply (! invert);
    }
  }

  void OnDisable() {
    if (whenDisabled) {
      Apply (invert);
    }
  }

  //
  // PrefabPool.ISpawnable
  //

  void PrefabPool.ISpawnable.OnFinishSpawnNew() {
    foreach (GameObject go in objects) {
      if (go != null) _spawnState[go] = go.activeSelf;
    }
  }

  void PrefabPool.ISpawnable.OnSpawn() {
    _everApplied = false;
  }

  void PrefabPool.ISpawnable.OnRetire() {
    if (_everApplied) {
      foreach (var entry in _spawnState) {
        var go = entry.Key;

        if (go != null) go.SetActive(entry.Value, this);
      }
    }
  }

  //
  // Internal Implementation
  //

  void Apply (bool on) {
    _everApplied = true;

    foreach (GameObject go in objects) {
      if (go != null) {
        go.SetActive(on, this);
        if (flash) go.SetActive (! on, this);
      }
    }

    foreach (Label label in labels) {
      // The overload taking labelParent is used only when one is set.
      var     pins = labelParent != null ? Pin.Find(label, labelParent)
                                         : Pin.Find(label);

      var     found = false;

      foreach (Pin pin in pins) {
        pin.gameObject.SetActive(on, this);
        if (flash) pin.gameObject.SetActive(! on, this);
        found = true;
      }

      // Logged per label with no pins found, naming the direction being applied.
      if (warnOnMissingLabels && !found) {
        Debug.LogWarning("Enabler "+name+" did not find label "+label.name+" for turning "+
          (on ? "on" : "off"), this);
      }
    }
  }
}
