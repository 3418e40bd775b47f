/*
 * A float setting held in a ScriptableObject asset and persisted with PlayerPrefs.SetFloat under
 * key. When temporary, it starts from initial and is kept in memory only. Reading value on an
 * asset not yet enabled enables it and loads the stored number first. Each write stores the value
 * and notifies watchers through NotifyDelta.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenuAttribute(menuName = "New Knob/Float")]
public class KnobFloat : KnobKey
{
    public float initial = 0;

    private float _value;
    private bool _enabled;

    override public object abstractValue {
        get {
            return value;
        }
        set {
            // Unboxing cast: a boxed double or int assigned here throws rather than converting.
            this.value = (float)value;
        }
    }

    public float value {
        get {
            if (!_enabled)
                OnEnable(); // sometimes initializers read values when object is disabled

            return _value;
        }
        set {
            _value = value;
            if (!temporary)
                PlayerPrefs.SetFloat(key, _value);
            NotifyDelta();
        }
    }

    /////////////////////////////////////
    
    void OnEnable()
    {
        if (!_enabled)
        {
            // Set first so that Reset's read of value does not call back into OnEnable.
            _enabled = true;
            _allKeys.Add(this);
            Reset();
            NotifyDelta();
        }
    }

    override public bool Reset()
    {
        float old = _value;
        if (!temporary)
            _value = PlayerPrefs.GetFloat(key, initial);
        else
            _value = initial;
        // Exact comparison, so any difference between old and reloaded values, however small,
        // counts as a change and triggers notification in Clear and ClearAll.
        return old != value;
    }

    void OnDisable()
    {
        _allKeys.Remove(this);
        _enabled = false;
    }
}
