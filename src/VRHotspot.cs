using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// A spot the VR pointer can rest on while this is enabled.
/// </summary>
[AddComponentMenu("Lanritro/VR/VRHotspot")]
public class VRHotspot : MonoBehaviour
{
  public class Hit
  {
    public Vector3 position;
    public Quaternion rotation;
  }

  private static List<VRHotspot> _enabledHotspots = new List<VRHotspot>();

  public static List<VRHotspot> enabledHotspots { get { return _enabledHotspots; } }

  /// <summary>
  /// Where the pointer meets this hotspot, set by VRInput; null while the pointer is elsewhere.
  /// </summary>
  public Hit hit { get; set; }

  void OnEnable()
  {
    _enabledHotspots.Add(this);
  }

  void OnDisable()
  {
    _enabledHotspots.Remove(this);
    hit = null;
  }
}
