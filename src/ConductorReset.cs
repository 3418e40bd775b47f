/*
 * Resets the conductor's beat timing each time this component is enabled, if a conductor exists.
 */
using UnityEngine;

/**
 * Call Reset() on Conductor.
 */
[AddComponentMenu("Uber/Conductor/ConductorReset")]
public class ConductorReset : MonoBehaviour
{
    void OnEnable()
    {
        Nexus.If<Conductor>()?.Reset();
    }
}
