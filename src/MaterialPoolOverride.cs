/*
 * While enabled, swaps a renderer's shared material for a pooled clone, using this object's
 * renderer when target is unset. On disable it returns the clone to the pool and, if
 * resetOnDisable is set, restores the material the pool hands back.
 */
using UnityEngine;

[AddComponentMenu("Uber/Render/Material/MaterialPoolOverride")]
public class MaterialPoolOverride : MonoBehaviour 
{
	[Tooltip("Return the material to its previous state on disable.  Only disable if you really know what you are doing.")]
	public bool resetOnDisable = true;
	public MaterialPool pool;
	public Renderer target;
	private Material _clone;
	private void OnEnable ()
	{
		var renderer = target.Unwrap() ?? GetComponent<Renderer>();
		_clone = pool.Borrow( this, renderer.sharedMaterial );
		renderer.sharedMaterial = _clone;
	}
	private void OnDisable ()
	{
		// Only the clone is passed, so the pool finds the source through its clone-to-source map.
		var material = pool.Return( this, null, _clone );
		_clone = null;
		if( resetOnDisable ) {
			var renderer = target.Unwrap() ?? GetComponent<Renderer>();
			renderer.sharedMaterial = material;
		}
	}
}
