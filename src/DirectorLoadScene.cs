/*
 * On each enable, asks the Director to change to sceneName with the given indicator and gate, and
 * warns when a change is already running.
 */
using UnityEngine;

[AddComponentMenu("Uber/Director/DirectorLoadScene")]
public class DirectorLoadScene : MonoBehaviour
{
    public string sceneName;
    public GameObject indicator;
    public GameObject gate;

    void OnEnable()
    {
        if (!Nexus.Get<Director>().ChangeSceneByName(sceneName, this, indicator, gate))
            Debug.LogWarning(string.Format("Failed changing scene to {0}", sceneName), this);
    }
}
