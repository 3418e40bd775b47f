/*
 * Extension helpers over dictionaries: lookups that fall back to a default, get-or-add methods
 * that create a missing value once and store it, a remove-and-return, and struct enumerators that
 * walk only the keys or only the values of a Dictionary. It also has typed readers and writers for
 * string-keyed object maps shaped like parsed JSON. The JS getters accept int, float or double
 * entries and convert between them. The setters store a value only when it differs from the given
 * default, so a map written through them leaves default values out.
 */
using System;
using System.Collections.Generic;

public static class DictionaryExt
{
    /// <summary>
    /// Tolerates a null dictionary as well as a missing key, returning default(TValue) for both.
    /// </summary>
    public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
    {
        TValue value;
        return dictionary != null && dictionary.TryGetValue(key, out value) ?
                value :
                default(TValue);
    }

    public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
    {
        TValue value;
        return dictionary != null && dictionary.TryGetValue(key, out value) ?
                value :
                defaultValue;
    }

    /// <summary>
    /// makeDefault runs only on a miss, so a costly default is built only when needed, and it is
    /// returned without being stored.
    /// </summary>
    public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> makeDefault)
    {
        TValue value;
        return dictionary != null && dictionary.TryGetValue(key, out value) ?
                value :
                makeDefault();
    }

    /// <summary>
    /// Get-or-add: a missing key gets a fresh new TValue() added under it, so later calls return
    /// that same instance. Unlike GetValueOrDefault, a null dictionary is not checked and throws.
    /// </summary>
    public static TValue Ensure<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
    {
        TValue value;
        if (dictionary.TryGetValue(key, out value))
            return value;
        else
        {
            value = new TValue();
            dictionary.Add(key, value);
            return value;
        }
    }

    /// <summary>
    /// The factory type is a generic parameter rather than the interface, so a struct factory is
    /// called through the constraint without boxing; New() runs only when the key is missing.
    /// </summary>
    public static TValue Ensure<TKey, TValue, TValueFactory>(this IDictionary<TKey, TValue> dictionary, TKey key, TValueFactory factory) where TValueFactory : IFactory<TValue>
    {
        TValue value;
        if (dictionary.TryGetValue(key, out value))
            return value;
        else
        {
            value = factory.New();
            dictionary.Add(key, value);
            return value;
        }
    }

    /// <summary>
    /// Same get-or-add, but the factory receives the missing key, so the new value can depend on
    /// it.
    /// </summary>
    public static TValue EnsureK<TKey, TValue, TValueFactory>(this IDictionary<TKey, TValue> dictionary, TKey key, TValueFactory factory) where TValueFactory : IFactory<TKey, TValue>
    {
        TValue value;
        if (dictionary.TryGetValue(key, out value))
            return value;
        else
        {
            value = factory.New(key);
            dictionary.Add(key, value);
            return value;
        }
    }

    /// <summary>
    /// Wraps the delegate in a FuncFactory and defers to the IFactory overload above.
    /// </summary>
    public static TValue Ensure<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> factory)
    {
        return dictionary.Ensure(key, new FuncFactory<TValue>(factory));
    }

    public static TValue Ensure<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> factory)
    {
        return dictionary.EnsureK(key, new FuncFactory<TKey, TValue>(factory));
    }

    /// <summary>
    /// Overwrites or adds the entry and returns what was there before. When the key was new it
    /// returns default(TValue), so a caller cannot tell a missing key from a stored default.
    /// </summary>
    public static TValue Replace<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
        TValue old = dictionary.GetValueOrDefault(key);
        dictionary[key] = value;
        return old;
    }

    /// <summary>
    /// Walks a Dictionary's pairs and exposes only each value. Because it is a struct wrapping the
    /// dictionary's own struct enumerator, foreach over ValuesEnumerable uses it without a heap
    /// allocation, while the interface implementations box it.
    /// </summary>
    public struct ValuesEnumerator<K, V> : IEnumerator<V>
    {
        Dictionary<K, V>.Enumerator inner;

        public static ValuesEnumerator<K, V> New(Dictionary<K, V> dictionary)
        {
            return new ValuesEnumerator<K, V>() { inner = dictionary.GetEnumerator() };
        }

        public void Dispose()
        {
            inner.Dispose();
        }

        public bool MoveNext()
        {
            return inner.MoveNext();
        }

        public V Current { get { return inner.Current.Value; } }

        bool System.Collections.IEnumerator.MoveNext() { return inner.MoveNext(); }
        /// <summary>
        /// Reset does nothing, so an enumerator cannot be rewound; a fresh one must come from
        /// GetEnumerator.
        /// </summary>
        void System.Collections.IEnumerator.Reset() { }
        V IEnumerator<V>.Current { get { return inner.Current.Value; } }
        object System.Collections.IEnumerator.Current { get { return inner.Current.Value; } }
    }

    public struct ValuesEnumerable<K, V> : IEnumerable<V>
    {
        Dictionary<K, V> dictionary;

        /// <summary>
        /// foreach binds to this public method ahead of the explicit interface ones, so it gets the
        /// struct enumerator unboxed, and each call starts a new pass from the beginning.
        /// </summary>
        public ValuesEnumerator<K, V> GetEnumerator()
        {
            return ValuesEnumerator<K, V>.New(dictionary);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return ValuesEnumerator<K, V>.New(dictionary); }
        System.Collections.Generic.IEnumerator<V> IEnumerable<V>.GetEnumerator() { return ValuesEnumerator<K, V>.New(dictionary); }


        public static ValuesEnumerable<K, V> New(Dictionary<K, V> dictionary)
        {
            return new ValuesEnumerable<K, V>() { dictionary = dictionary };
        }
    }

    /// <summary>
    /// Used as foreach (var v in dict.ValuesExt()); the enumerable holds the dictionary reference,
    /// so modifying the dictionary during the loop makes MoveNext throw, just as its own enumerator
    /// would.
    /// </summary>
    public static ValuesEnumerable<K, V> ValuesExt<K, V>(this Dictionary<K, V> dictionary)
    {
        return ValuesEnumerable<K, V>.New(dictionary);
    }

    /// <summary>
    /// Keys counterpart of ValuesEnumerator, exposing each pair's Key; Reset is likewise a no-op.
    /// </summary>
    public struct KeysEnumerator<K, V> : IEnumerator<K>
    {
        Dictionary<K, V>.Enumerator inner;

        public static KeysEnumerator<K, V> New(Dictionary<K, V> dictionary)
        {
            return new KeysEnumerator<K, V>() { inner = dictionary.GetEnumerator() };
        }

        public void Dispose()
        {
            inner.Dispose();
        }

        public bool MoveNext()
        {
            return inner.MoveNext();
        }

        public K Current { get { return inner.Current.Key; } }

        bool System.Collections.IEnumerator.MoveNext() { return inner.MoveNext(); }
        void System.Collections.IEnumerator.Reset() { }
        K IEnumerator<K>.Current { get { return inner.Current.Key; } }
        object System.Collections.IEnumerator.Current { get { return inner.Current.Key; } }
    }

    public struct KeysEnumerable<K, V> : IEnumerable<K>
    {
        Dictionary<K, V> dictionary;

        public KeysEnumerator<K, V> GetEnumerator()
        {
            return KeysEnumerator<K, V>.New(dictionary);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return KeysEnumerator<K, V>.New(dictionary); }
        System.Collections.Generic.IEnumerator<K> IEnumerable<K>.GetEnumerator() { return KeysEnumerator<K, V>.New(dictionary); }

        public static KeysEnumerable<K, V> New(Dictionary<K, V> dictionary)
        {
            return new KeysEnumerable<K, V>() { dictionary = dictionary };
        }
    }

    public static KeysEnumerable<K, V> KeysExt<K, V>(this Dictionary<K, V> dictionary)
    {
        return KeysEnumerable<K, V>.New(dictionary);
    }

    /// <summary>
    /// Remove-and-return: on a miss, value keeps the default that TryGetValue set, so a missing key
    /// returns default(V) and leaves the dictionary unchanged.
    /// </summary>
    public static V Take<K, V>(this Dictionary<K, V> dictionary, K key)
    {
        V value;
        if (dictionary.TryGetValue(key, out value))
            dictionary.Remove(key);
        return value;
    }

    /// <summary>
    /// Reads a number stored as float, double or int and returns it as float. A null map, a missing
    /// or null entry, or any other type, such as a numeric string, gives def. For example, a stored
    /// int 3 comes back as 3f.
    /// </summary>
    public static float GetJS(this Dictionary<string, object> dictionary, string key, float def)
    {
        if (dictionary == null)
            return def;

        object value = DictionaryExt.GetValueOrDefault(dictionary, key);

        if (value == null)
            return def;

        if (value is float)
            return (float)value;

        if (value is double)
            return (float)(double)value;

        if (value is int)
            return (int)value;

        return def;
    }

    /// <summary>
    /// Writes only when value differs from def, compared by exact float equality. When value equals
    /// def, an entry already present is neither overwritten nor removed.
    /// </summary>
    public static void SetJS(this Dictionary<string, object> dictionary, string key, float value, float def)
    {
        if (value != def)
            dictionary[key] = value;
    }

    public static double GetJS(this Dictionary<string, object> dictionary, string key, double def)
    {
        if (dictionary == null)
            return def;

        object value = DictionaryExt.GetValueOrDefault(dictionary, key);

        if (value == null)
            return def;

        if (value is double)
            return (double)value;

        if (value is float)
            return (float)value;

        if (value is int)
            return (int)value;

        return def;
    }

    public static void SetJS(this Dictionary<string, object> dictionary, string key, double value, double def)
    {
        if (value != def)
            dictionary[key] = value;
    }

    /// <summary>
    /// Non-integer numbers are cast, which truncates toward zero: a stored double 2.7 returns 2 and
    /// -2.7 returns -2.
    /// </summary>
    public static int GetJS(this Dictionary<string, object> dictionary, string key, int def)
    {
        if (dictionary == null)
            return def;

        object value = DictionaryExt.GetValueOrDefault(dictionary, key);

        if (value == null)
            return def;

        if (value is int)
            return (int)value;

        if (value is double)
            return (int)(double)value;

        if (value is float)
            return (int)(float)value;

        return def;
    }

    public static void SetJS(this Dictionary<string, object> dictionary, string key, int value, int def = 0)
    {
        if (value != def)
            dictionary[key] = value;
    }

    /// <summary>
    /// Any non-null entry is turned into text by ToString, so a stored int 5 returns "5" rather
    /// than def.
    /// </summary>
    public static string GetJS(this Dictionary<string, object> dictionary, string key, string def)
    {
        if (dictionary == null)
            return def;

        object value = DictionaryExt.GetValueOrDefault(dictionary, key);

        if (value == null)
            return def;

        return value.ToString();
    }

    /// <summary>
    /// String != compares contents, so an empty string is not written when the default def is used.
    /// </summary>
    public static void SetJS(this Dictionary<string, object> dictionary, string key, string value, string def = "")
    {
        if (value != def)
            dictionary[key] = value;
    }
}
