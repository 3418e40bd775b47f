using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Uber/Sequencer/SeqGoto")]
public class SeqGoto : MonoBehaviour {
  /// <summary>
  /// A candidate for a weighted random jump. The chance is weight divided by the sum of all
  /// weights.
  /// </summary>
  [Serializable] public struct RandomState {
    public GameObject state;
    public float weight;
  }

  // Which Sequencer to manipulate.
  public Sequencer sequencer;
  // Which state node to jump to.
  public GameObject state;
  // When should the transition trigger.
  public bool onEnable = true;
  public bool onDisable = false;
  // Go to a random state instead of the one specified, if this is non-empty.
  public List<RandomState> randomState = new List<RandomState>();

  bool _randomInitialized = false;
  float? _totalRandomWeight;

  void OnEnable() {
    if (onEnable) {
      Execute();
    }
  }
  void OnDisable() {
    if (onDisable) {
      Execute();
    }
  }

  // Invokes the Goto.
  void Execute() {
    // Falls back to the Sequencer that owns the target state.
    var sequencer = this.sequencer.Unwrap() ?? this.state.Parent<Sequencer>();
    // randomState is only consulted when state is unset.
    var state = this.state.Unwrap() ?? ChooseRandomState();
    sequencer?.Goto(state, this);
  }

  // Choose a random state. Returns null if there are no options.
  GameObject ChooseRandomState() {
    if (randomState.Count == 0) {
      return null;
    }

    // The total weight is computed once and cached, so later edits to the list's weights are not
    // reflected in it.
    if (!_randomInitialized) {
      InitRandomStates();
    }

    float accum = 0f;
    // For example, with weights 1 and 3 the target falls in 0..4. A target up to 1 picks the first
    // entry and anything above picks the second.
    float target = UnityEngine.Random.Range(0f, _totalRandomWeight.Value);

    // Choose the first element that contains the randomly chosen value.
    int i = 0;
    // The last entry is never tested. It is returned whenever the earlier cumulative weights have
    // not reached the target.
    for (; i + 1 < randomState.Count; i++) {
      var rs = randomState[i];
      accum += rs.weight;
      if (accum >= target) {
        break;
      }
    }

    // Fell through the loop without having decrimented accum, which
    // means the last element.
    return randomState[i].state;
  }

  // Calculate the total weight of the random states.
  void InitRandomStates() {
    _totalRandomWeight = 0f;
    foreach (var rs in randomState) {
      _totalRandomWeight += rs.weight;
    }
    _randomInitialized = true;
  }
}
