/*
 * Counts the hits and misses the Referee reports while the component is enabled. On disable, it
 * progresses perfectBadge by one when hits reach minHits and misses stay within maxMisses.
 */
using UnityEngine;

[AddComponentMenu("Lanritro/Badge/BadgeOnPerfect")]
public class BadgeOnPerfect : MonoBehaviour, Referee.IScoreWatcher
{
    [Tooltip("Badge to award on a perfect score")]
    public Badge perfectBadge = null;
    [Tooltip("Minimum number of hits")]
    public int minHits = 1;
    [Tooltip("Maximum number of misses")]
    public int maxMisses = 0;
    
    [System.NonSerialized, Tooltip("Hit count for debugging")]
    public int hits;
    [System.NonSerialized, Tooltip("Miss count for debugging")]
    public int misses;

    void Referee.IScoreWatcher.OnHit(Note note, float add, bool multiplier, bool chain)
    {
        ++hits;
    }

    void Referee.IScoreWatcher.OnMiss(Note note)
    {
        ++misses;
    }

	private void OnEnable()
	{
        // The counts restart on each enable, so each enabled period is judged on its own; for
        // example, minHits 1 and maxMisses 0 need at least one hit and no miss.
        hits = 0;
        misses = 0;
        Nexus.If<Referee>()?.AddScoreWatcher(this);
	}

	private void OnDisable()
	{
        Nexus.If<Referee>()?.RemoveScoreWatcher(this);

        if (hits >= minHits && misses <= maxMisses && perfectBadge)
        {
            perfectBadge.Progress(1);
        }
    }
}
