/*
 * On enable, saves the active state's sibling index into the knob, or -1 with no active state;
 * SeqGotoKnobIndex reads this back.
 */
using UnityEngine;

[AddComponentMenu("Uber/Sequencer/SeqSaveKnobIndex")]
public class SeqSaveKnobIndex : MonoBehaviour {
  // Which Sequencer to manipulate.
  public Sequencer sequencer;
  // What to goto
  public KnobInt index;

  void OnEnable() {
    var sequencer = this.sequencer.Unwrap() ?? gameObject.Parent<Sequencer>();
    index.value = sequencer.activeState.Unwrap()?.transform.GetSiblingIndex() ?? -1;
  }
}
