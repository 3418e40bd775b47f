/*
 * Activates the child whose index equals the referee's current star count on enable and
 * deactivates it on disable, so two stars selects the third child.
 */
using UnityEngine;

/// <summary>
/// switch to a child based on current star rating.
/// </summary>
[AddComponentMenu("Uber/Referee/RefereeStarSwitch")]
class RefereeStarSwitch : MonoBehaviour
{
	private void OnEnable ()
	{
		var child = GetStarChild( "OnEnable" );
		if( child == null ) return;
		child.SetActive( true, this );
	}
	private void OnDisable ()
	{
		var child = GetStarChild( "OnDisable" );
		if( child == null ) return;
		child.SetActive( false, this );
	}
	private GameObject GetStarChild (string context)
	{
		var referee = Nexus.If<Referee>();
		if( !referee ) return null;
		int count = referee.numStars;
		if( count < 0 ) return null;
		Transform t = transform;
		// One child is needed per possible count, including zero, which means starLevels.Length +
		// 1 children. With fewer, an error is logged and nothing changes.
		if( count >= t.childCount ) {
			Debug.LogError( string.Format( "Unable to process {0}/{1}: Not enough children.",this, context ), this );
			return null;
		}
		return t.GetChild( count ).gameObject;
	}
}
