/*
 * Swaps the shared material of target and of each entry in targets to material on enable, and puts
 * the saved materials back on disable.
 */
using UnityEngine;

[AddComponentMenu("Uber/Enable/MaterialOnEnable")]
public class MaterialOnEnable : MonoBehaviour {
  [Tooltip("Material to be applied to the target.")]
  public  Material    material;
  public  Renderer    target;
  public  Renderer[]  targets;

  private bool        _hasTarget;
  private Material[]  _oldMaterials;

  private void OnEnable() {
    // Allocated once, at the first enable. For example, a target plus 3 targets give 4 slots:
    // target in slot 0 and targets in slots 1 to 3.
    if (_oldMaterials == null)
      _oldMaterials = new Material[(targets?.Length ?? 0) + (target != null ? 1 : 0)];

    if (target != null) {
      _oldMaterials[0] = target.sharedMaterial;
      target.sharedMaterial = material;
      // Once set, _hasTarget stays true, so targets keep the same slots.
      _hasTarget = true;
    }

    int     offset = _hasTarget ? 1 : 0;

    for (int i = 0; i < (targets?.Length ?? 0); i++) {
      var     t = targets[i];

      if (t != null) {
        _oldMaterials[i + offset] = t.sharedMaterial;
        t.sharedMaterial = material;
      }
    }
  }

  private void OnDisable() {
    if (target != null) {
      target.sharedMaterial = _oldMaterials[0];
    }

    int     offset = _hasTarget ? 1 : 0;

    for (int i = 0; i < (targets?.Length ?? 0); i++) {
      var     t = targets[i];

      // Null entries are skipped, just as when saving.
      if (t != null) t.sharedMaterial = _oldMaterials[i + offset];
    }
  }
}
