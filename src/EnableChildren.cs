/*
 * Sets the active state of the children of root, or of this object, on enable and on disable;
 * invert swaps which event turns them on. Without deep it loops over the direct children. With
 * deep it walks the whole tree, handing the state to Visit through _walkOn.
 */
using UnityEngine;

[AddComponentMenu("Uber/Enabler/EnableChildren")]
public class EnableChildren : MonoBehaviour, Walk.ITreeVisitor
{
	[Tooltip("Root game object.  Leave empty to use this game object.")]
	public GameObject root = null;
	[Tooltip("Recursively apply to all children in the hierarchy")]
	public bool deep = false;
	[Tooltip("Invert enable/disable state")]
	public bool invert = false;
	[Tooltip("Immediately turn back off")]
	public bool flash = false;
	[Tooltip("Apply on enable")]
	public bool onEnable = true;
	[Tooltip("Apply on disable")]
	public bool onDisable = true;

	/// <summary>
	/// Set just before Walk.Tree runs, because Visit receives only the node.
	/// </summary>
	bool _walkOn;

	void OnEnable() {
		if (onEnable)
			Apply(!invert);
	}

	void OnDisable() {
		if (onDisable)
			Apply(invert);
	}

	private void Apply(bool on) {
		if (deep) {
			_walkOn = on;
			Walk.Tree<EnableChildren>(root.Unwrap() ?? gameObject, this);
		}
		else {
			foreach (GameObject child in Walk.Children(root.Unwrap() ?? gameObject)) {
				child.SetActive(on, this);
				// Flash activates and then reverts the child within the same call.
				if (flash)
					child.SetActive(!on, this);
			}
		}
	}

	bool Walk.ITreeVisitor.Visit(GameObject node)
	{
		node.SetActive(_walkOn, this);
		if (flash)
			node.SetActive(!_walkOn, this);
		return true;
	}
}
