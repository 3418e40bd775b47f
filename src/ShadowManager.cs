/*
 * Places, turns, scales and fades a shadow mesh under a set of tracker transforms in each
 * LateUpdate. Position is the trackers' average with its height fixed at ShadowFloorHeight, taken
 * either in world space or relative to this object's parent through GetMatrixRelativeTo. Yaw comes
 * from the first tracker. The lowest tracker height then picks a fraction that shrinks the scale
 * stored in Start and lowers the _Alpha value sent through a material property block.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter)), RequireComponent(typeof(MeshRenderer))]
[AddComponentMenu("Uber/Effects/MeleeWeaponTrail")]
public class ShadowManager : MonoBehaviour
{
    // All Points are tracked in WORLD space
    public Transform[] LocationTrackers;
    public float TrackedHeightMin = 0.0f;
    public float TrackedHeightMax = 5.0f;
    [Range(0f, 1f)]
    public float MinScale = 0.75f;
    [Range(0f, 1f)]
    public float MinAlpha = 0.0f;
    /// <summary>
    /// Position is tracked only while TrackPosition is a valid tracker index, and rotation only
    /// while TrackRotation is at least 0; neither value chooses which tracker is used.
    /// </summary>
    public int TrackPosition = -1;
    public int TrackRotation = -1;
    public bool ShadowInWorldSpace = true;
    public float ShadowFloorHeight = 0.15f;
    private float lastFrac = 0;
    private Vector3 storedScale;
    private MeshRenderer meshRenderer = null;
    private MaterialPropertyBlock shadowAlphaBlock = null;
    private int alphaID = 0;

    // Returns if we traversed up to the parent and are outMat. If not, outMat is identity.
    private bool GetMatrixRelativeTo(Transform parent, Transform input, out Matrix4x4 outMat)
    {
        outMat = Matrix4x4.identity;

        if (parent == null || input == null || input.parent == null)
            return false;

        // Builds input's matrix relative to parent by multiplying each ancestor's local TRS on the
        // left. When input is a direct child of parent, the result is just its own local matrix,
        // and the walk stops at a root without including that root.
        Matrix4x4 mat = Matrix4x4.TRS(input.localPosition, input.localRotation, input.localScale);
        outMat = mat;
        Transform next = input.parent;

        while (next.parent != null && next != parent)
        {
            mat.SetTRS(next.localPosition, next.localRotation, next.localScale);
            outMat = mat * outMat;
            next = next.parent;
        }

        return next == parent;
    }

    void Start()
    {
        meshRenderer = gameObject.GetComponent<MeshRenderer>();
        storedScale = transform.localScale;
        shadowAlphaBlock = new MaterialPropertyBlock();
        alphaID = Shader.PropertyToID("_Alpha");
    }

    void LateUpdate()
    {
        if (LocationTrackers.Length == 0)
            return;

        Vector3 averagePosition = new Vector3(0, 0, 0);
        // Height stays infinite if no tracker height is read, which clamps to the full fraction
        // below and gives the smallest scale and MinAlpha.
        float height = Mathf.Infinity;

        if (TrackPosition >= 0 && TrackPosition < LocationTrackers.Length)
        {
            if (ShadowInWorldSpace)
            {
                averagePosition = new Vector3(0, 0, 0);

                for (int i = 0; i < LocationTrackers.Length; i++)
                    averagePosition += LocationTrackers[i].position;

                averagePosition /= LocationTrackers.Length;

                averagePosition.y = ShadowFloorHeight;
                transform.position = averagePosition;
            }
            else
            {
                Vector3 posTotal = new Vector3(0, 0, 0);
                int posed = 0;

                for (int i = 0; i < LocationTrackers.Length; i++)
                {
                    Matrix4x4 mat = Matrix4x4.identity;
                    if (GetMatrixRelativeTo(transform.parent, LocationTrackers[i], out mat))
                    {
                        // Override rotation
                        if (i == 0 && TrackRotation >= 0)
                        {
                            // Y rotation combined; derived from linked track
                            Vector3 f = mat.GetColumn(2);
                            // Columns 2 and 1 are the tracker's forward and up in the parent's
                            // space; only the yaw of the resulting rotation is kept.
                            Vector3 u = mat.GetColumn(1);
                            Vector3 euler = Quaternion.LookRotation(f, u).eulerAngles;
                            euler.x = 0; euler.z = 0;
                            transform.localEulerAngles = euler;
                        }

                        Vector3 pos = mat.GetColumn(3);
                        height = Mathf.Min(height, pos.y);

                        posTotal += pos;

                        posed++;
                    }
                }

                // If no tracker resolved under the parent, the shadow is placed at the parent's
                // origin at floor height.
                if (posed > 0)
                    posTotal /= posed;

                posTotal.y = ShadowFloorHeight;

                transform.localPosition = posTotal;
            }
        }

        if (ShadowInWorldSpace)
        {
            if (TrackRotation >= 0 && TrackRotation < LocationTrackers.Length)
            {
                // Yaw comes from tracker 0 whatever valid index TrackRotation holds.
                Vector3 f = LocationTrackers[0].eulerAngles;
                f.x = 0;
                f.z = 0;
                transform.rotation = Quaternion.Euler(f);
            }

            for (int i = 0; i < LocationTrackers.Length; i++)
                height = Mathf.Min(height, LocationTrackers[i].position.y);

            // In world space, height is measured from the floor; in parent space it is the lowest
            // tracker's local y without this offset.
            height -= ShadowFloorHeight;
        }

        if (height < 0)
        {
            height = -height;
            // Below the floor, the depth in units sets the fade, which reaches MinAlpha at 1 unit
            // down, and the scale returns to full. Example: 0.5 below the floor with MinAlpha 0
            // gives alpha 0.5.
            float frac = Mathf.Clamp01(height / 1.0f);

            if (!MathExt.Similar(lastFrac, frac))
            {
                transform.localScale = storedScale;

                if (shadowAlphaBlock != null)
                {
                    float alpha = Mathf.Lerp(1.0f, MinAlpha, frac);
                    shadowAlphaBlock.Clear();
                    shadowAlphaBlock.SetFloat(alphaID, alpha);
                    meshRenderer.SetPropertyBlock(shadowAlphaBlock);
                }
            }

            lastFrac = frac;
        }
        else
        {
            // Example with the default limits of 0 and 5: a height of 2.5 gives frac 0.5, a scale
            // of storedScale times 0.875 and, with MinAlpha 0, alpha 0.5.
            float frac = Mathf.Clamp01((height - TrackedHeightMin) / (TrackedHeightMax - TrackedHeightMin));

            // The scale and property block are rewritten only when the fraction changes.
            if (lastFrac != frac)
            {
                transform.localScale = storedScale * Mathf.Lerp(1.0f, MinScale, frac);

                if (shadowAlphaBlock != null)
                {
                    float alpha = Mathf.Lerp(1.0f, MinAlpha, frac);
                    shadowAlphaBlock.Clear();
                    shadowAlphaBlock.SetFloat(alphaID, alpha);
                    meshRenderer.SetPropertyBlock(shadowAlphaBlock);
                }
            }

            lastFrac = frac;
        }
    }
}
