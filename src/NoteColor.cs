/*
 * Holds a color for a note, along with an optional second NoteColor to share.
 */
using UnityEngine;

[AddComponentMenu("Uber/Note/NoteColor")]
public class NoteColor : MonoBehaviour
{
    public Color color;
    [Tooltip("Use a different note color for the color.  Only allows one level of indirection.")]
    public NoteColor share;
}
