/*
 * Throws an object by handing its Rigidbody to physics with the speed of the gesture's
 * VelocityTracker, and returns it to kinematic rest with zero velocity when disabled.
 */
using UnityEngine;

[AddComponentMenu("Uber/Note/NoteFlinger")]
public class NoteFlinger : MonoBehaviour
{
    public GameObject onArrival;
    public GameObject onPerfectArrival;
    public AnimationCurve flingYCurve;
    public Label gesture;

    public void Fling(Transform destination, float duration, bool perfect)
    {
        var velocityTracker = Pin.FindOne<VelocityTracker>(gesture);
        if (null == velocityTracker)
        {
            Debug.LogError(string.Format("{0} attempted to fling based on {1}, which did not have a VelocityTracker", this, gesture), this);
            return;
        }

        var rb = GetComponent<Rigidbody>();
        rb.isKinematic = false;

        // The speed is the tracker's full speed, aimed along its forward axis in whichever sense
        // it moved. Velocity (3,0,4) with forward (0,0,1) gives dot 4 and sign +1, so the result
        // is (0,0,5).
        float dir = Mathf.Sign(Vector3.Dot(velocityTracker.velocity, velocityTracker.transform.forward));
        rb.velocity = velocityTracker.velocity.magnitude * velocityTracker.transform.forward * dir;
    }

    void OnDisable()
    {
        if (onArrival != null) onArrival.SetActive(false, this);
        if (onPerfectArrival != null) onPerfectArrival.SetActive(false, this);
        var rb = GetComponent<Rigidbody>();
        rb.velocity = Vector3.zero;
        rb.isKinematic = true;
    }
}
