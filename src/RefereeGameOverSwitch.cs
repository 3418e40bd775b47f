/*
 * On enable, shows positive when a referee is in campaign mode and its album is no longer in
 * progress. Otherwise it shows negative, including when there is no referee or no album.
 */
using UnityEngine;

[AddComponentMenu("Uber/Referee/RefereeGameOverSwitch")]
public class RefereeGameOverSwitch : MonoBehaviour
{
	public GameObject positive;
	public GameObject negative;

	private void OnEnable ()
	{
		var referee = Nexus.If<Referee>();
		var album = referee?.album;
		bool campaignFinished = referee != null && referee.knobCampaignMode?.value == true && album && album.finished != Album.FinishState.InProgress;
		positive.Unwrap()?.SetActive( campaignFinished, this );
		negative.Unwrap()?.SetActive( !campaignFinished, this );
	}
}
