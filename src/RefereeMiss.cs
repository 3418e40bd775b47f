/*
 * Reports a miss to the referee on enable, with the note from the first NoteRef in this object's
 * lineage.
 */
using UnityEngine;

[AddComponentMenu("Uber/Referee/RefereeMiss")]
public class RefereeMiss : MonoBehaviour 
{
	private void OnEnable ()
	{
		var note = Walk.Lineage<NoteRef>(gameObject).FirstOrDefault()?.note;

		Nexus.If<Referee>()?.ScoreMiss( note );
	}
}
