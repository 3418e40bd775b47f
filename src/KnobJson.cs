/*
 * A JSON-valued setting kept as text in PlayerPrefs under key, unless temporary. The string _json
 * is what gets stored, while _value holds the MiniJSON-parsed object and is rebuilt lazily from
 * _json whenever it is null. Writing value serializes it and notifies watchers, but writing json
 * only swaps the text and drops the parsed cache without notifying. Read and Write move the data
 * through an IAsJS implementation.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

[CreateAssetMenuAttribute(menuName = "New Knob/Json")]
public class KnobJson : KnobKey
{
    public string initial = "";
    private string _json = "";
    private object _value;
    private bool _enabled;

    override public object abstractValue
    {
        get
        {
            return value;
        }
        set
        {
            this.value = value;
        }
    }

    public object value
    {
        get
        {
            if (!_enabled)
                OnEnable(); // sometimes initializers read values when object is disabled

            // After Reset or a json write _value is null, so the first read parses the stored
            // text; an empty string leaves value null.
            if (_value == null && !string.IsNullOrEmpty(_json))
                _value = Json.Deserialize(_json);

            return _value;
        }
        set
        {
            // Serialized at once, so _json and PlayerPrefs hold a snapshot. Later edits made
            // inside the object are not saved until value is assigned again.
            _value = value;
            _json = Json.Serialize(_value);
            if (!temporary)
                PlayerPrefs.SetString(key, _json);
            NotifyDelta();
        }
    }

    public string json {
        get {
            if (!_enabled)
                OnEnable(); // sometimes initializers read values when object is disabled

            return _json;
        }
        // No NotifyDelta here, so watchers are not told of a change made through json.
        set {
            _json = value;
            _value = null;
            if (!temporary)
                PlayerPrefs.SetString(key, _json);
        }
    }

    public T Read<T>(T js) where T : IAsJS<T>
    {
        return js.ReadJS(value);
    }

    /// <summary>
    /// Goes through the value setter, so the result is serialized, stored and announced.
    /// </summary>
    public void Write<T>(T js) where T : IAsJS<T>
    {
        value = js.WriteJS();
    }
    
    /////////////////////////////////////
    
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

    override public bool Reset()
    {
        if (!temporary)
            _json = PlayerPrefs.GetString(key, initial);
        else
            _json = initial;
        _value = null;
        // Always reports a change, since old and new texts are not compared, so ClearAll and Clear
        // notify every JSON knob.
        return true;
    }

    void OnDisable()
    {
        _allKeys.Remove(this);
        _enabled = false;
    }
}
