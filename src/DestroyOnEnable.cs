/*
 * Destroys each listed target when enabled, either at once with DestroyImmediate or deferred with
 * Destroy.
 */
using UnityEngine;

[AddComponentMenu("Uber/Enable/DestroyOnEnable")]
public class DestroyOnEnable : MonoBehaviour
{
	public GameObject[] targets = new GameObject[0];
	public bool immediate = false;

	void OnEnable() {
		if (immediate) {
			foreach (GameObject target in targets)
				DestroyImmediate(target);
		}
		else {
			foreach (GameObject target in targets)
				Destroy(target);
		}
	}
}
