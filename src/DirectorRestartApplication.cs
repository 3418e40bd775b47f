/*
 * Restarts the whole application through the Director whenever this component is enabled.
 */
using UnityEngine;

[AddComponentMenu("Uber/Director/DirectorRestartApplication")]
public class DirectorRestartApplication : MonoBehaviour
{
    void OnEnable()
    {
        Nexus.Get<Director>().RestartApplication();
    }
}
