/*
 * Counts how often this component is enabled and toggles the target with it only for the first
 * limit enables. On the enable where count equals limit, onLimit is activated instead: with limit
 * 2, enables one and two toggle the target, and the third fires onLimit.
 */
using UnityEngine;

[AddComponentMenu("Uber/Enable/EnableLimit")]
public class EnableLimit : MonoBehaviour, PrefabPool.ISpawnable
{
	public int count;
	public int limit;
	public GameObject target;
	public GameObject onLimit;

	private int _spawnCount;

	void OnEnable() {
		Apply(true);
	}

	void OnDisable() {
		Apply(false);
	}

	private void Apply(bool on) {
		if (on) {
			if (count == limit && onLimit != null)
				onLimit.SetActive(true, this);
			count++;
		}

		if (count > limit)
			return;

		if (target != null)
			target.SetActive(on, this);
	}

	/// <summary>
	/// The count saved after the first spawn is restored on retire, so a reused pooled instance
	/// starts from it again.
	/// </summary>
	void PrefabPool.ISpawnable.OnFinishSpawnNew() => _spawnCount = count;
	void PrefabPool.ISpawnable.OnSpawn() { }
	void PrefabPool.ISpawnable.OnRetire() => count = _spawnCount;
}
