/*
 * Shows a level's score and star rating: a missing score blanks the text, and a missing rating
 * hides both star rows.
 */
using UnityEngine;

/** Simple utility for displaying levels and their ratings.
 */
[AddComponentMenu("Uber/UI/MainMenu/MainMenuLevelScore")]
public class MainMenuLevelScore : MonoBehaviour {
	public TextMesh score;
	public Transform yesStars;
	public Transform noStars;

	public void SetScore(float? score, int? rating) {
		if (score.HasValue)
			this.score.text = score.Value.ToString("N0");
		else
			this.score.text = "";

		if (rating.HasValue) {
			gameObject.SetActive(true, this);
			yesStars.gameObject.SetActive(true, this);
			noStars.gameObject.SetActive(true, this);

			// Star i is lit when i is below the rating; with rating 3 and five children, stars 0–2
			// show filled and 3–4 show empty, so noStars needs at least as many children as
			// yesStars.
			for (int i = 0; i < yesStars.childCount; ++i) {
				bool on = i < rating;
				yesStars.GetChild(i).gameObject.SetActive(on, this);
				noStars.GetChild(i).gameObject.SetActive(!on, this);
			}
		}
		else {
			yesStars.gameObject.SetActive(false, this);
			noStars.gameObject.SetActive(false, this);
		}
	}
}
