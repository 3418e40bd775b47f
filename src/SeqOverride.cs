using UnityEngine;

[AddComponentMenu("Uber/Sequencer/SeqOverride")]
public class SeqOverride : MonoBehaviour {
  // Which Sequencer to manipulate.
  public Sequencer sequencer;
  // Which state node to temporarily jump to.
  public GameObject state;

  // Captures a snapshot of the activeState when this becomes enabled.
  GameObject _priorState;

  /// <summary>
  /// The state captured here is restored on disable. Any state change that happens in between is
  /// overwritten when this is disabled.
  /// </summary>
  void OnEnable() {
    // The fallback is written back into the field, so OnDisable reuses the same Sequencer.
    sequencer = sequencer.Unwrap() ?? gameObject.Parent<Sequencer>();
    _priorState = sequencer?.activeState;
    sequencer?.Goto(state, this);
  }

  void OnDisable() {
    sequencer?.Goto(_priorState, this);
  }
}
