/*
 * Tags a spawned object with the note it belongs to, as NotePrefabMotor does on each spawn.
 */
using UnityEngine;

[AddComponentMenu("Uber/Note/NoteRef")]
public class NoteRef : MonoBehaviour {
    public Note note;
}
