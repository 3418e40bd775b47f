/*
 * Each frame, shows Conductor.debugBeatText on this object's TextMesh, prefixed with "BEAT: ".
 */
using UnityEngine;
 
[AddComponentMenu("Uber/Debug/DebugBeat")]
public class DebugBeat : MonoBehaviour 
{
    private TextMesh textMesh;

    void Awake()
    {
        // Needs a TextMesh on the same GameObject, or Update throws on a null reference.
        textMesh = GetComponent<TextMesh>();
    }
 
    void Update()
    {
        textMesh.text = string.Format("BEAT: {0}", Conductor.debugBeatText);
    }
}
