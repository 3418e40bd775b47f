/*
 * Advances a badge by steps each time the object is enabled and can flush buffered progress
 * straight away. With debug on, it passes itself as the watcher, so Finish logs the result.
 */
using System;

using UnityEngine;

using I2.Loc;

[AddComponentMenu("Lanritro/Badge/BadgeOnEnable")]
public class BadgeOnEnable : MonoBehaviour, Badge.IProgressWatcher
{
	public Badge badge;
	public int steps = 1;
	public bool debug = false;
	public bool flush = false;

	void Badge.IProgressWatcher.Finish(Badge badge, int steps, Badge.ProgressResult result)
	{
		if (debug) Debug.Log($"Badge '{badge}' progress +{steps} = {result}", this);
	}

	void OnEnable()
    {
		if (debug) badge.Progress(steps, this);
		else badge.Progress(steps);

		if (flush) {
			if (debug) badge.Flush(this);
			else badge.Flush();
		}
    }
}
