/*
 * String knob whose value is loaded from and saved to PlayerPrefs under its key, falling back to
 * initial; a temporary knob skips PlayerPrefs. Reading before the asset's OnEnable has run
 * triggers it, so the value loads on first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName="New Knob/String")]
public class KnobString: KnobKey
{
  public override object abstractValue
  {
    get {return value;}
    set {this.value = value.ToString();}
  }

  public string value
  {
    get
    {
      if (!_enabled)
        OnEnable();
      return _value;
    }
    set
    {
      _value = value;
      if (!temporary)
        PlayerPrefs.SetString(key, _value);
      NotifyDelta();
    }
  }
  public string initial;
  
  string _value;
  bool _enabled;
  
  void OnEnable()
  {
    if (!_enabled)
    {
      _enabled = true;
      _allKeys.Add(this);
      Reset();
      NotifyDelta();
    }
  }
  public override bool Reset()
  {
    var oldValue = _value;
    if (!temporary)
      _value = PlayerPrefs.GetString(key, initial);
    else
      _value = initial;
    // Reports whether the reload changed the value.
    return oldValue != value;
  }
  void OnDisable()
  {
    _allKeys.Remove(this);
    _enabled = false;
  }
}
