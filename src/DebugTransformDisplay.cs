/*
 * Each frame, writes a title and another object's world position, rotation as Euler angles and
 * local scale into this object's TextMesh, showing only the parts whose flags are set.
 */
using UnityEngine;

[AddComponentMenu("Uber/Debug/DebugTransformDisplay")]
public class DebugTransformDisplay : MonoBehaviour
{
	public string Title;
	public GameObject ObjToShow;
	public bool ShowPosition, ShowRotation, ShowScale;
	TextMesh tm;

	// Use this for initialization
	void Awake ()
	{
		tm = GetComponent<TextMesh>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Without a TextMesh nothing is shown; ObjToShow must be assigned whenever a Show flag is
		// on.
		if (tm)
		{
			tm.text = Title + "\r\n";
			if (ShowPosition)
			tm.text += "Pos: " + ObjToShow.transform.position + "\r\n";
			if (ShowRotation)
			tm.text += "Rot: " + ObjToShow.transform.rotation.eulerAngles + "\r\n";
			if (ShowScale)
			tm.text += "Scale: " + ObjToShow.transform.localScale;
		}
	}
}
