/*
 * Plays the particle system on enable, and stops and clears it on disable. If none is assigned, it
 * falls back to this object's own ParticleSystem.
 */
using UnityEngine;

[AddComponentMenu("Uber/Enable/ParticleOnEnable")]
public class ParticleOnEnable : MonoBehaviour {
  public bool             playOnEnable = true;
  public bool             stopOnDisable = true;
  public ParticleSystem   system;

  private void OnEnable() {
    if (playOnEnable) {
      if (system == null) system = GetComponent<ParticleSystem>();
      if (system != null) system.Play();
    }
  }

  private void OnDisable() {
    if (stopOnDisable) {
      if (system == null) system = GetComponent<ParticleSystem>();
      if (system != null) {
        system.Stop();
        // Clear removes particles still alive, so a later Play starts from empty.
        system.Clear();
      }
    }
  }
}
