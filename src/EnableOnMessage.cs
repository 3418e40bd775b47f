/*
 * Activates target whenever message() is called; with flash it is deactivated again straight away.
 */
using UnityEngine;

[AddComponentMenu("Uber/Enabler/EnableOnMessage")]
public class EnableOnMessage : MonoBehaviour
{
  public GameObject target;
  public bool       flash;

  public void message() {
    target.SetActive(true, this);
    if (flash) target.SetActive(false, this);
  }
}
