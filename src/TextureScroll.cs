/*
 * Scrolls the main texture of a pooled material clone horizontally. It borrows the clone on enable
 * and returns it on disable, and disables itself with a warning if the material or the pool is
 * missing.
 */
using UnityEngine;

[AddComponentMenu("Uber/Render/Material/TextureScroll")]
public class TextureScroll : MonoBehaviour 
{

	[UnityEngine.Serialization.FormerlySerializedAs( "MaterialToScroll" )]
	public Material materialToScroll;
	public MaterialPool materialPool;
	public float scrollSpeed = 0.5f;
	private Material _scrollMaterial;

	private void OnEnable ()
	{
		if( materialToScroll == null ) {
			Debug.LogWarningFormat( this, "{0} does not have a material assigned.  Disabling.", this );
			enabled = false;
			return;
		}
		if( materialPool == null ) {
			Debug.LogWarningFormat( this, "{0} does not have a material pool assigned.  Disabling.", this );
			enabled = false;
			return;
		}
		_scrollMaterial = materialPool.Borrow( this, materialToScroll );
	}
	private void OnDisable ()
	{
		// _scrollMaterial stays null when OnEnable bailed out before borrowing, so nothing is
		// returned then.
		if( materialPool != null && _scrollMaterial != null ) materialPool.Return( this, materialToScroll, _scrollMaterial );
	}

	private void Update ()
	{
		// The offset wraps within [0, 1) every 1/scrollSpeed seconds: a speed of 0.5 at 3 s gives
		// 1.5 mod 1 = 0.5.
		var offset = (Time.time * scrollSpeed) % 1f;
		_scrollMaterial.SetTextureOffset( "_MainTex", new Vector2 (offset, 0f) );
	}
}
