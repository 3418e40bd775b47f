using UnityEngine;

[AddComponentMenu("Uber/Sequencer/SeqTick")]
public class SeqTick : MonoBehaviour {
  public int numFrames = 1;

  /// <summary>
  /// Update counts this down. LateUpdate steps once it reaches zero and keeps stepping on every
  /// frame while this stays enabled.
  /// </summary>
  private int remainingFrames = 0;  /* zero based */
  // Which Sequencer to manipulate.
  public Sequencer sequencer;
  public bool forward = true;
  public bool loop = false;

  void OnEnable() {
    remainingFrames = numFrames;
    // Enabling this makes it the active state of its parent Sequencer.
    var parent = gameObject.Parent<Sequencer>();
    parent?.Goto(gameObject, this);
  }

  // Note that we can verify that Update and LateUpdate occur in the same
  // order in each respective pass.
  void Update() {
    // Clamped at 0, so numFrames of 0 or less steps in the first LateUpdate.
    remainingFrames = Mathf.Max(remainingFrames - 1, 0);
  }

  // If you use numFrames = 1, then should execute in the first LateUpdate
  // after an E3 re-enable, or after an initial Start.
  void LateUpdate() {
    if (remainingFrames == 0) {
      var sequencer = this.sequencer.Unwrap() ?? gameObject.Parent<Sequencer>();
      sequencer?.Step(gameObject, this, forward, loop);
    }
  }
}
