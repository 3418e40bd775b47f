/*
 * Each frame, finds a transform by label and moves one transform onto the other's pose, with
 * position and rotation scaled separately; invert chooses which one moves. With resetOnDisable,
 * OnEnable records the local pose of the moving transform and OnDisable restores it.
 */
using UnityEngine;

[AddComponentMenu("Uber/Misc/PinGlue")]
public class PinGlue : MonoBehaviour
{
    public Label label;
    public Transform labelParent;
    public Transform output;

    private Transform _pin;
    private Transform _recorded;
    private Vector3 _originalPos;
    private Quaternion _originalRot;

    public bool position = true;
    [Range(0, 1)]
    public float positionScale = 1;

    public bool rotation = true;
    [Range(0, 1)]
    public float rotationScale = 1;

    [Tooltip("Attach the pin to the output instead of the other way around")]
    public bool invert = false;
    public bool resetOnDisable = false;
    [Tooltip("Applies the glue once when enabled.")]
    public bool once = false;

    private bool _applied = false;

    private void OnEnable()
    {
        if (resetOnDisable)
        {
            // The pin is looked up again only when none is held, then the transform that will move
            // is recorded.
            _pin = _pin.Unwrap() ?? Pin.FindOne<Transform>(label, labelParent);
            output = output.Unwrap() ?? transform;
            _recorded = invert ? _pin : output;

            if (_recorded != null)
            {
                _originalPos = _recorded.localPosition;
                _originalRot = _recorded.localRotation;
            }
        }

        _applied = false;
    }

    private void OnDisable()
    {
        if (resetOnDisable)
        {
            // Only the transform whose values were recorded is put back.
            if (_recorded != null)
            {
                if (position) _recorded.localPosition = _originalPos;
                if (rotation) _recorded.localRotation = _originalRot;
            }
        }
    }

    private void Update()
    {
        // _applied is cleared in OnEnable, so once applies the glue once per enable.
        if (once && _applied) return;

        _pin = Pin.FindOne<Transform>(label, labelParent);

        if (_pin != null)
        {
            output = output.Unwrap() ?? transform;

            Transform current = invert ? _pin : output;
            Transform target = invert ? output : _pin;
            // With no parent, target's local position is already in world space.
            Transform tp = target.parent;

            if (position)
            {
                // Scaling the local position pulls the result toward the parent's origin: local
                // (2,0,0) with scale 0.5 lands at the parent's point (1,0,0).
                current.position = tp != null ? tp.TransformPoint(target.localPosition * positionScale) : target.localPosition * positionScale;
            }
            if (rotation)
            {
                // Scale 0 keeps the parent's rotation (identity at the root); scale 1 matches
                // target exactly.
                current.rotation = Quaternion.SlerpUnclamped(current.parent?.rotation ?? Quaternion.identity, target.rotation, rotationScale);
            }

            // Set only after a pin is found, so once keeps retrying until a lookup succeeds.
            _applied = true;
        }
    }
}
