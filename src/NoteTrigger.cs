/*
 * Raises a note's status when one of its two probes is enabled: the hit probe turns Hot into Hit,
 * and the perfect probe turns Hot or Hit into Perfect.
 */
using UnityEngine;

[AddComponentMenu("Uber/Note/NoteTrigger")]
public class NoteTrigger : MonoBehaviour {
    public NoteTriggerProbe hitProbe;
    public NoteTriggerProbe perfectProbe;

    public Note note { get; set; }

    public void ProbeEnable(NoteTriggerProbe probe) {
        if (probe == hitProbe) {
            if (note.status == Note.NoteStatus.Hot)
                note.status = Note.NoteStatus.Hit;
        }
        else if (probe == perfectProbe) {
            // Perfect can upgrade a Hit, but nothing here ever lowers a status.
            if (note.status == Note.NoteStatus.Hot || note.status == Note.NoteStatus.Hit)
                note.status = Note.NoteStatus.Perfect;
        }
    }

    public void ProbeDisable(NoteTriggerProbe probe) {
    }
}
