/*
 * Steps the sequencer once, in the first LateUpdate after each enable, from this object; _fired
 * resets on enable so every re-enable steps again.
 */
using UnityEngine;

[AddComponentMenu("Uber/Sequencer/SeqStep")]
public class SeqStep : MonoBehaviour {
  // Which Sequencer to manipulate.
  public Sequencer sequencer;
  public bool forward = true;
  public bool loop = false;

  bool _fired = false;

  void OnEnable() {
    _fired = false;
  }

  void LateUpdate() {
    if (!_fired) {
      var sequencer = this.sequencer.Unwrap() ?? gameObject.Parent<Sequencer>();
      sequencer?.Step(gameObject, this, forward, loop);
      _fired = true;
    }
  }
}
