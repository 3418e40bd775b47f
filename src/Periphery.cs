/*
 * Flashes a left or right edge renderer when a note lands outside the camera's horizontal view,
 * coloured by the hit or chop gradient over `duration` seconds. Note records the side, start time
 * and gradient and enables the component. Update fades each active side and disables itself once
 * neither side is running, so it only updates during a flash.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class Periphery: MonoBehaviour
{
	[SerializeField]
	private float duration = 1.0f;
	[SerializeField]
	private float fieldOfView = 45.0f;

	private struct Side
	{
		public Renderer renderer;
		public float time;
		/// <summary>
		/// 0 selects hitGradient and 1 selects chopGradient.
		/// </summary>
		public int gradientIndex;
	}

	private Side[] sides = new Side[2];
	private Gradient[] gradients = new Gradient[2];
	public Gradient hitGradient;
	public Gradient chopGradient;

	public Renderer left;
	public Renderer right;

	private MaterialPropertyBlock _matBlock;
	private float _fovSin;
	private int _colorID;

	public void Note(bool hit, Vector3 position)
	{
		float dot = Vector3.Dot(transform.right, (position - transform.position).normalized);
		float sinDot = Mathf.Abs(dot);

		// Inside half the field of view the note is visible; with 45 degrees, that is |dot| <
		// sin(22.5°) ≈ 0.383 in front of the camera.
		if (sinDot < _fovSin && Vector3.Dot(transform.forward, position - transform.position) > 0)
		{
			return;
		}

		enabled = true;

		// A positive dot with the camera's right axis puts the note on the right side, which is
		// index 1.
		int side = (dot > 0) ? 1 : 0;
		// A time above zero marks the side active, and Update sets it to -1 when it finishes.
		sides[side].time = Time.time;
		sides[side].gradientIndex = (hit) ? 0 : 1;
	}

	void Awake()
	{
		_matBlock = new MaterialPropertyBlock();

		sides[0].renderer = left;
		sides[1].renderer = right;
		left.gameObject.SetActive(false);
		right.gameObject.SetActive(false);
		gradients[0] = hitGradient;
		gradients[1] = chopGradient;
		_colorID = Shader.PropertyToID("_Color");
		_fovSin = Mathf.Sin(Mathf.Deg2Rad * fieldOfView * 0.5f);
		// Starts disabled until Note turns it on.
		enabled = false;
	}

	void Update()
	{
		bool on = false;
		float now = Time.time;

		for (int i = 0; i < sides.Length; ++i)
		{
			float start = sides[i].time;

			if (start > 0)
			{
				Gradient gradient = gradients[sides[i].gradientIndex];
				Renderer rend = sides[i].renderer;
				// With duration 1, a flash started 0.25 s ago samples the gradient at 0.25.
				float progress = (now - start) / duration;

				if (progress >= 1.0f)
				{
					rend.gameObject.SetActive(false);
					sides[i].time = -1;
				}
				else
				{
					_matBlock.SetColor(_colorID, gradient.Evaluate(progress));
					rend.gameObject.SetActive(true);
					rend.SetPropertyBlock(_matBlock);
					on = true;
				}
			}
		}

		if (!on)
		{
			enabled = false;
		}
	}
}
