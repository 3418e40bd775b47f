/*
 * On enable, jumps the sequencer to its child at the knob's index; a negative index jumps to null,
 * switching the sequencer off.
 */
using UnityEngine;

[AddComponentMenu("Uber/Sequencer/SeqGotoKnobIndex")]
public class SeqGotoKnobIndex : MonoBehaviour {
  // Which Sequencer to manipulate.
  public Sequencer sequencer;
  // What to goto
  public KnobInt index;

  void OnEnable() {
    var sequencer = this.sequencer.Unwrap() ?? gameObject.Parent<Sequencer>();
    var state = index.value >= 0
        ? sequencer?.transform.GetChild(index.value)?.gameObject
        : null;
    sequencer?.Goto(state, this);
  }
}
