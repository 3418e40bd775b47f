/*
 * Marks a note as missed when one of its probes turns on while the note is live. It watches both
 * probes only while enabled. The hit probe spoils a Hot note, and the perfect probe also spoils
 * one already at Hit.
 */
using UnityEngine;

[AddComponentMenu("Uber/Note/NoteAvoidTrigger")]
public class NoteAvoidTrigger : MonoBehaviour, EnableSyncProbe.IWatcher
{
    public Note note { get; set; }
    public EnableSyncProbe hitProbe;
    public EnableSyncProbe perfectProbe;

    void OnEnable()
    {
        hitProbe.AddSync(this);
        perfectProbe.AddSync(this);
    }

    void OnDisable()
    {
        hitProbe.RemoveSync(this);
        perfectProbe.RemoveSync(this);
    }

    void EnableSyncProbe.IWatcher.ProbeDelta(EnableSyncProbe probe, bool on)
    {
        // Only a probe turning on matters; turning off is ignored.
        if (!on)
        {
            return;
        }

        if (probe == hitProbe)
        {
            if (note.status == Note.NoteStatus.Hot)
            { 
                note.status = Note.NoteStatus.Miss;
            }
        }
        else if (probe == perfectProbe)
        {
            if (note.status == Note.NoteStatus.Hot
            ||  note.status == Note.NoteStatus.Hit)
            { 
                note.status = Note.NoteStatus.Miss;
            }
        }
    }

    void EnableSyncProbe.IWatcher.ProbeDestroy(EnableSyncProbe probe)
    {
    }
}
