/*
 * Resolves two labels into a state object and jumps its sequencer there, on enable and/or disable
 * as the flags choose. The parent label is looked up first, then the state label only beneath that
 * parent's transform, and the Sequencer is taken from above the found state.
 */
using UnityEngine;

[AddComponentMenu("Uber/Sequencer/SeqGotoLabel")]
class SeqGotoLabel : MonoBehaviour {
  public Label parent = null;
  public Label state = null;

  public bool onEnable = true;
  public bool onDisable = false;

  public bool warnOnMissingParent = true;
  public bool warnOnMissingState = true;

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

  void Execute() {
    var pparent = Pin.FindOne<Pin>(parent)?.gameObject;
    if (pparent == null) {
      if (warnOnMissingParent) {
        Debug.LogWarning(string.Format("{0} unable to find parent with label {1}", this, this.parent), this);
      }
      // Each failed lookup returns before Goto, so the sequencer is left unchanged.
      return;
    }

    var pstate = Pin.FindOne<Pin>(state, pparent.transform)?.gameObject;
    if (pstate == null) {
      if (warnOnMissingState) {
        Debug.LogWarning(string.Format("{0} unable to find state under {1} with label {2}", this, pparent, this.state), this);
      }
      return;
    }

    var sequencer = pstate.Parent<Sequencer>();
    if (sequencer == null) {
      Debug.LogError(string.Format("{0} unable to find sequencer above {1}->{2}", this, pparent, pstate), this);
      return;
    }

    sequencer.Goto(pstate, this);
  }
}
