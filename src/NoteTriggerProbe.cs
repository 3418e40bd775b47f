/*
 * Reports its own enabling and disabling to the NoteTrigger that owns it.
 */
using UnityEngine;

[AddComponentMenu("Uber/Note/NoteTriggerProbe")]
public class NoteTriggerProbe : MonoBehaviour {
    [Tooltip("The trigger that owns this probe.  Inferred if left blank (which is slower).")]
    public NoteTrigger trigger;

    void OnEnable() {
        if (trigger == null)
            trigger = Walk.Lineage<NoteTrigger>(gameObject).FirstOrDefault();

        if (trigger != null)
            trigger.ProbeEnable(this);
    }

    void OnDisable() {
        if (trigger != null)
            trigger.ProbeDisable(this);
    }
}
