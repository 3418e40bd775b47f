/*
 * Builds a ribbon mesh from world-space snapshots of a base and a tip transform taken as this
 * object moves, and draws it through a separate root-level Trail object. Each LateUpdate decides
 * whether to emit, then adds a new point or drags the newest one along, marks stroke breaks, and
 * drops points whose retire time has passed. WriteMesh then rebuilds the whole mesh from the
 * points that remain. Emission can be set through Emit, or starts as a short burst when speed
 * reaches _minSpeed. Awake must run before OnEnable, because it creates the trail object and mesh
 * that the other methods use.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Build a trail mesh between a base and a tip transform
/// </summary>
[AddComponentMenu("Uber/Effects/MeleeWeaponTrail")]
public class MeleeWeaponTrail : MonoBehaviour
{
	/// <summary>
	/// Emit a trail
	/// </summary>
	public bool Emit
	{
		set
		{
			_emit = value;
		}
	}

	[SerializeField]
	private bool _emit = true;
	[SerializeField]
	private float _emitTime = 0f;
	[SerializeField]
	private Material _material = null;
	[SerializeField]
	private float _lifeTime = 1.0f;
	[SerializeField]
	private Gradient _colorOverTime = null;
	[SerializeField]
	private Gradient _colorBySpeed = null;
	[SerializeField]
	private float[] _sizes = null;
	[SerializeField]
	private float _minSpeed = 4.0f;
	[SerializeField]
	private float _minVertexDistance = 0.1f;
	[SerializeField]
	private float _maxVertexDistance = 10.0f;
	[SerializeField]
	private float _maxAngle = 3;
	[SerializeField]
	private bool _autoDestruct = false;
	[SerializeField]
	private Transform _base = null;
	[SerializeField]
	private Transform _tip = null;

	public struct Point
	{
		/// <summary>
		/// Time at which this point should retire
		/// </summary>
		public float retireTime;
		/// <summary>
		/// Color of this point at creation time
		/// </summary>
		public Color color;
		/// <summary>
		/// Base position in world space
		/// </summary>
		public Vector3 basePosition;
		/// <summary>
		/// Tip position in world space
		/// </summary>
		public Vector3 tipPosition;
		/// <summary>
		/// Break the line at this point going to the next
		/// </summary>
		public bool lineBreak;
	}

	private List<Point> _points = new List<Point>();
	private GameObject _trailObject;
	private Mesh _trailMesh;
	private Vector3 _lastPosition, _lastEmitPosition;
	private float _moveSpeed = 0;
	private float _smoothedMoveSpeed = 0;
	private bool _lastFrameEmit = true;
	
	// Faux-lambda
	private PointExpired _pointExpired = new PointExpired();
	/// <summary>
	/// A single predicate instance is reused for RemoveIf; now is set to the current time just
	/// before each call, and a point counts as expired once its retire time has arrived.
	/// </summary>
	private class PointExpired : IFunc<Point, bool>
	{
		public float now;
		public bool Eval(Point point) { return point.retireTime <= now; }
	}
	
	private void Awake()
	{
		// The trail object is kept unparented with an identity transform, so the world-space point
		// positions can be written as vertices unchanged.
		_trailObject = new GameObject("Trail");
		_trailObject.transform.parent = null;
		_trailObject.transform.position = Vector3.zero;
		_trailObject.transform.rotation = Quaternion.identity;
		_trailObject.transform.localScale = Vector3.one;
		_trailObject.AddComponent(typeof(MeshFilter));
		_trailObject.AddComponent(typeof(MeshRenderer));
		_trailObject.GetComponent<Renderer>().material = _material;
		_trailMesh = new Mesh();
		_trailMesh.name = name + "TrailMesh";
		_trailMesh.MarkDynamic();
		_trailObject.GetComponent<MeshFilter>().mesh = _trailMesh;
	}

	private void OnEnable()
	{
		_lastEmitPosition = _lastPosition = transform.position;
		_trailObject.SetActive(true, this);
	}

	private void OnDisable()
	{
		if(_trailObject != null) _trailObject.SetActive(false, this);
		_trailMesh.Clear();
	}
	
	private void OnDestroy()
	{
		if (_trailObject != null) Destroy(_trailObject);
		Destroy(_trailMesh);
	}

	private List<Vector3> newVertices = new List<Vector3>();
	private List<Vector2> newUV = new List<Vector2>();
	private List<int> newTriangles = new List<int>();
	private List<Color> newColors = new List<Color>();

	private void LateUpdate()
	{
		// Speed in units per second comes from this object's movement over the frame, not from the
		// tip's movement.
		_moveSpeed = (_lastPosition - transform.position).magnitude / Time.deltaTime;
		_lastPosition = transform.position;

		// While not emitting, reaching _minSpeed starts a 0.25 second burst, but only once any
		// earlier countdown has run out.
		if (!_emit && _minSpeed > 0 && _emitTime <= Time.deltaTime)
		{
			if (_moveSpeed >= _minSpeed)
			{
				_emit = true;
				_emitTime = 0.25f;
			}
		}

		if (_minSpeed > 0)
		{
			if (!_emit)
			{
				_smoothedMoveSpeed = 0;
			}
			else
			{
				// The smoothed excess over _minSpeed rises at once to the current value but falls
				// by at most 4 units per second.
				float revert = _smoothedMoveSpeed - (Time.deltaTime * 4);
				float current = _moveSpeed - _minSpeed;
				_smoothedMoveSpeed = Mathf.Max(current, revert);
			}
		}

		if (_emit && (_emitTime != 0))
		{
			_emitTime -= Time.deltaTime;

			// A countdown that lands exactly on zero is pushed to -1, because zero would mean
			// unlimited emission. Example: 0.25 with steps of 0.1 goes 0.15, 0.05, -0.05, and then
			// emission stops.
			if (_emitTime == 0)
				_emitTime = -1;

			if (_emitTime < 0)
				_emit = false;
		}

		// Returns this object to the pool once emission has stopped and every point has expired.
		if (!_emit && _points.Count == 0 && _autoDestruct)
		{
			PrefabPool.Retire(this, this);
			return;
		}

		float emitMoved = (_lastEmitPosition - transform.position).magnitude;
		
		if (_emit)
		{
			if (emitMoved > _minVertexDistance)
			{
				Color trailColorBySpeed = Color.white;
				
				if (_minSpeed > 0)
				{
					// The gradient position is the smoothed excess divided by three times
					// _minSpeed; with _minSpeed 4 and a smoothed excess of 6 it samples 0.5.
					trailColorBySpeed = _colorBySpeed.Evaluate(_smoothedMoveSpeed / (_minSpeed * 3));
				}
				
				bool createNew = false;

				// A new point is made when there is too little history to judge a bend, when the
				// tip's path turned by more than _maxAngle degrees, or when this object moved
				// further than _maxVertexDistance. Otherwise the newest point is moved to the
				// current base and tip.
				if (_points.Count < 3)
				{
					createNew = true;
				}
				else
				{
					Vector3 lastLastMovement = _points[_points.Count - 2].tipPosition - _points[_points.Count - 3].tipPosition;
					Vector3 lastMovement = _points[_points.Count - 1].tipPosition - _points[_points.Count - 2].tipPosition;

					if (Vector3.Angle(lastLastMovement, lastMovement) > _maxAngle || emitMoved > _maxVertexDistance)
						createNew = true;
				}

				if (createNew)
				{
					Point p = new Point();
					p.basePosition = _base.position;
					p.tipPosition = _tip.position;
					p.retireTime = Time.time + _lifeTime;
					p.color = trailColorBySpeed;

					_points.Add(p);
					// _lastEmitPosition changes only when a point is added, so emitMoved keeps
					// growing across frames that only drag the newest point.
					_lastEmitPosition = transform.position;

				}
				else
				{
					ResetEndpoint();
				}
			}
			else
			{
				// Below _minVertexDistance the newest point still follows the blade, so the end of
				// the trail stays attached.
				if (_points.Count > 0)
				{
					ResetEndpoint();
				}
			}
		}

		// If we have nodes and just became deactivated, break the last node's stroke
		if (!_emit && _lastFrameEmit && _points.Count > 0)
		{
			var last = _points[_points.Count - 1];
			// List elements are struct copies, so the point is rebuilt with lineBreak set and
			// stored back; WriteMesh then builds no triangles between it and the next stroke.
			_points[_points.Count - 1] = new Point { retireTime = last.retireTime, color = last.color, basePosition = last.basePosition, tipPosition = last.tipPosition, lineBreak = true };
		}

		_lastFrameEmit = _emit;

		_pointExpired.now = Time.time;
		_points.RemoveIf(_pointExpired);

		WriteMesh();
	}

	private void WriteMesh()
	{
		var points = _points;

		_trailMesh.Clear();

		// A single point cannot form a quad, so the mesh stays empty.
		if (points.Count <= 1)
			return;
		
		newVertices.Clear();
		newUV.Clear();
		newTriangles.Clear();
		newColors.Clear();

		float now = Time.time;
		for (int i = 0; i < points.Count; i++)
		{
			var p = points[i];
			// The fraction is 0 when the point was made and 1 when it retires.
			float timeFrac = 1.0f - (p.retireTime - now) / _lifeTime;
			Color tColor = _colorOverTime.Evaluate(timeFrac) * p.color;

			var currentSize = 0f;
			if (_sizes != null && _sizes.Length > 0)
			{
				// Example: three sizes and a timeFrac of 0.25 give f 0.5, a 0, b 1 and q 0.5, so
				// the width lies midway between the first two sizes.
				var f = timeFrac * (_sizes.Length - 1);
				var a = Mathf.Floor(f);
				var b = Mathf.Clamp(Mathf.Ceil(f), 1, _sizes.Length - 1);
				var q = Mathf.InverseLerp(a, b, f);

				if (a >= _sizes.Length) a = _sizes.Length - 1;
				if (a < 0) a = 0;
				if (b >= _sizes.Length) b = _sizes.Length - 1;
				if (b < 0) b = 0;

				currentSize = Mathf.Lerp(_sizes[(int)a], _sizes[(int)b], q);
			}

			var span = p.tipPosition - p.basePosition;
			// Each end is pushed out along the base-to-tip line by half the size times its length,
			// so size 0 keeps the blade length and size 1 doubles it.
			newVertices.Add(p.basePosition - (span * (currentSize * 0.5f)));
			newVertices.Add(p.tipPosition + (span * (currentSize * 0.5f)));
			
			newColors.Add(tColor);
			newColors.Add(tColor);
			
			// U runs from 0 at the oldest point up to (n-1)/n at the newest point.
			float texIdxCoord = (float)i / points.Count;
			newUV.Add(new Vector2(texIdxCoord, 0));
			newUV.Add(new Vector2(texIdxCoord, 1));

			// Even vertices lie on the base and odd ones on the tip. Each pair joins the previous
			// pair with two triangles, unless the line breaks after the previous point.
			if (i > 0 && !points[i - 1].lineBreak) // only build indices once both verts are ready
			{
				// Example i = 1: the triangles (0,1,2) and (3,2,1) cover the quad between the
				// first and second points.
				newTriangles.Add(i * 2 - 2);
				newTriangles.Add(i * 2 - 1);
				newTriangles.Add(i * 2);

				newTriangles.Add(i * 2 + 1);
				newTriangles.Add(i * 2);
				newTriangles.Add(i * 2 - 1);
			}
		}
		
		_trailMesh.SetVertices(newVertices);
		_trailMesh.SetColors(newColors);
		_trailMesh.SetUVs(0, newUV);
		_trailMesh.SetTriangles(newTriangles, 0);
	}

	private void ResetEndpoint()
	{
		var old = _points[_points.Count - 1];
		// The point keeps its retire time, color and line break while its ends move to the current
		// base and tip, so a dragged point does not live any longer.
		_points[_points.Count - 1] = new Point { retireTime = old.retireTime, color = old.color, basePosition = _base.position, tipPosition = _tip.position, lineBreak = old.lineBreak };
	}
}
