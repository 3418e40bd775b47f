/*
 * Pauses the Director's clock and pause watchers whenever this component is enabled.
 */
using UnityEngine;

[AddComponentMenu("Uber/Director/DirectorPause")]
public class DirectorPause : MonoBehaviour
{
    void OnEnable()
    {
        Nexus.Get<Director>().Pause(true);
    }
}
