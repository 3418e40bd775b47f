/*
 * Switches target according to whether the source sphere collider overlaps anything on the chosen
 * layers, checked every frame. The source is resolved lazily: the assigned collider or this
 * object's own Collider. Only sphere colliders are tested; any other type is logged once and never
 * overlaps. With cleanup, target is also switched off when there is no overlap and when this
 * component is disabled.
 */
using UnityEngine;

using Debug = UnityEngine.Debug;

[AddComponentMenu("Uber/Enable/EnableOnCollision")]
public class EnableOnCollision : MonoBehaviour {
  public GameObject target;
  public Collider   source;
  public LayerMask  layers = ~0;
  public bool       cleanup = true;

  private enum ColliderType {
    Unknown, None,
    Sphere,
  }

  private SphereCollider  _sourceSphere;

  private ColliderType    _sourceType = ColliderType.Unknown;

  private void Update() {
    if (target == null) return;

    UpdateSource();

    bool  overlap = false;

    switch (_sourceType) {
      case ColliderType.Sphere: {
        // The sphere's center is local to the source transform, so it is moved into world space
        // before the check.
        Vector3 center = source.transform.TransformPoint(_sourceSphere.center);
        overlap = Physics.CheckSphere(center, _sourceSphere.radius, layers);
        break;
      }
    }

    // Without cleanup only overlaps are written, so target stays on after the overlap ends.
    if (cleanup | overlap) target.SetActive(overlap, this);
  }

  private void UpdateSource() {
    // Resolution reruns only while the type is still Unknown or the source has gone null. A None
    // result from a non-sphere collider sticks, so its error is not repeated every frame.
    if (_sourceType != ColliderType.Unknown && source != null) return;

    source = source.Unwrap() ?? GetComponent<Collider>();

    if (source == null) return;

    _sourceSphere = source as SphereCollider;

    if (_sourceSphere != null) {
      _sourceType = ColliderType.Sphere;
    } else {
      Debug.LogError("Only sphere colliders are currently supported by "
        +"EnableOnCollision (Invalid source on "
        +name+")", this);
      _sourceType = ColliderType.None;
    }
  }

  private void OnDisable() {
    if (cleanup && target) target.SetActive(false, this);
  }
}
