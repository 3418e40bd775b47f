/*
 * Turns a target on when the Director finishes a scene change, or at once if registered while no
 * change is running; with pulse it is turned straight back off.
 */
using UnityEngine;

[AddComponentMenu("Uber/Director/EnableOnLoad")]
public class EnableOnLoad : MonoBehaviour, Director.ISceneWatcher
{
    [Tooltip("Only enable the target temporarily.")]
    public bool pulse = true;
    public GameObject target;

    void OnEnable()
    {
        Nexus.Get<Director>().AddSceneWatcher(this);
    }

    void OnDisable()
    {
        Nexus.If<Director>()?.RemoveSceneWatcher<EnableOnLoad>(this);
    }

    void Director.ISceneWatcher.OnChangeSceneFinished()
    {
        target.SetActive(true, this);
        if (pulse)
            target.SetActive(false, this);
    }
}
