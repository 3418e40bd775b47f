/*
 * On each enable, finds the object pinned under playLabel and hands it to the conductor's Play,
 * which activates it and attaches the Wwise watcher.
 */
using UnityEngine;

/**
 * Call Play on Conductor
 */
[AddComponentMenu("Uber/Conductor/ConductorPlay")]
public class ConductorPlay : MonoBehaviour
{
    [TooltipAttribute("This is the label that is linked to the Pin with the AKEvent on it for the music to play.")]
    public Label playLabel;

    void OnEnable()
    {
        Nexus.Get<Conductor>().Play(Pin.FindOne(playLabel).gameObject);
    }
}
