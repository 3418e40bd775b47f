using System.Collections.Generic;

using UnityEngine;

[CreateAssetMenu(menuName="Badge/Badge")]
public class Badge : ScriptableObject 
{
    /*
     * Current Badge state.
     */
    public struct BadgeState {
        public bool unlocked;
        public bool hidden;
        public bool incremental;
        public int steps;
        public int totalSteps;
        public string name;
        public string description;
    }

    public bool incremental = false;
    public string googleId = "";
    [Tooltip("Defer pushing progress on this badge until flushed.  (Use for badges that are frequently updated.)")]
    public bool buffer = false;
    [Tooltip("Storage for offline implementation. Note: Knobs for hidden badges should default to -1.")]
    public KnobInt storage = null;
    public int steps = 1;
    public string title = "Achievement";
    public string description = "Achievement description";
    [Tooltip("Pins to flash when the achievement is unlocked")]
    public Label[] onUnlock = new Label[0];
    private int _pendingProgress = 0;

    private static Dictionary<string, BadgeState> _knownBadgeStates = new Dictionary<string, BadgeState>();

    /*
     * Return the current state of this badge. 
     */
    public BadgeState GetCurrentState() {
        // A negative stored value marks the badge as hidden, and a value at or above steps marks
        // it unlocked.
        var steps = this.storage.value;
        var name = I2.Loc.LocalizationManager.GetTermTranslation(this.title);
        if (string.IsNullOrEmpty(name)) name = this.title;
        var description = I2.Loc.LocalizationManager.GetTermTranslation(this.description);
        if (string.IsNullOrEmpty(description)) description = this.description;

        return new BadgeState
        {
            unlocked = steps >= this.steps,
            hidden = steps < 0,
            incremental = this.incremental,
            steps = Mathf.Min(steps, this.steps),
            totalSteps = this.steps,
            name = name,
            description = description
        };
    }

    /*
     * An "empty" watcher for the overloads without one.
     */
    private class NullProgressWatcher : Object, IProgressWatcher
    {
        public static NullProgressWatcher none = new NullProgressWatcher();

        void IProgressWatcher.Finish(Badge badge, int steps, ProgressResult result) { }
    }

    /*
	 * Increment progress along badge by |steps|.
	 */
    public void Progress(int steps) { 
        // Buffered steps build up here and are sent only by Flush.
        if (buffer) {
            _pendingProgress += steps;
        } else _Progress(steps, NullProgressWatcher.none);
    }

    /*
	 * Increment progress along badge by |steps|, with a watcher to implement
     * some sort of callback on completion.
	 */
    public void Progress<T>(int steps, T watcher) where T : Object, IProgressWatcher
    {
        if (buffer) {
            _pendingProgress += steps;
        } else _Progress(steps, watcher);
    }

    /*
	 * Flush buffered badge progress.
     *
     * Returns |true| if there was a call made.
	 */
    public bool Flush() {
        // A non-incremental badge never flushes, so progress buffered on it stays pending.
        if (!incremental || _pendingProgress == 0) return false;

        var steps = _pendingProgress;
        // The pending count is cleared before progress is applied, so a second flush cannot send
        // the same steps again.
        _pendingProgress = 0;
        _Progress(steps, NullProgressWatcher.none);
        return true;
    }

    /*
	 * Flush buffered badge progress with a watcher.
     *
     * Returns |true| if there was a call made.
	 */
    public bool Flush<T>(T watcher) where T : Object, IProgressWatcher
    {
        if (!incremental || _pendingProgress == 0) return false;

        var steps = _pendingProgress;
        _pendingProgress = 0;
        _Progress(steps, watcher);
        return true;
    }

	/* 
	 * Increment progress along badge by |steps|, with a watcher to implement
	 * some sort of callback on completion.
	 */
	private void _Progress<T>(int steps, T watcher) where T : Object, IProgressWatcher
	{
		var prior = storage.value;
		var alreadyDone = prior >= this.steps;
		// A hidden value below zero counts as 0, and the sum is capped at steps. For example, with
		// 5 steps, a prior of -1 plus 2 gives 2, and a prior of 4 plus 3 gives 5.
		var nextProgress = Mathf.Min(Mathf.Max(prior, 0) + steps, this.steps);
		if (storage.value != nextProgress) storage.value = nextProgress;
		// The watcher is always told the result was Succeeded, and it gets the requested steps
		// rather than the capped ones.
		if (watcher) watcher.Finish(this, steps, ProgressResult.Succeeded);

		// Unlock pins are switched on only when this call crosses the threshold, not when the
		// badge was already done.
		if (nextProgress >= this.steps && !alreadyDone) {
			foreach (var l in onUnlock) {
				if (!l) {
					continue;
				}
				foreach (var pin in Pin.Find(l)) {
					if (!pin) {
						continue;
					}
					pin.gameObject.SetActive(true, this);
				}
			}
		}
	}

    /* 
     * Add the title and description of this badge as localization terms.
     */
    [ContextMenu("Add to localization")]
    private void AddToLocalization() {
        // Terms are always added to the first localization source.
        var source = I2.Loc.LocalizationManager.Sources[0];
        source.AddTerm(this.title, I2.Loc.eTermType.Text, true);
        source.AddTerm(this.description, I2.Loc.eTermType.Text, true);
        Debug.Log($"Added localization for {name} to source {source.name}", this);
    }

    /* 
     * Clear the cached badge states, then invoke |callback|. 
     */
    public static void LoadAllState(System.Action callback = null)
    {
        _knownBadgeStates.Clear();
        callback?.Invoke();
    }

    public enum ProgressResult {
        Succeeded,
        Failed,
        NotReady
    };

    public interface IProgressWatcher {
        void Finish(Badge badge, int steps, ProgressResult result);
    }
}
