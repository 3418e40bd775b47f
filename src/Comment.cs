/*
 * Attaches an Inspector-editable note, tagged with a context and author, to a GameObject.
 */
using UnityEngine;

[AddComponentMenu("Uber/Misc/Comment")]
public class Comment : MonoBehaviour
{
	public enum Contexts {General, Design, Art, Engineering};

	public Contexts Context;
	public string Author;
	[TextArea]
	public string Text;
}
