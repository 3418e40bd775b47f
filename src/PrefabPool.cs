using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Keeps retired instances of prefabs for reuse. Spawn hands out a retired instance of the prefab
/// or makes a new one; Retire switches it off and puts it back. The ISpawnable components of an
/// instance, its children included, hear of each step.
/// </summary>
public static class PrefabPool
{
  public interface ISpawnable
  {
    /// <summary>Once, on a new instance, before its first OnSpawn.</summary>
    void OnFinishSpawnNew();
    /// <summary>On each spawn, placed but not yet switched on.</summary>
    void OnSpawn();
    /// <summary>On each retire, after the instance is switched off.</summary>
    void OnRetire();
  }

  private class Instance
  {
    public GameObject prefab;
    public bool retired;
  }

  private const int SWEEP_MIN = 64;

  /// <summary>
  /// Every instance the pool made, out or retired, with the prefab it came from.
  /// </summary>
  private static Dictionary<GameObject, Instance> _instances =
    new Dictionary<GameObject, Instance>(ReferenceEqualityComparer.Instance);
  private static Dictionary<GameObject, List<GameObject>> _retired =
    new Dictionary<GameObject, List<GameObject>>(ReferenceEqualityComparer.Instance);
  private static int _sweepAt = SWEEP_MIN;

  /// <summary>
  /// Inactive holder of retired instances, kept over scene loads. New instances are made under it
  /// so that nothing in them wakes before they are placed.
  /// </summary>
  private static Transform _root;

  private static object _deserializedLock = new object();
  private static List<ISpawnable> _deserialized = new List<ISpawnable>();

  private static Transform root
  {
    get
    {
      if (_root == null)
      {
        var go = new GameObject("PrefabPool");
        go.SetActive(false);
        go.hideFlags = HideFlags.DontSave;
        Object.DontDestroyOnLoad(go);
        _root = go.transform;
      }
      return _root;
    }
  }

  public static T Spawn<T>(T prefab, Behaviour owner, Transform parent, Vector3 position, Quaternion rotation, bool active = true) where T : Component
  {
    if (prefab == null)
    {
      Debug.LogError("PrefabPool asked to spawn a missing prefab", owner);
      return null;
    }

    return Spawn(prefab.gameObject, owner, parent, position, rotation, active).GetComponent<T>();
  }

  /// <summary>
  /// With active false the instance comes back placed but switched off, for the caller to set up
  /// and switch on.
  /// </summary>
  public static GameObject Spawn(GameObject prefab, Behaviour owner, Transform parent, Vector3 position, Quaternion rotation, bool active = true)
  {
    if (prefab == null)
    {
      Debug.LogError("PrefabPool asked to spawn a missing prefab", owner);
      return null;
    }

    GameObject go = TakeRetired(prefab);
    bool isNew = go == null;

    if (isNew)
    {
      Sweep();
      go = Object.Instantiate(prefab, root);
      _instances[go] = new Instance { prefab = prefab };
      // Whatever the new instance's deserialization recorded has been seen by now.
      lock (_deserializedLock) _deserialized.Clear();

      foreach (var spawnable in go.GetComponentsInChildren<ISpawnable>(true))
        spawnable.OnFinishSpawnNew();
    }

    // Switched off first, so that moving it under an active parent wakes nothing.
    go.SetActive(false);

    var t = go.transform;
    t.SetParent(parent, false);
    t.localScale = prefab.transform.localScale;
    t.position = position;
    t.rotation = rotation;

    foreach (var spawnable in go.GetComponentsInChildren<ISpawnable>(true))
      spawnable.OnSpawn();

    if (active)
      go.SetActive(true);

    return go;
  }

  public static void Retire<T>(T instance, Behaviour owner) where T : Component
  {
    // Null or destroyed: nothing to put back.
    if (instance == null)
      return;

    Retire(instance.gameObject, owner);
  }

  public static void Retire(ref GameObject instance, Behaviour owner)
  {
    Retire(instance, owner);
    instance = null;
  }

  /// <summary>
  /// An object the pool did not make is switched off and destroyed. Retiring a retired instance
  /// does nothing.
  /// </summary>
  public static void Retire(GameObject instance, Behaviour owner)
  {
    if (instance == null)
      return;

    Instance info;

    if (!_instances.TryGetValue(instance, out info))
    {
      instance.SetActive(false);
      instance.transform.SetParent(null, false);
      Object.Destroy(instance);
      return;
    }

    if (info.retired)
      return;

    info.retired = true;
    instance.SetActive(false);

    foreach (var spawnable in instance.GetComponentsInChildren<ISpawnable>(true))
      spawnable.OnRetire();

    instance.transform.SetParent(root, false);

    // Nothing can ask for an instance of a destroyed prefab again.
    if (info.prefab == null)
    {
      _instances.Remove(instance);
      Object.Destroy(instance);
      return;
    }

    List<GameObject> retired;

    if (!_retired.TryGetValue(info.prefab, out retired))
    {
      retired = new List<GameObject>();
      _retired[info.prefab] = retired;
    }

    retired.Add(instance);
  }

  /// <summary>
  /// Called from OnAfterDeserialize, which may run off the main thread, so it only records.
  /// </summary>
  public static void OnDeserialize(ISpawnable spawnable)
  {
    lock (_deserializedLock) _deserialized.Add(spawnable);
  }

  /// <summary>
  /// The last retired instance of the prefab, skipping those destroyed meanwhile (with the pool's
  /// holder, for example), or null.
  /// </summary>
  private static GameObject TakeRetired(GameObject prefab)
  {
    List<GameObject> retired;

    if (!_retired.TryGetValue(prefab, out retired))
      return null;

    while (retired.Count > 0)
    {
      var go = retired[retired.Count - 1];
      retired.RemoveAt(retired.Count - 1);

      Instance info;

      if (go != null && _instances.TryGetValue(go, out info))
      {
        info.retired = false;
        return go;
      }

      _instances.Remove(go);
    }

    return null;
  }

  /// <summary>
  /// Drops destroyed instances and prefabs once the pool has grown to twice its size at the last
  /// sweep.
  /// </summary>
  private static void Sweep()
  {
    if (_instances.Count < _sweepAt)
      return;

    var dead = new List<GameObject>();

    foreach (var entry in _instances)
    {
      if (entry.Key == null)
        dead.Add(entry.Key);
    }

    foreach (var go in dead)
      _instances.Remove(go);

    dead.Clear();

    foreach (var entry in _retired)
    {
      if (entry.Key == null)
        dead.Add(entry.Key);
      else
        entry.Value.RemoveAll(go => go == null);
    }

    foreach (var prefab in dead)
    {
      foreach (var go in _retired[prefab])
      {
        _instances.Remove(go);
        if (go != null)
          Object.Destroy(go);
      }
      _retired.Remove(prefab);
    }

    _sweepAt = Mathf.Max(SWEEP_MIN, _instances.Count * 2);
  }
}
