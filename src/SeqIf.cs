using UnityEngine;

[AddComponentMenu("Uber/Sequencer/SeqIf")]
class SeqIf : MonoBehaviour {
  // Which Sequencer to manipulate.
  public Sequencer sequencer = null;
  // The flag to check.
  public GameObject flag = null;
  // If flag was on, what to goto.
  public GameObject ifTrue = null;
  // If flag was off, what to goto.
  public GameObject ifFalse = null;

  // When should the transition trigger.
  public bool onEnable = true;
  public bool onDisable = false;

  /// <summary>
  /// A missing or destroyed flag counts as off and selects ifFalse.
  /// </summary>
  void Execute() {
    var sequencer = this.sequencer.Unwrap() ?? gameObject.Parent<Sequencer>();
    bool flagVal = false;
    var flag = this.flag.Unwrap();
    // activeSelf reads the flag's own switch and ignores whether its parents are active.
    if (flag != null) flagVal = flag.activeSelf;
    sequencer?.Goto(flagVal ? ifTrue : ifFalse, this);
  }

  void OnEnable() {
    if (onEnable) {
      Execute();
    }
  }

  void OnDisable() {
    if (onDisable) {
      Execute();
    }
  }
}
