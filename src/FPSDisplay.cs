/*
 * Shows the last frame's rate as a colour light and a needle. Green, yellow and red objects switch
 * on whether the unscaled frame time is within 1/60 s or 1/30 s. The needle's position and
 * rotation are interpolated between the at60, at30 and at10 markers by frame time, and it pins to
 * at10 beyond 1/10 s.
 */
using UnityEngine;

[AddComponentMenu("Uber/Debug/FPSDisplay")]
public class FPSDisplay : MonoBehaviour
{
    public Transform at60;
    public Transform at30;
    public Transform at10;
    public Transform needle;

    [Tooltip("Activated when fps >= 60hz")]
    public GameObject green;

    [Tooltip("Activated when 30hz <= fps < 60hz")]
    public GameObject yellow;

    [Tooltip("Activated when fps < 30hz")]
    public GameObject red;
    public bool smoothColors = true;

    void Update()
    {
        var dt = Time.unscaledDeltaTime;
        // The thresholds compare frame time, not rate, so is60 means 60 fps or faster, and each
        // flag implies the next one.
        var is60 = dt <= 1f/60f;
        var is30 = dt <= 1f/30f;
        var is10 = dt <= 1f/10f;
        if (green != null)
            green.SetActive(is60, this);
        if (yellow != null)
            yellow.SetActive(is30 && !is60, this);
        if (red != null)
            red.SetActive(!is30, this);
        if (needle != null)
        {
            Vector3 newPosition = at60.position;
            Quaternion newRotation = at60.rotation;
            if (!is60)
            {
                if (is30)
                {
                    // Example: dt 0.025 s lies about halfway from 1/60 to 1/30 s, so the needle
                    // sits midway between at60 and at30.
                    var u = Mathf.InverseLerp(1f/60f, 1f/30f, dt);
                    newPosition = Vector3.Lerp(at60.position, at30.position, u);
                    newRotation = Quaternion.Lerp(at60.rotation, at30.rotation, u);
                }
                else if (is10)
                {
                    var u = Mathf.InverseLerp(1f/30f, 1f/10f, dt);
                    newPosition = Vector3.Lerp(at30.position, at10.position, u);
                    newRotation = Quaternion.Lerp(at30.rotation, at10.rotation, u);
                }
                else
                {
                    newPosition = at10.position;
                    newRotation = at10.rotation;
                }
            }
            needle.position = newPosition;
            needle.rotation = newRotation;
        }
    }
}
