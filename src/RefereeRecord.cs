using UnityEngine;

[AddComponentMenu("Uber/Referee/RefereeRecord")]
public class RefereeRecord : MonoBehaviour 
{
	private void OnEnable ()
	{
		var referee = Nexus.If<Referee>();
		referee?.Record();
	}
}
