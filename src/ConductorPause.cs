/*
 * Pauses the conductor each time this component is enabled, and does nothing when there is none.
 */
using UnityEngine;

/**
 * Call Pause() on Conductor.
 */
[AddComponentMenu("Uber/Conductor/ConductorPause")]
public class ConductorPause : MonoBehaviour
{
    void OnEnable()
    {
        Nexus.If<Conductor>()?.Pause();
    }
}
