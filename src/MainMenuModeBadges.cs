/*
 * While badge state loads, shows the loading object and hides every badge item; the callback
 * re-enables them, and each item fills itself in its own OnEnable.
 */
using UnityEngine;

[AddComponentMenu("Uber/UI/MainMenu/MainMenuModeBadges")]
public class MainMenuModeBadges : MonoBehaviour {
    public MainMenuBadgeItem[]  badgeItems = new MainMenuBadgeItem[0];
    public GameObject           loading;

	void OnEnable() {
	    loading.SetActive(true, this);

        foreach (MainMenuBadgeItem it in badgeItems) {
            it.gameObject.SetActive(false, this);
        }

        Badge.LoadAllState(delegate() {
    	    loading.SetActive(false, this);

            foreach (MainMenuBadgeItem it in badgeItems) {
                it.gameObject.SetActive(true, this);
            }
        });
	}
}
