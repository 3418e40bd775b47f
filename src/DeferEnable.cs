/*
 * After enabling, asks the Director to call Eval a set number of frames later; Eval activates the
 * target, or deactivates it with invert, and with flash flips it straight back.
 */
using UnityEngine;

[AddComponentMenu("Uber/Enabler/DeferEnable")]
class DeferEnable : MonoBehaviour, IAction<object>
{
	public GameObject target = null;
	public int frames = 1;
	public bool invert = false;
	public bool flash = false;
	public bool cancelOnDisable = false;

	/// <summary>
	/// Set once Eval has run, so OnDisable only cancels a call that is still pending.
	/// </summary>
	bool fired = false;

	void OnEnable() {
		fired = false;
		Nexus.Get<Director>().DeferAction(frames, this, this);
	}

	void OnDisable() {
		if (cancelOnDisable && !fired)
			Nexus.If<Director>()?.CancelDefer(this);
	}

	void IAction<object>.Eval(object arg) {
		fired = true;
		if (target != null) {
			target.SetActive(!invert, this);
			if (flash)
				target.SetActive(invert, this);
		}
	}
}
