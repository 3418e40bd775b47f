/*
 * Scales and places a background transform so it covers the foreground renderer's bounds plus a
 * gutter on each side, pushed back by zbias along the foreground's forward axis. Refresh runs on
 * enable and once more through an action deferred with Director.
 */
using UnityEngine;

[AddComponentMenu("Uber/UI/UIBackground")]
public class UIBackground : MonoBehaviour, IAction<object>
{
	public GameObject foreground = null;
	public Transform background = null;
	public Vector4 gutter = Vector4.zero;
	public float zbias = 0.01f;

	[ContextMenu("Refresh")]
	public void Refresh()
	{
		GameObject fgObj = foreground.Unwrap() ?? gameObject;
		Renderer r = fgObj.GetComponent<Renderer>();
		Transform fgXf = fgObj.transform;
		Vector4 cutGutter = gutter;
		TextMesh tm = r.GetComponent<TextMesh>();
		TypogenicText tt;
		Quaternion rot;
		Vector3 size;

		if (tm)
		{
			// TextMesh bounds are taller than the text, so half a character size is taken off the
			// gutter.
			cutGutter.y -= tm.characterSize * 0.5f;
		}

		tt = fgObj.GetComponent<TypogenicText>();

		if (tt)
		{
			// The mesh is rebuilt so the bounds match the current text.
			tt.RebuildMesh();
		}

		// The rotation is reset while measuring, so the axis-aligned bounds give the size along
		// the foreground's own axes.
		rot = fgXf.rotation;
		fgXf.rotation = Quaternion.identity;
		size = r.bounds.size.xy_(tm ? 1.0f : -1.0f);
		fgXf.rotation = rot;
		// The bounds already hold the scale, so only its signs (and the z scale) are applied here.
		size = fgXf.rotation * Vector3.Scale(size, new Vector3(Mathf.Sign(fgXf.localScale.x), Mathf.Sign(fgXf.localScale.y), fgXf.localScale.z)) +
			fgXf.right * Mathf.Sign(fgXf.localScale.x) * (cutGutter.x + cutGutter.z) +
			fgXf.up * Mathf.Sign(fgXf.localScale.y) * (cutGutter.y + cutGutter.w);
		
		Transform bgXf = background.Unwrap() ?? transform;

		// The size is turned into the background's rotation frame before it is used as a scale.
		bgXf.localScale = Quaternion.Inverse(bgXf.rotation) * size;
		// The centre moves by half the gutter difference. For example, gutter (0.2,0,0,0) widens
		// by 0.2 and shifts 0.1 along right.
		bgXf.position = r.bounds.center + fgXf.right * ((cutGutter.x - cutGutter.z) / 2) +
			fgXf.up * ((cutGutter.y - cutGutter.w) / 2) + fgXf.forward * -zbias;
	}

	void OnEnable()
	{
		Refresh();

		Nexus.If<Director>().DeferAction(1, this, this);
	}

	void IAction<object>.Eval(object token)
	{
		Refresh();
	}
}
