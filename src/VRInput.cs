using UnityEngine;

/// <summary>
/// The VR pointer: each frame it takes, along this transform's forward, the nearest enabled
/// hotspot within maxAngle and marks where it meets it.
/// </summary>
[AddComponentMenu("Lanritro/VR/VRInput")]
public class VRInput : MonoBehaviour
{
  [Tooltip("Largest angle in degrees between the pointer and a hotspot that still counts as on it.")]
  public float maxAngle = 5;

  private static VRInput _self;
  private VRHotspot _hotspot;

  /// <summary>
  /// The enabled pointer, or null.
  /// </summary>
  public static VRInput Self { get { return _self.Unwrap(); } }

  /// <summary>
  /// The enabled hotspot the pointer is on, or null.
  /// </summary>
  public VRHotspot hotspot
  {
    get { return _hotspot != null && _hotspot.isActiveAndEnabled ? _hotspot : null; }
  }

  void OnEnable()
  {
    _self = this;
  }

  void OnDisable()
  {
    if (_self == this)
      _self = null;

    SetHotspot(null);
  }

  void Update()
  {
    Vector3 origin = transform.position;
    Vector3 forward = transform.forward;

    VRHotspot nearest = null;
    float nearestDistance = float.MaxValue;

    foreach (VRHotspot hs in VRHotspot.enabledHotspots)
    {
      Vector3 toHotspot = hs.transform.position - origin;
      float distance = toHotspot.magnitude;

      if (distance >= nearestDistance || Vector3.Angle(forward, toHotspot) > maxAngle)
        continue;

      nearest = hs;
      nearestDistance = distance;
    }

    SetHotspot(nearest);

    if (nearest != null)
    {
      // The point on the pointer's line nearest the hotspot, facing as the hotspot does.
      Vector3 toHotspot = nearest.transform.position - origin;

      nearest.hit = new VRHotspot.Hit {
        position = origin + forward * Vector3.Dot(toHotspot, forward),
        rotation = nearest.transform.rotation,
      };
    }
  }

  void SetHotspot(VRHotspot hs)
  {
    if (_hotspot != hs && _hotspot != null)
      _hotspot.hit = null;

    _hotspot = hs;
  }
}
