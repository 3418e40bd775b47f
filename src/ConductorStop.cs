/*
 * Stops the conductor each time this component is enabled, if a conductor exists.
 */
using UnityEngine;

/**
 * Call Stop on Conductor.
 */
[AddComponentMenu("Uber/Conductor/ConductorStop")]
public class ConductorStop : MonoBehaviour
{
    void OnEnable()
    {
        Nexus.If<Conductor>()?.Stop();
    }
}
