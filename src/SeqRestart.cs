using UnityEngine;

[AddComponentMenu("Uber/Sequencer/SeqRestart")]
public class SeqRestart : MonoBehaviour {
  // Which Sequencer to manipulate.
  public Sequencer sequencer;

  // Restart in LateUpdate so that the state change behaves as you'd expect,
  // rather than requiring a hoop to be jumped through (e.g. a frame delay).
  void LateUpdate() {
    // This runs every LateUpdate while enabled, so the Sequencer is sent back to its first child
    // each frame.
    var sequencer = this.sequencer.Unwrap() ?? gameObject.Parent<Sequencer>();
    sequencer?.Restart(this);
  }
}
