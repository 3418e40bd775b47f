// Stand-in for Google VR's GvrController: the controller's readings, set by the host.
using UnityEngine;

public static class GvrController
{
    static GvrController()
    {
        Host.onReset += () => Gyro = Vector3.zero;
    }

    /// <summary>The controller's angular rate in radians per second about x, y and z.</summary>
    public static Vector3 Gyro { get; set; }
}
