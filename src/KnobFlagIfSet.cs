/*
 * Gives a flag that mirrors whether otherKnob is set. While enabled, it reads a cached copy that
 * each change of otherKnob refreshes, and passes the change on through NotifyDelta; otherwise it
 * reads otherKnob directly.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "New Knob/Flag If Set")]
public class KnobFlagIfSet : KnobFlag, KnobKey.IWatcher
{
    public KnobKey otherKnob;

    private bool _ifSetEnabled = false;
    private bool _ifSetValue = false;

    override public bool value {
        get {
            return _ifSetEnabled ? _ifSetValue : otherKnob.isSet;
        }
        // Writes are dropped, so the value always comes from otherKnob.
        set {
        }
    }

    void KnobKey.IWatcher.KnobDelta(KnobKey key)
    {
        _ifSetValue = otherKnob.isSet;

        NotifyDelta();
    }

    void OnEnable()
    {
        _ifSetEnabled = true;
        temporary = true;

        if (otherKnob.Unwrap() != null)
            otherKnob.AddSync(this);
    }

    void OnDisable()
    {
        if (otherKnob.Unwrap() != null)
            otherKnob.RemoveSync(this);

        _ifSetEnabled = false;
    }
}
