/*
 * Per-scene options the Director reads from the current Composer: renderScale, autoScale and
 * targetFramerate, where a negative rate means 60.
 */
using UnityEngine;

[AddComponentMenu("Uber/Director/DirectorRenderSettings")]
[RequireComponent(typeof(Composer))]
public class DirectorRenderSettings : MonoBehaviour
{
    public float renderScale = 1f;
    public int antialiasing = 1;
    public bool autoScale = false;
    public int targetFramerate = -1;
}
