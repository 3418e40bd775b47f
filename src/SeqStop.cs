/*
 * In LateUpdate, deactivates the sequencer's object (or the one from Parent() when none is set),
 * then this object.
 */
using UnityEngine;

[AddComponentMenu("Uber/Sequencer/SeqStop")]
public class SeqStop : MonoBehaviour {
  // Which Sequencer to manipulate.
  public Sequencer sequencer;

  void LateUpdate() {
    var sequencerObject = (sequencer != null) ? sequencer.gameObject : gameObject.Parent();
    sequencerObject.SetActive(false, this);
    gameObject.SetActive(false, this);
  }
}
