/*
 * Drives target from the combined on/off state of many inputs. These are source GameObjects and
 * pins found by label, each tracked through an EnableSyncProbe, plus knob flags. Each input sits
 * in an enabled or a disabled set. PushTarget turns the counts into one result by mix and invert.
 * _statesBusy batches changes: during bulk adds and removes, probe callbacks are ignored, and
 * pushes wait for the outermost call or a final explicit push.
 */
using System.Collections.Generic;

using UnityEngine;

[AddComponentMenu("Uber/Enable/EnableSync")]
public class EnableSync : MonoBehaviour, Pin.IWatcher, EnableSyncProbe.IWatcher, KnobKey.IWatcher {
  /// <summary>
  /// Any: at least one input on. All: at least one on and none off. None: no input on. One: exactly
  /// one on. Probes and knobs are counted together.
  /// </summary>
  public enum Mix { Any, All, None, One }

  public Mix          mix = Mix.Any;
  public bool         invert;
  public List<GameObject>
                      sources = new List<GameObject> ();
  public List<Label>  labels = new List<Label> ();
  public Transform    labelParent = null;
  public List<KnobFlag>
                      knobs = new List<KnobFlag> ();

  public GameObject   target;

  public bool         debug;

  /// <summary>
  /// Set only by the outermost ApplyProbe or RemoveProbe, or by OnDisable. Nested calls see it set
  /// and skip the push and the set updates meant for the caller.
  /// </summary>
  private bool  _statesBusy = false;
  /// <summary>
  /// A probe is placed in one of the two sets by whether its GameObject is active in hierarchy;
  /// probe deltas then move it between them.
  /// </summary>
  private HashSet<EnableSyncProbe>
                _enabledProbes = new HashSet<EnableSyncProbe> ();
  private HashSet<EnableSyncProbe>
                _disabledProbes = new HashSet<EnableSyncProbe> ();
  private HashSet<KnobFlag>
                _enabledKnobs = new HashSet<KnobFlag> ();
  private HashSet<KnobFlag>
                _disabledKnobs = new HashSet<KnobFlag> ();

  //
  // Pin.IWatcher
  //

  void Pin.IWatcher.Add(Pin pin) {
    if (debug) Debug.Log(string.Format(
      "Applying probe from {0}/{1} for watched pin {2}/{3} ({4})",
      this, GetInstanceID(), pin, pin.label,
      pin.gameObject.activeInHierarchy ? "enabled" : "disabled"), gameObject);

    // A single pin arriving on its own pushes the target at once, unlike the batched Start.
    ApplyProbe(pin.gameObject, true);
  }

  void Pin.IWatcher.Remove(Pin pin) {
    if (debug) Debug.Log(string.Format(
      "Removing probe from {0}/{1} for watched pin {2}/{3} ({4})",
      this, GetInstanceID(), pin, pin.label,
      pin.gameObject.activeInHierarchy ? "enabled" : "disabled"), gameObject);

    RemoveProbe(pin.gameObject, true);
  }

  void Pin.IWatcher.Dirty(Label label) {
    if (debug) Debug.Log(string.Format(
      "Dirtying probe from {0}/{1} for watched label {2}",
      this, GetInstanceID(), label), gameObject);

    // Rebuilds both sets, keeping only probes that still pass Unity's null check, so destroyed
    // probes stop counting; the target is not pushed here.
    var     newEnabled = new HashSet<EnableSyncProbe> ();

    foreach (EnableSyncProbe probe in _enabledProbes) {
      if (probe != null) newEnabled.Add(probe);
    }

    _enabledProbes = newEnabled;

    var     newDisabled = new HashSet<EnableSyncProbe> ();

    foreach (EnableSyncProbe probe in _disabledProbes) {
      if (probe != null) newDisabled.Add(probe);
    }

    _disabledProbes = newDisabled;
  }

  void Pin.IWatcher.Start(PinKeeper.PinEnumerable pins) {
    if (debug) Debug.Log(string.Format(
      "Starting pin application on {0}/{1} for pins with {2} ({3})",
      this, GetInstanceID(), pins.label, pins.Count), gameObject);

    foreach (Pin pin in pins) {
      // Probes are applied without pushing; the target is not pushed at the end of the batch here.
      if (pin != null) ApplyProbe(pin.gameObject, false);
    }
  }

  void Pin.IWatcher.End(PinKeeper.PinEnumerable pins) {
    if (debug) Debug.Log(string.Format(
      "Ending pin application on {0}/{1} for pins with {2} ({3})",
      this, GetInstanceID(), pins.label, pins.Count), gameObject);

    foreach (Pin pin in pins) {
      if (pin != null) RemoveProbe(pin.gameObject, false);
    }
  }

  //
  // MonoBehaviour
  //

  void OnEnable() {
    if (debug) Debug.Log(string.Format(
      "{0}/{1} enabled",
      this, GetInstanceID()), gameObject);

    try {
      foreach (GameObject go in sources) {
        if (go != null) ApplyProbe(go, false);
      }

      foreach (Label label in labels) {
        Pin.Query(this, label, labelParent.Unwrap(), this);
      }

      foreach (KnobFlag knob in knobs) {
        if (knob) knob.AddSync(this);
      }
    } finally {
      // The push is in finally so that target reflects whatever inputs were gathered, even if a
      // step above throws.
      PushTarget();
    }

    if (debug) Debug.Log(string.Format(
      "{0}/{1} finished enabling",
      this, GetInstanceID()), gameObject);
  }

  void OnDisable() {
    if (debug) Debug.Log(string.Format(
      "{0}/{1} disabled",
      this, GetInstanceID()), gameObject);

    foreach (Label label in labels) {
      Pin.UnQuery(this, label, labelParent, this);
    }

    // While busy, the RemoveProbe calls below only unlink each probe and leave the sets untouched.
    // This also keeps the sets unchanged while they are being enumerated; they are then cleared in
    // bulk, and no push follows.
    _statesBusy = true;

    try {
      foreach (EnableSyncProbe probe in _enabledProbes) {
        if (probe != null) RemoveProbe(probe.gameObject, false);
      }

      foreach (EnableSyncProbe probe in _disabledProbes) {
        if (probe != null) RemoveProbe(probe.gameObject, false);
      }

      foreach (KnobFlag knob in knobs) {
        if (knob) knob.RemoveSync(this);
      }

      _enabledProbes.Clear();
      _disabledProbes.Clear();
    } finally { _statesBusy = false; }

    if (debug) Debug.Log(string.Format(
      "{0}/{1} finished disabling",
      this, GetInstanceID()), gameObject);
  }

  //
  // EnableSyncProbe.IWatcher
  //

  void EnableSyncProbe.IWatcher.ProbeDelta(EnableSyncProbe probe, bool on) {
    if (debug) Debug.Log(string.Format(
      "{0}/{1} probe delta on {2} ({3}){4}",
      this, GetInstanceID(), probe, on, _statesBusy ? " (busy)" : ""), gameObject);

    // This is logged only; the delta is still processed below.
    if (!isActiveAndEnabled) Debug.LogError(string.Format(
      "{0}/{1} received probe delta from {2} ({3}) while disabled",
      this, GetInstanceID(), probe, on), gameObject);

    // Busy deltas come from AddSync inside ApplyProbe, which reports the initial state; ApplyProbe
    // places that probe itself, so this one is ignored.
    if (_statesBusy) return;

    if (on) {
      _disabledProbes.Remove(probe);
      _enabledProbes.Add(probe);
    } else {
      _enabledProbes.Remove(probe);
      _disabledProbes.Add(probe);
    }

    PushTarget();
  }

  void EnableSyncProbe.IWatcher.ProbeDestroy(EnableSyncProbe probe) {
    if (debug) Debug.Log(string.Format(
      "{0}/{1} probe destroy on {2}{3}",
      this, GetInstanceID(), probe, _statesBusy ? " (busy)" : ""), gameObject);

    if (_statesBusy) return;

    _disabledProbes.Remove(probe);
    _enabledProbes.Remove(probe);

    PushTarget();
  }

  //
  // KnobKey.IWatcher
  //

  void KnobKey.IWatcher.KnobDelta(KnobKey key) {
    KnobFlag  flag = key as KnobFlag;

    if (debug) Debug.Log(string.Format(
      "{0}/{1} knob delta on {2} ({3}){4}",
      this, GetInstanceID(), key, flag, _statesBusy ? " (busy)" : ""), gameObject);

    // Unlike probe deltas, knob state is recorded even while busy; only the push is held back.
    if (flag.value) {
      _disabledKnobs.Remove(flag);
      _enabledKnobs.Add(flag);
    } else {
      _enabledKnobs.Remove(flag);
      _disabledKnobs.Add(flag);
    }

    if (!_statesBusy) PushTarget();
  }

  /// <summary>
  /// Finds the go's probe, adding one with a warning if it is missing, then registers with it and
  /// records its state. Only the outermost call clears the busy flag and may push. For example,
  /// OnEnable applies each source with push false, then pushes once.
  /// </summary>
  void ApplyProbe(GameObject go, bool push) {
    if (go == null) return;

    bool  doPush = !_statesBusy;

    _statesBusy = true;

    try {
      var     probe = go.GetComponent<EnableSyncProbe>();

      if (probe == null) {
        Debug.LogWarning(string.Format(
          "{0}/{1} referring to {2}, which does not have an EnableSyncProbe",
          this, GetInstanceID(), go), go);

        probe = go.AddComponent<EnableSyncProbe>();
      }

      probe.AddSync(this);

      bool    added = false;

      if (go.activeInHierarchy) added = _enabledProbes.Add(probe);
      else added = _disabledProbes.Add(probe);

      // A false result means the probe was already in that set, such as the same object reached
      // through two labels.
      if (!added) {
        Debug.LogError(string.Format(
          "{0}/{1} applied multiple probes to {2}.  (Duplicate object/label?)",
          this, GetInstanceID(), go), gameObject);
      }
    } finally {
      if (doPush) {
        _statesBusy = false;
        if (push) PushTarget();
      }
    }
  }

  /// <summary>
  /// Unlinks go's probe. Only the outermost call removes it from the sets; nested calls inside a
  /// busy section leave that to the caller.
  /// </summary>
  void RemoveProbe(GameObject go, bool push) {
    bool  doPush = !_statesBusy;

    _statesBusy = true;

    try {
      var   probe = go.GetComponent<EnableSyncProbe>();

      if (probe) {
        if (doPush) {
          _disabledProbes.Remove(probe);
          _enabledProbes.Remove(probe);
        }

        probe.RemoveSync(this);
      }
    } finally {
      if (doPush) {
        _statesBusy = false;
        if (push) PushTarget();
      }
    }
  }

  /// <summary>
  /// Example: two probes on and one knob off give enabledCount 2 and disabledCount 1. All yields
  /// false, Any true, None false, One false; invert flips the result.
  /// </summary>
  void PushTarget() {
    var     result = false;
    int     enabledCount = _enabledProbes.Count + _enabledKnobs.Count;
    int     disabledCount = _disabledProbes.Count + _disabledKnobs.Count;

    switch (mix) {
    case Mix.All:  result = disabledCount == 0 && enabledCount != 0;          break;
    case Mix.Any:  result = enabledCount != 0;                                break;
    case Mix.None: result = enabledCount == 0;                                break;
    case Mix.One:  result = enabledCount == 1;                                break;
    }

    if (invert) result = !result;

    if (debug) {
      Debug.Log(string.Format("{0}/{1} pushing {2} to {3}.  {4} / {5}",
        this, GetInstanceID(), result, target, enabledCount, disabledCount), this);
    }

    target.SetActive(result, this);
  }
}
