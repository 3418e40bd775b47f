/*
 * An int setting in a ScriptableObject asset, saved with PlayerPrefs.SetInt under key unless
 * temporary, in which case it starts from initial and stays in memory. A read before Unity enables
 * the asset enables it and loads the saved number. Every assignment saves the value and then tells
 * watchers through NotifyDelta.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenuAttribute(menuName = "New Knob/Int")]
public class KnobInt : KnobKey
{
    public int initial = 0;

    private int _value;
    private bool _enabled;

    override public object abstractValue
    {
        get
        {
            return value;
        }
        set
        {
            // Needs a boxed int; a boxed long or float throws on this cast.
            this.value = (int)value;
        }
    }

    public int value
    {
        get
        {
            if (!_enabled)
                OnEnable(); // sometimes initializers read values when object is disabled

            return _value;
        }
        set
        {
            _value = value;
            if (!temporary)
                PlayerPrefs.SetInt(key, _value);
            NotifyDelta();
        }
    }

    /////////////////////////////////////

    void OnEnable()
    {
        if (!_enabled)
        {
            // Marked enabled before Reset runs, because Reset reads value and would otherwise
            // enter OnEnable again.
            _enabled = true;
            _allKeys.Add(this);
            Reset();
            NotifyDelta();
        }
    }

    override public bool Reset()
    {
        int old = _value;
        if (!temporary)
            _value = PlayerPrefs.GetInt(key, initial);
        else
            _value = initial;
        // True when the saved or initial number differs from what was held before, so a reload
        // that keeps the same number causes no notification.
        return old != value;
    }

    void OnDisable()
    {
        _allKeys.Remove(this);
        _enabled = false;
    }
}
