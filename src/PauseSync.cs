/*
 * While enabled, registers with the Director as a pause watcher and mirrors the pause state onto
 * an animator, a particle system and an optional entity. An unset animator or particle system is
 * looked up on this object when a pause call arrives.
 */
using UnityEngine;

[AddComponentMenu("Uber/Misc/PauseSync")]
public class PauseSync : MonoBehaviour, Director.IPauseWatcher
{
	public Animator animator;
	public ParticleSystem particles;
	public GameObject entity; // Optional.  Activation synchronized to the pause state.

	private void OnEnable() {
		// The entity cannot be this object, because deactivating it would disable this component
		// and unregister it before it could unpause.
		if (entity == gameObject) {
			Debug.LogWarning(string.Format("PauseSync {0} is attempting to sync to itself, which is not possible.", name), this);
			entity = null;
		}
		Nexus.Get<Director>().RegisterPause(this, this);
	}

	private void OnDisable()
	{
		Nexus.If<Director>()?.UnregisterPause(this);
	}

	void Director.IPauseWatcher.Pause(bool isPaused) {
		animator = animator ?? GetComponent<Animator>();
		if (animator != null) animator.enabled = !isPaused;

		particles = particles ?? GetComponent<ParticleSystem>();
		if (particles != null) {
			// It pauses only a playing system and resumes only a paused one, so a stopped system
			// is not started.
			if (isPaused) { if (particles.isPlaying) particles.Pause(); }
			else { if (particles.isPaused) particles.Play(); }
		}

		if (entity != null) entity.SetActive(!isPaused, this);
	}
}
