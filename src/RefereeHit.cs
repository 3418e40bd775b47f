/*
 * Scores a hit with the referee on enable, using the note of the first NoteRef in this object's
 * lineage, which may be null.
 */
using UnityEngine;

[AddComponentMenu("Uber/Referee/RefereeHit")]
public class RefereeHit : MonoBehaviour
{
	[Tooltip("Score to apply to this hit.  Use -1 to use the default.")]
	public int score = -1;
	[Tooltip("Apply the chain multiplier.")]
	public bool multiplier = true;
	[Tooltip("Add to the hit chain.")]
	public bool chain = true;

	private void OnEnable ()
	{
		var referee = Nexus.If<Referee>();
		// A negative score takes the referee's HitScore, or 0 when there is no referee: -1 with a
		// HitScore of 100 passes 100 before the multiplier.
		var add = score < 0 ? (referee?.HitScore ?? 0) : score;
		var note = Walk.Lineage<NoteRef>(gameObject).FirstOrDefault()?.note;
		referee?.ScoreHit( note, add, multiplier, chain );
	}
}
