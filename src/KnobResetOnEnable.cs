/*
 * On enable, clears the assigned knob, or every knob when none is assigned.
 */
using UnityEngine;
using MiniJSON;

[AddComponentMenu("Lanritro/Knob/KnobResetOnEnable")]
public class KnobResetOnEnable: MonoBehaviour
{
  public KnobKey knob;
  
  void OnEnable()
  {
    if (knob != null)
      knob.Clear();
    else
      KnobKey.ClearAll();
  }
}
