/*
 * Blacks out the main camera and each camera under it. It parents a cube with the fade material
 * around each camera and attaches a Blanker that animates the cube's alpha. While the cube is
 * nearly opaque, the Blanker culls every layer; otherwise it uses the camera's saved mask. When a
 * reverse fade reaches zero, the Blanker stops and either hands its cube back as the shared spare
 * or destroys it. Disabling CameraBlank starts those reverse fades only when permanent is off.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Uber/Render/CameraBlank")]
public class CameraBlank : MonoBehaviour 
{
	public bool permanent = true;
	public float fadeTime = 0.5f;
	public Material fadeMaterial = null;

	private void OnEnable ()
	{
		var cams = Camera.main.gameObject.GetComponentsInChildren<Camera>();
		foreach( var c in cams ) {
			// The static box is a single spare cube: one is built when none is cached, and it is
			// cleared after each assignment so every camera ends up with its own cube.
			if( !box ) CreateBox();
			var blanker = c.gameObject.AddComponent<Blanker>();

			box.transform.SetParent( c.transform, false );
			// Three times the near clip distance puts the cube's faces at 1.5 times that distance
			// from the camera. For example, a near clip of 0.3 gives a 0.9 cube whose faces are
			// 0.45 away.
			float w = c.nearClipPlane * 3f;
			box.transform.localScale = new Vector3( w, w, w );
			blanker.renderer = box.GetComponent<MeshRenderer>();
			blanker.camera = c;
			blanker.cameraMask = c.cullingMask;
			blanker.fadeTime = fadeTime;
			blanker.owner = this;

			box.SetActive( true, this );
			box = null;

			_blankers.Add( blanker );
		}
	}
	private void OnDisable ()
	{
		if( !permanent ) {
			foreach( var b in _blankers ) {
				if( b != null ) b.Fade();
			}
			_blankers.Clear();
		}
	}

	private void CreateBox ()
	{
		box = GameObject.CreatePrimitive (PrimitiveType.Cube);
		// The cube starts inactive under this object and is activated only once it is attached to
		// a camera.
		box.SetActive( false, this );
		box.transform.SetParent( transform, false );
		var mr = box.GetComponent<MeshRenderer>();
		mr.material = fadeMaterial;
		mr.receiveShadows = false;
		mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		// The collider is removed so the blanking cube takes no part in physics.
		Destroy( box.GetComponent<BoxCollider>() );
	}

	private static GameObject box = null;
	private List<Blanker> _blankers = new List<Blanker>();

	public class Blanker : MonoBehaviour
	{
		public float fadeTime = 0.5f;

		public CameraBlank owner = null;

		public int cameraMask = 0;
		public Camera camera = null;
		public MeshRenderer renderer = null;
		public MeshFilter filter = null;
		public Texture2D black;

		private void OnEnable ()
		{
			black = new Texture2D(1,1,TextureFormat.ARGB32,false);
			_startFade = Time.time;
			_reverse = false;
		}

		public void Fade ()
		{
			_startFade = Time.time;
			_reverse = true;
		}

		private void Update ()
		{
			if( camera == null ) {
				Stop();
				return;
			}
			//render the box, layered on top.
			float fade = curFade;
			// Below 0.99 alpha the camera keeps its saved mask; above that, every layer is culled.
			camera.cullingMask = fade < 0.99f ? cameraMask : 0;
			renderer.material.color = new Color( 0f,0f,0f, fade );
			// A forward fade never ends on its own. Teardown happens only after Fade() has
			// reversed it and the clamped alpha has reached exactly 0.
			if( _reverse && fade == 0f ) Stop();
		}

		private void Stop ()
		{
			var go = renderer.gameObject;
			// The first stopped cube becomes the shared spare again and goes back under its owner,
			// inactive; any further cube is destroyed.
			if( !box ) {
				box = go;
				box.SetActive( false, owner );
				box.transform.SetParent( owner.transform, false );
			}
			else Destroy( go );
			renderer = null;
			Destroy( this );
		}

		private void OnDisable ()
		{
			// Puts the camera's original culling mask back, whether the blanker stopped or was
			// removed.
			if( camera != null ) camera.cullingMask = cameraMask;
			camera = null;
		}

		private float curFade {
			get {
				// Alpha rises linearly from 0 to 1 over fadeTime seconds from _startFade. With
				// fadeTime 0.5, 0.25 s elapsed gives 0.5, and a reversed fade gives 1 minus that.
				float fade = Mathf.Clamp01( Mathf.InverseLerp( _startFade, _startFade + fadeTime, Time.time ) );
				if( _reverse ) {
					fade = 1f - fade;
				}
				return fade;

			}
		}
		private float _startFade;
		private bool _reverse = false;
	}
}
