using UnityEngine;

/// <summary>
/// When "judged", randomly give me a score and enable one of my children, arbitrarily.
/// </summary>
[AddComponentMenu("Uber/Referee/RefereeJudge")]
public class RefereeJudge : MonoBehaviour 
{
	public GameObject positive;
	public GameObject negative;

	private void OnEnable ()
	{
		// Each enable draws one star from the referee's queue; with no referee it shows negative.
		bool star = Nexus.If<Referee>()?.GetStar () == true;
		if( positive != null ) positive.SetActive( star, this );
		if( negative != null ) negative.SetActive( !star, this );
	}

	/// <summary>
	/// Both children are turned off, so the next enable starts from a clean state.
	/// </summary>
	private void OnDisable ()
	{
		if( positive != null ) positive.SetActive( false, this );
		if( negative != null ) negative.SetActive( false, this );
	}
}
