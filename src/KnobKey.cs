/*
 * Base class for knob assets. Each holds a PlayerPrefs key, a temporary flag that keeps it out of
 * storage, and a list of watchers told of every change through NotifyDelta. Subclasses add
 * themselves to the static _allKeys set when enabled and remove themselves when disabled, so
 * ClearAll can reset every live knob. Subclasses supply the typed value, its boxed abstractValue
 * form, and Reset, which reloads the value and reports whether it changed.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class KnobKey : ScriptableObject
{
    public string key;
    public bool temporary = false;
    public bool debug = false;

    [System.NonSerialized]
    public NotifyList<IWatcher> syncs = new NotifyList<IWatcher>();

    /// <summary>
    /// Shared by all knob types, and holds only assets that are currently enabled.
    /// </summary>
    protected static HashSet<KnobKey> _allKeys = new HashSet<KnobKey>();

    public abstract object abstractValue { get; set; }
    public abstract bool Reset();

    public bool isSet {
        get {
            // A temporary knob always counts as set, since it never touches PlayerPrefs.
            return temporary || PlayerPrefs.HasKey(key);
        }
    }

    public void AddSync<T>(T watcher) where T : UnityEngine.Object, IWatcher
    {
        // When Add returns true the watcher is called once with this knob straight away, so it can
        // read the current value without waiting for a change.
        if (syncs.Add(watcher, watcher, this))
            watcher.KnobDelta(this);
    }

    public void RemoveSync<T>(T watcher) where T : UnityEngine.Object, IWatcher
    {
        syncs.Remove(watcher);
    }

    public static HashSet<KnobKey> allKeys {
        get {
            return _allKeys;
        }
    }

    /// <summary>
    /// Wipes every PlayerPrefs entry, not just knob keys. Notification happens in a second pass
    /// because a watcher could enable or disable a knob, changing _allKeys while it is being
    /// enumerated. The null check skips knobs destroyed by an earlier watcher.
    /// </summary>
    public static void ClearAll()
    {
        PlayerPrefs.DeleteAll();

        List<KnobKey> changed = new List<KnobKey>(_allKeys.Count);

        foreach (KnobKey knob in _allKeys)
        {
            if (knob.Reset())
                changed.Add(knob);
        }
        foreach (KnobKey knob in changed)
        {
            if (knob != null)
                knob.NotifyDelta();
        }
    }

    virtual public void Clear()
    {
        if (!temporary)
            PlayerPrefs.DeleteKey(key);

        if (Reset())
            NotifyDelta();
    }

    protected void NotifyDelta()
    {
        if (debug)
        {
            Debug.Log(string.Format("Knob {0}@{1} set to {2}", name, key, abstractValue), this);
        }

        // Each watcher receives this knob and reads the new value from it.
        foreach (NotifyList<IWatcher, object>.Info ctx in syncs)
            ctx.notify.KnobDelta(this);
    }

    public interface IWatcher
    {
        void KnobDelta(KnobKey key);
    }
}
