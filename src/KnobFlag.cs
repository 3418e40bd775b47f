/*
 * A bool setting kept in a ScriptableObject asset and stored in PlayerPrefs under key as 1 or 0. A
 * temporary knob instead lives only in memory and starts from initial. Reading value before Unity
 * has enabled the asset enables it first, which loads the stored value. Every write persists the
 * value and calls NotifyDelta, so watchers registered on the base class see the change.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "New Knob/Flag")]
public class KnobFlag : KnobKey
{
    public bool initial = false;

    private bool _enabled = false;
    private bool _value = false;

    /////////////////////////////////////

    override public object abstractValue {
        get {
            return value;
        }
        set {
            // Unboxes directly, so assigning anything other than a boxed bool throws
            // InvalidCastException.
            this.value = (bool)value;
        }
    }

    public virtual bool value {
        get {
            if (!_enabled)
                OnEnable();// sometimes initializers read values when object is disabled

            return _value;
        }
        set {
            _value = value;
            if (!temporary)
                PlayerPrefs.SetInt(key, _value ? 1 : 0);
            NotifyDelta();
        }
    }

    /////////////////////////////////////

    void OnEnable()
    {
        if (!_enabled)
        {
            // _enabled is set before Reset so that the value read inside Reset does not re-enter
            // OnEnable.
            _enabled = true;
            _allKeys.Add(this);
            Reset();
            NotifyDelta();
        }
    }

    override public bool Reset()
    {
        bool old = _value;
        if (!temporary)
            _value = PlayerPrefs.GetInt(key, initial ? 1 : 0) != 0;
        else
            _value = initial;

        // Reports whether the reload changed the value; ClearAll and Clear use this to decide
        // whether to notify.
        return old != value;
    }

    void OnDisable()
    {
        _allKeys.Remove(this);
        _enabled = false;
    }
}
