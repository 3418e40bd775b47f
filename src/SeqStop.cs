using UnityEngine;

[AddComponentMenu("Uber/Sequencer/SeqStop")]
public class SeqStop : MonoBehaviour {
  // Which Sequencer to manipulate.
  public Sequencer sequencer;

  void LateUpdate() {
    // Switches off the Sequencer's whole GameObject and this object too, so this runs once per
    // enable.
    var sequencer = (this.sequencer != null) ? this.sequencer.gameObject : gameObject.Parent();
    sequencer.SetActive(false, this);
    gameObject.SetActive(false, this);
  }
}
