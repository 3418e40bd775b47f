/*
 * Resumes the Director's clock and pause watchers whenever this component is enabled.
 */
using UnityEngine;

[AddComponentMenu("Uber/Director/DirectorResume")]
public class DirectorResume : MonoBehaviour
{
    void OnEnable()
    {
        Nexus.Get<Director>().Pause(false);
    }
}
