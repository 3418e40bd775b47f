/*
 * Shows the state of one note by switching on the child object that matches its status, and
 * switches all of them off when disabled so a pooled instance starts clean on its next spawn.
 */
using UnityEngine;

[AddComponentMenu("Uber/Note/NoteIndicator")]
public class NoteIndicator : MonoBehaviour {
    public Note note { get; set; }
    public GameObject onHit;
    public GameObject onPerfect;
    public GameObject onMiss;
    public GameObject onHot;

    void OnDisable() {
        if (onHit != null)
            onHit.SetActive(false, this);

        if (onPerfect != null)
            onPerfect.SetActive(false, this);

        if (onMiss != null)
            onMiss.SetActive(false, this);

        if (onHot != null)
            onHot.SetActive(false, this);
    }

    /// <summary>
    /// Objects are only turned on here, so after Hot and then Hit both stay active until OnDisable.
    /// Statuses with no case, such as Warmup, change nothing.
    /// </summary>
    public void NoteStatusChanged() {
        GameObject statusObject = null;

        switch (note.status) {
            case Note.NoteStatus.Hit:
                statusObject = onHit;
                break;
            case Note.NoteStatus.Perfect:
                statusObject = onPerfect;
                break;
            case Note.NoteStatus.Miss:
                statusObject = onMiss;
                break;
            case Note.NoteStatus.Hot:
                statusObject = onHot;
                break;
        }

        if (statusObject != null)
            statusObject.SetActive(true, this);
    }
}
