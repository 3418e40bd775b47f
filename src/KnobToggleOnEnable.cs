/*
 * Flips the assigned flag knob each time the component is enabled.
 */
using UnityEngine;
using MiniJSON;

[AddComponentMenu("Lanritro/Knob/KnobToggleOnEnable")]
public class KnobToggleOnEnable: MonoBehaviour
{
  public KnobFlag knob;
  
  void OnEnable()
  {
    knob.value = !knob.value;
  }
}
