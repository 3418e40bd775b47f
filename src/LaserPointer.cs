/*
 * Each frame, stretches a beam to the VR hotspot hit, or to missDistance on a miss, and shows a
 * highlight at the hit pose.
 */
using UnityEngine;

[AddComponentMenu("Lanritro/Misc/LaserPointer")]
public class LaserPointer: MonoBehaviour
{
  public Transform beam;
  public GameObject hilight;
  public float missDistance = 1000;

  void Update()
  {
    // This is null when there is no VRInput instance or hotspot, which counts as a miss.
    var hit = VRInput.Self?.hotspot?.hit;
  
    var length = missDistance;
    if (hit != null)
    {
      length = (hit.position-transform.position).magnitude;
      
      hilight.transform.position = hit.position;
      hilight.transform.rotation = hit.rotation;
      hilight.SetActive(true, this, false);
    }
    else
      hilight.SetActive(false, this, false);

    beam.localScale = beam.localScale.xy_(length);
  }
}
