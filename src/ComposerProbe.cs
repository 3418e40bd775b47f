/*
 * Toggles a composed scene's root objects when a Composer asks. Awake deactivates each active root
 * other than the probe itself and keeps the one holding a Nexus apart. LoadRoots activates that
 * Nexus before the other roots; UnloadRoots deactivates it after them and then calls its Unload.
 */
using System.Collections.Generic;

using UnityEngine;

[AddComponentMenu("Lanritro/Manager/ComposerProbe")]
public class ComposerProbe : MonoBehaviour 
{
	GameObject nexus;
	public List<GameObject> roots = new List<GameObject>();
	HashSet<Composer> _composers = new HashSet<Composer>();
	public HashSet<Composer> composers => _composers;
	List<GameObject> activatedRoots = new List<GameObject>();

	public void LoadRoots() {
		if (nexus != null) nexus.SetActive(true, this);
		foreach (var obj in activatedRoots) {
			if (obj != null) obj.SetActive(true, this);
		}
	}

	public void UnloadRoots() {
		foreach (var obj in activatedRoots) {
			if (obj != null) obj.SetActive(false, this);
		}
		if (nexus != null) {
			nexus.SetActive(false, this);
			nexus.GetComponent<Nexus>().Unload();
		}
	}

	void Awake() {
		foreach (var obj in roots) {
			// Roots that are already inactive are never tracked, so LoadRoots leaves them off.
			if (!obj.activeSelf || obj == gameObject) continue;

			obj.SetActive(false);
            if (obj.HasComponent<Nexus>()) nexus = obj;
			else activatedRoots.Add(obj);
		}
    }
}
