/*
 * Reparents the target, or this transform, to parent on enable; with restoreOnDisable it moves it
 * back to the parent saved at enable time.
 */
using UnityEngine;

[AddComponentMenu("Uber/Dynamics/SetParent")]
public class SetParent : MonoBehaviour, EnablePump.IWatcher
{
	public Transform target;
	public Transform parent;
	public bool restoreOnDisable;
	public bool worldPositionStays = true;

	Transform _oldParent;

	void OnEnable() {
		target = target.Unwrap() ?? transform;
		_oldParent = target.parent;
		ChangeParent(parent);
	}

	void OnDisable() {
		if (restoreOnDisable) {
			ChangeParent(_oldParent);
		}
	}

	private void ChangeParent(Transform newParent) {
		// While EnablePump reports busy, the change is queued and applied later in WhenEmpty, with
		// the new parent passed as the token.
		if (EnablePump.IsBusy)
			Nexus.Get<EnablePump>().WhenEmpty(this, this, newParent);
		else
			target.SetParent(newParent, worldPositionStays);
	}

	void EnablePump.IWatcher.WhenEmpty(object token) => target.SetParent(token as Transform, worldPositionStays);
}
