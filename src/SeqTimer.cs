/*
 * When enabled, schedules itself with the Director to run after seconds; on firing it steps the
 * sequencer from this object. Disabling before it fires cancels the pending action.
 */
using UnityEngine;

[AddComponentMenu("Uber/Sequencer/SeqTimer")]
public class SeqTimer : MonoBehaviour, IAction<object> {
  // Which Sequencer to manipulate.
  public Sequencer sequencer;
  public float seconds;
  public bool forward = true;
  public bool loop = false;

  /// <summary>
  /// Set on firing, so OnDisable skips cancelling an action that has already run.
  /// </summary>
  bool fired = false;

  void OnEnable() {
    fired = false;
    var director = Nexus.Get<Director>();
    director.ScheduleAction(director.now + seconds, this, this, null);
  }

  void OnDisable() {
    if (!fired) Nexus.If<Director>()?.CancelAction(this);
  }

  void IAction<object>.Eval(object token) {
    fired = true;
    var sequencer = this.sequencer.Unwrap() ?? gameObject.Parent<Sequencer>();
    sequencer?.Step(this.gameObject, this, forward, loop);
  }
}
