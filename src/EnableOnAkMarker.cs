/*
 * Switches target on, or off when invert is set, when an audio marker callback carries a label
 * equal to marker; flash applies the opposite state right after.
 */
using UnityEngine;

using MarkerCallbackInfo = AkCallbackManager.AkMarkerCallbackInfo;

[AddComponentMenu("Uber/Enabler/EnableOnAkMarker")]
internal class EnableOnAkMarker : MonoBehaviour {
  public string      marker = "";
  public GameObject  target;
  public bool        invert;
  public bool        flash;

  private void onMarker(AkEventCallbackMsg callbackMsg) {
    if (callbackMsg.type != AkCallbackType.AK_Marker) return;

    if (((MarkerCallbackInfo) callbackMsg.info).strLabel != marker) return;

    target.SetActive(!invert, this);
    if (flash) target.SetActive(invert, this);
  }
}
