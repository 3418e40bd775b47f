/*
 * Keeps a log of note events on an object: each Record call appends an Entry with the note, its
 * status, a motor or source, and the conductor's track time and beat. Enabling or disabling logs
 * an entry credited to EnablePump.curEnabler, and the static Record finds or adds the history on a
 * ledger object.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Uber/Note/DebugNoteHistory")]
public class DebugNoteHistory : MonoBehaviour
{
  [System.Serializable]
  public struct Entry
  {
    public Object motor;
    public Note note;
    public Note.NoteStatus status;
    public Other other;
    public float time;
    public float beat;
  }
  public List<Entry> past = new List<Entry>();

  void OnEnable()
  {
    Record(null, EnablePump.curEnabler, Other.Enable);
  }
  void OnDisable()
  {
    Record(null, EnablePump.curEnabler, Other.Disable);
  }

  public enum Other
  {
    Nothing,
    Enable,
    Disable,
  }

  public void Record(Note note, Object source = null, Other other = Other.Nothing)
  {
    Entry entry;
    entry.motor = source.Unwrap() ?? (note ? note.motor : null); 
    entry.note = note;
    // A null note, as in the enable and disable entries, is logged with Inactive status.
    entry.status = note ? note.status : Note.NoteStatus.Inactive;
    entry.other = other;
    entry.time = Conductor.trackPlayTime;
    entry.beat = Conductor.currentBeat;
    past.Add(entry);
  }

  public static void Record(Note note, GameObject ledger, Behaviour source = null, Other other = Other.Nothing)
  {
    if(null == ledger)
    {
      Debug.LogError(string.Format("Note {0} does not have a ledger", note.name), note);
      return;
    }
    var history = ledger.gameObject.EnsureComponent<DebugNoteHistory>();
    history.Record(note, source, other);
  }
}
