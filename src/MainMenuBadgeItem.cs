/*
 * Fills one badge row from the badge's current state each time the object is enabled, so a parent
 * that re-enables it after loading badge data gets fresh text; each referenced field is optional
 * and skipped when unassigned.
 */
using UnityEngine;

[AddComponentMenu("Uber/UI/MainMenu/MainMenuBadgeItem")]
public class MainMenuBadgeItem : MonoBehaviour {
	public Badge                badge;
	public TypogenicText        title;
	public TypogenicText        description;
	public TypogenicText        progress;
	public GameObject           hidden;
	public GameObject           unlocked;
	public GameObject           locked;

    void OnEnable() {
        // A hidden badge shows a placeholder title and no progress or description, and only the
        // hidden marker is active.
        Badge.BadgeState state = badge.GetCurrentState();

        if (title)
            title.text = state.hidden ? "????" : state.name;

        if (progress && state.incremental && !state.hidden)
            progress.text = string.Format("{0}/{1}", state.steps, state.totalSteps);
        else if (progress)
            progress.text = "";

        if (description)
            description.text = state.hidden ? "" : state.description;

        if (hidden)
            hidden.SetActive(state.hidden);

        if (unlocked)
            unlocked.SetActive(!state.hidden && state.unlocked);

        if (locked)
            locked.SetActive(!state.hidden && !state.unlocked);
    }
}
