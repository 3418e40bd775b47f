/*
 * Asks the referee to record the session each time this is enabled, doing nothing when there is no
 * referee.
 */
using UnityEngine;

[AddComponentMenu("Uber/Referee/RefereeRecord")]
public class RefereeRecord : MonoBehaviour 
{
	private void OnEnable ()
	{
		Nexus.If<Referee>()?.Record();
	}
}
