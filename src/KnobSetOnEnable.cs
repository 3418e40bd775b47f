/*
 * Writes configured values into a knob asset when the component is enabled and, if onDisable is
 * set, again when it is disabled. Which field is written depends on the knob's runtime type, and
 * the JSON kind parses stringValue with MiniJSON. On disable the flag value is inverted, while
 * int, float, string and JSON values are written unchanged.
 */
using UnityEngine;
using MiniJSON;

[AddComponentMenu("Lanritro/Knob/KnobSetOnEnable")]
public class KnobSetOnEnable: MonoBehaviour
{
  public KnobKey knob;

  public bool onEnable    = true;
  [Tooltip("When set, will also apply the values when disabled.  Note: flag values will be inverted when set.")]
  public bool onDisable   = false;
  
  public bool flagValue   = false;
  public int intValue     = 0;
  public float floatValue = 0f;
  public string stringValue;
  
  void OnEnable()
  {
    if (!onEnable)
      return;

    if (knob is KnobFlag)
      (knob as KnobFlag).value = flagValue;
    else if (knob is KnobInt)
      (knob as KnobInt).value = intValue;
    else if (knob is KnobFloat)
      (knob as KnobFloat).value = floatValue;
    else if (knob is KnobString)
      (knob as KnobString).value = stringValue;
    else if (knob is KnobJson)
      (knob as KnobJson).value = Json.Deserialize(stringValue);
    else
    {
      // Any other knob subtype is logged with the knob and component names, and nothing is
      // written.
      Debug.LogError(string.Format("Unknown knob type encountered: {0} when setting {1} via {2}", knob.GetType(), knob.name, name), this);
    }
  }
  void OnDisable()
  {
    if (!onDisable)
      return;

    if (knob is KnobFlag)
      (knob as KnobFlag).value = !flagValue;
    else if (knob is KnobInt)
      (knob as KnobInt).value = intValue;
    else if (knob is KnobFloat)
      (knob as KnobFloat).value = floatValue;
    else if (knob is KnobString)
      (knob as KnobString).value = stringValue;
    else if (knob is KnobJson)
      (knob as KnobJson).value = Json.Deserialize(stringValue);
    else
    {
      Debug.LogError(string.Format("Unknown knob type encountered: {0} when setting {1} via {2}", knob.GetType(), knob.name, name), this);
    }
  }
}
