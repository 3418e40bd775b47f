using System;
using System.Collections.Generic;
using UnityEngine;

// Manages deterministic child state chain. Send it
// a SeqGoto or SeqStep event to be able to jump around states.
[AddComponentMenu("Uber/Sequencer/Sequencer")]
public class Sequencer : MonoBehaviour {
  /// <summary>
  /// StateChange is also called once when a watcher is added, with the same value for old and new,
  /// so the watcher can sync up.
  /// </summary>
  public interface IWatcher {
    void StateChange(GameObject oldState, GameObject newState, object token);
  }

  // If set, turns off all child nodes until someone jumps to us.
  public bool autoStep = true;

  // Enables verbose logging.
  public bool debug = false;

  /// <summary>
  /// Always null or one of the children, because UpdateChildren clears it when the state is no
  /// longer a child.
  /// </summary>
  public GameObject activeState { get; private set; }

  // Lazy, so do not use.
  List<GameObject> _children;
  NotifyList<IWatcher> _watchers = new NotifyList<IWatcher>();

  public void Goto(GameObject state, Behaviour enabler) {
    if (debug) {
      Debug.Log(string.Format("Sequencer.Goto on {0}, {1} -> {2} by {3}",
          this, activeState, state, enabler), this);
    }

    if (_children == null) {
      UpdateChildren();
    }

    SetActiveState(state, enabler);
  }

  public void Restart(Behaviour enabler) {
    if (debug) {
      Debug.Log(string.Format("Sequencer.Restart on {0}, by {1}",
          this, enabler), this);
    }

    var parent = gameObject.transform;
    if (parent.childCount != 0) {
      Goto(parent.GetChild(0).gameObject, enabler);
    }
  }

  public GameObject Next(GameObject go) {
    if (debug) {
      Debug.Log(string.Format("Sequencer.Next on {0}, from {1}",
          this, go), this);
    }
    if (go == null) {
      return null;
    }

    if (_children == null) {
      UpdateChildren();
    }

    int i = go.transform.GetSiblingIndex();
    return _children.GetValueOrDefault(i+1);
  }

  // Returns the sibling above go, or null if go is the first node in the sequencer list.
  public GameObject Prev(GameObject go) {
    if (debug) {
      Debug.Log(string.Format("Sequencer.Prev on {0}, from {1}",
          this, go), this);
    }
    if (go == null) {
      return null;
    }

    if (_children == null) {
      UpdateChildren();
    }

    int i = go.transform.GetSiblingIndex();
    return _children.GetValueOrDefault(i-1);
  }

  // state controls what the reference point should currently be. Null means
  // it should be auto detected per the current configuration. Note that the
  // value is ignored if it's not part of this sequence.
  public void Step(GameObject state, Behaviour enabler, bool forward, bool loop) {
    if (debug) {
      Debug.Log(string.Format("Sequencer.Step on {0}, {1}/{2} by {3} {4} {5}",
          this, activeState, state, enabler,
          forward ? "forward" : "backward",
          loop ? "loop" : "end"), this);
    }

    if (_children == null) {
      UpdateChildren();
    }

    // A reference state that is not a direct child, including null, falls back to the current
    // active state.
    if (state.Parent() != gameObject) {
      state = activeState;
    }

    GameObject nextState;
    if (state == null) {
      // Seed the next state to either End
      if (autoStep) {
        nextState = forward ? _children.GetValueOrDefault(0) : _children.GetValueOrDefault(_children.Count-1);
      } else {
        nextState = null;
      }
    } else if (forward) {
      nextState = Next(state);
    } else {
      nextState = Prev(state);
    }

    // When the end is reached, looping wraps to the other end. Without looping the next state is
    // null, which switches the Sequencer off.
    if (nextState == null && loop) {
      nextState = _children.GetValueOrDefault(forward ? 0 : _children.Count-1);
    }

    if (debug) {
      Debug.Log(string.Format("Sequencer.Step on {0}, {1} by {2} {3} {4} -> {5}",
          this, state, enabler,
          forward ? "forward" : "backward",
          loop ? "loop" : "end", nextState), this);
    }

    // This first makes the reference state active, so the following change reports it as the old
    // state to watchers.
    SetActiveState(state, enabler);
    SetActiveState(nextState, enabler);
  }

  public void AddWatcher<T>(T watcher, object token) where T: Behaviour, IWatcher {
    if (debug) {
      Debug.Log(string.Format("Sequencer.AddWatcher on {0}, {1} -> {2}",
          this, watcher, token), this);
    }

    if (_watchers.Add(watcher, watcher, token)) {
      watcher.StateChange(activeState, activeState, token);
    }
  }

  public bool RemoveWatcher(Behaviour owner) {
    if (debug) {
      Debug.Log(string.Format("Sequencer.RemoveWatcher on {0}, {1}",
          this, owner), this);
    }

    return _watchers.Remove(owner);
  }

  // Rebuilds the _children list. Usually called when used in editor mode after making
  // a modification.
  void UpdateChildren() {
    var childCount = transform.childCount;
    // The list is reused, and its capacity is only a hint.
    _children = _children ?? new List<GameObject>(childCount);
    _children.Clear();
    bool found = false;
    foreach (var child in gameObject.Children()) {
      if (child == activeState) found = true;
      _children.Add(child);
    }
    if (!found) {
      activeState = null;
    }
  }

  void SetActiveState(GameObject state, Behaviour enabler) {
    if (activeState == state) {
      return;
    }

    var oldState = activeState;
    if (activeState != null) {
      // The old state is switched off before the new one is switched on, so two states are never
      // active at once.
      activeState.SetActive(false, enabler);
    }
    activeState = state;
    // A null state disables the Sequencer itself. With autoStep, the OnDisable hook then calls
    // Goto(null), which returns early because the state is already null.
    if (activeState == null) {
      gameObject.SetActive(false, this);
    } else {
      activeState.SetActive(true, enabler);
      gameObject.SetActive(true, this);
    }

    this.NotifyWatchers(oldState, activeState);
  }

  void Awake() {
    if (debug) {
      Debug.Log(string.Format("Sequencer.Awake on {0}", this), this);
    }

    UpdateChildren();

    // Turn off all nodes that are not our choice. We allow a node to be initialized as active.
    foreach (var child in _children) {
      // The first child that starts active is kept as the initial state, and every other child is
      // switched off.
      if (child.activeSelf && activeState == null) {
        activeState = child;
      } else if (child != activeState) {
        child.SetActive(false, this, true);
      }
    }
  }

  void OnEnable() {
    if (debug) {
      Debug.Log(string.Format("Sequencer.OnEnable on {0}", this), this);
    }
    // Enabling with no state starts at the first child. An existing state is kept.
    if (autoStep && activeState == null) {
      Step(null, this, forward: true, loop: false);
    }
  }

  void OnDisable() {
    if (debug) {
      Debug.Log(string.Format("Sequencer.OnDisable on {0}", this), this);
    }
    if (autoStep) Goto(null, this);
  }

  void OnTransformChildrenChanged() {
    if (debug) {
      Debug.Log(string.Format("Sequencer.OnTransformChildrenChanged on {0}", this), this);
    }
    UpdateChildren();
  }

  void NotifyWatchers(GameObject from, GameObject to) {
    if (debug) {
      Debug.Log(string.Format("Sequencer.NotifyWatchers on {0}, {1} -> {2}", this, from, to), this);
    }
    // An exception from one watcher is logged, and the remaining watchers are still notified.
    foreach (var w in _watchers) {
      try {
        if (debug) {
          Debug.Log(string.Format("Sequencer.NotifyWatchers on {0}, {1} -> {2}, for {3}/{4}", this, from, to, w.notify, w.token), this);
        }
        w.notify.StateChange(from, to, w.token);
      } catch (Exception e) {
        Debug.LogError(string.Format("Exception while processing watcher {0} on {1}: {2}", w.owner, this, e), w.owner);
      }
    }
  }
}
