/*
 * When disabled, steps the sequencer from this object, optionally looping past either end back to
 * the other.
 */
using UnityEngine;

[AddComponentMenu("Uber/Sequencer/SeqStepOnDisable")]
public class SeqStepOnDisable : MonoBehaviour {
  // Which Sequencer to manipulate.
  public Sequencer sequencer;
  public bool forward = true;
  public bool loop = false;

  void OnDisable() {
    var sequencer = this.sequencer.Unwrap() ?? gameObject.Parent<Sequencer>();
    sequencer?.Step(gameObject, this, forward, loop);
  }
}
