using UnityEngine;

[AddComponentMenu("Uber/Referee/RefereeMiss")]
public class RefereeMiss : MonoBehaviour 
{
	private void OnEnable ()
	{
		var note = Walk.Lineage<NoteRef>(gameObject).FirstOrDefault()?.note;

		var referee = Nexus.If<Referee>();
		// A miss is scored each time this object is enabled.
		referee?.ScoreMiss( note );
	}
}
