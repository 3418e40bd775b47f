using UnityEngine;

/**
 * This is a script used to debug conductor functionality
 */    
[AddComponentMenu("Uber/Conductor/DebugConductor")]
public class DebugConductor : MonoBehaviour
{
    public float bpm;
    public float currentBeat;
    public float currentBar;

    void Update()
    {
        // Before the first beat, this reads the default tempo of 0.5 s per beat, which is 120 bpm.
        bpm = Conductor.beatsPerMinute;
        currentBeat = Conductor.currentBeat;
        currentBar = Conductor.currentBar;
    }
}
