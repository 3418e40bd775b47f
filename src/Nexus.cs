using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// A persistent object in the scene.
/// </summary>
[AddComponentMenu("Uber/Nexus/Nexus")]
public class Nexus : MonoBehaviour
{
  /// <summary>
  /// The singleton retained between levels.
  /// </summary>
  private static Nexus _instance;
  /// <summary>
  /// True if the singleton was destroyed.
  /// </summary>
  public static bool isDestroyed { get; private set; }

  /// <summary>
  /// Container for most registered clients.
  /// </summary>
  Dictionary<Type, IClient> _clients = new Dictionary<Type, IClient>();
  /// <summary>
  /// Container for times in-scene objects become "renova'ed" subsequent to the
  /// objects arriving.
  /// </summary>
  Stack<HighlanderState> _highlanderData = new Stack<HighlanderState>();

  /// <summary>
  /// Gets or creates the singleton of the given type.
  /// </summary>
  public static T Get<T>() where T : Client<T>
  { // Effectively a cached Find, we rely on the gamecode to notify the singleton when dying
    // The static cache skips the dictionary lookup. A destroyed client compares false with Unity's
    // null check, so it falls through to the lookup.
    T ret = Client<T>.self;
    if(ret) return ret;
    ret = LookupClient<T>();
    // A missing entry, or a destroyed one that is still registered, creates a new client.
    if(ReferenceEquals(ret, null)) ret = Client<T>.New();
    return ret;
  }

  /// <summary>
  /// Gets the singleton of the given type, or null if it doesn't exist.
  /// </summary>
  public static T If<T>() where T : Client<T>
  { // Effectively a cached Find, we rely on the gamecode to notify the singleton when dying
    T ret = Client<T>.self;
    if(ret) return ret;
    return LookupClient<T>();
  }
  
  private static T LookupClient<T>() where T : Client<T>
  {
    // Once the Nexus has been destroyed, lookups return null rather than touching the instance
    // property, which would otherwise create a new Nexus while shutting down.
    return isDestroyed
      ? null
      : (instance._clients.GetValueOrDefault(typeof(T)) as T).Unwrap()
      ;
  }

  public static void Shutdown()
  { // Clean'em'up
    if(!isDestroyed && _instance)
      Destroy(_instance.gameObject);
  }
  
  private static Nexus instance
  {
    get
    {
      if(_instance == null)
      {
        // The new component's Awake assigns _instance, which is why this getter can return
        // _instance straight after AddComponent.
        Nexus ins = new GameObject("Nexus").AddComponent<Nexus>();
        ins.hideFlags = HideFlags.DontSave;
        DontDestroyOnLoad(ins);
        isDestroyed = false;
      }
      return _instance;
    }
  }

  Transform _minions;
  
  private void PrepareMinionKeeper()
  { // There is little value in running at bootstrap.
    if(_minions) return;
    _minions = new GameObject("_Minions").transform;
    _minions.gameObject.SetActive(false);
    _minions.parent = transform;
    _minions.gameObject.AddComponent<MinionKeeper>();
  }

  // There can be a divergence in unity actions if a scene is loaded over persist.
  bool _isOnlyOne;

  void Awake()
  {
    // A second Nexus, such as one saved in a newly loaded scene, hands its clients over to the
    // persistent instance and then goes dormant.
    if(_instance)
    { // For all latecomers
      ExecuteHighlanderProtocol();
      gameObject.SetActive(false);
    }
    else
    {
      _isOnlyOne = true;
      _instance = this;
      gameObject.hideFlags = HideFlags.DontUnloadUnusedAsset;
    }
  }
  /// <summary>
  /// Protocol when a new instance of instance gets a chance to initialize itself.
  /// Closes late-coming singletons and replaced the installed singleton with the new
  /// instance.
  /// </summary>
  private void ExecuteHighlanderProtocol()
  { // Scene-based Nexus is newer than existing singletons
    if(_isOnlyOne || _instance == this) return;
    _isOnlyOne = true;
    HighlanderState state = default(HighlanderState);
    // The index advances only for children without a client, because reparenting a client removes
    // it from this transform and shifts the next child into the same index.
    for(int i = 0; i < gameObject.transform.childCount;)
    {
      IClient c = gameObject.transform.GetChild(i).GetComponent<IClient>();
      if(null == c) { ++i; continue; }
      state.locals = state.locals ?? new List<IClient>();
      state.locals.Add(c);
      Type type = c.GetType();
      // The replaced client is switched off and ended, and kept so that Unload can bring it back.
      var oldc = _instance._clients.Replace(type, c);
      if(oldc != null && c != oldc)
      {
        GameObject oldgo = (oldc as MonoBehaviour).gameObject;
        bool wasActive = oldgo.activeSelf;
        // Deactivating it first stops the old client from updating alongside its replacement.
        if(wasActive) oldgo.SetActive(false);
        oldc.End();

        state.backups = state.backups ?? new List<HighlanderState.BackupInfo>();
        state.backups.Add(new HighlanderState.BackupInfo { child = oldc, active = wasActive });
      }
      (c as MonoBehaviour).transform.parent = _instance.transform;
    }
    _instance.PrepareMinionKeeper();
    // The latecomer is parked, inactive, under the minion keeper so that it survives until Unload
    // is called on it.
    transform.parent = _instance._minions;
    // Each latecomer pushes one state, so Unload calls must come in reverse order of arrival for
    // the pops to match.
    _instance._highlanderData.Push(state);
  }
  /// <summary>
  /// Schedules the unloading of foreign singletons. Run at the end of frame,
  /// after everyone is done with them.
  /// </summary>
  public void Unload()
  {
    if(!_isOnlyOne || _instance == this) return;

    _isOnlyOne = false;
    // This pops the most recent state, whichever latecomer that state actually belongs to.
    var state = _instance._highlanderData.Pop();
    if(null != state.locals)
    {
      foreach(IClient c in state.locals)
      {
        // Clients are removed by type, so a backup of the same type can be registered again below.
        _instance._clients.Remove(c.GetType());
        MonoBehaviour mb = c as MonoBehaviour;
        if(!mb.IsDestroyed())
          DestroyImmediate(mb.gameObject);
      }
    }
    if(null != state.backups)
    {
      foreach(HighlanderState.BackupInfo b in state.backups)
      {
        MonoBehaviour mb = b.child as MonoBehaviour;
        // Backups destroyed in the meantime are skipped and not registered again.
        if(mb)
        {
          _instance._clients[b.child.GetType()] = b.child;
          b.child.Begin();
          if(b.active) mb.gameObject.SetActive(true);
        }
      }
    }
    Destroy(gameObject);
  }

  void OnDestroy()
  {
    if(_instance == this)
    { // This is the main instance so we are shutting down.
      // The flag stops later Get calls from recreating the Nexus during teardown.
      isDestroyed = true;
      _instance = null;
    }
  }

  struct HighlanderState
  {
    public List<IClient> locals;
    public List<BackupInfo> backups;
    public struct BackupInfo
    {
      public IClient child;
      public bool active;
    }
  }

  interface IClient
  {
    void Begin();
    void End();
  }

  /// <summary>
  /// Base class for persistent singletons. The client automatically requests
  /// itself on Awake() and retires itself on OnDestroy().
  /// Destroy the Nexus object to destroy all singletons.
  /// </summary>
  public abstract class Client<T> : MonoBehaviour, IClient where T : Client<T>
  {
    public static T self;

    void Awake()
    {
      if(Application.isPlaying)
      {
        IClient prior = instance._clients.GetValueOrDefault(GetType());
        // A second client of a registered type triggers the takeover protocol of the Nexus that
        // owns it. If it has no Nexus parent, it is not registered.
        if(prior != null && prior != this)
        {
          Nexus pnx = Walk.Parent<Nexus>(gameObject);
          pnx?.ExecuteHighlanderProtocol();
        }
        else instance._clients[GetType()] = this;
        Begin();
        // Begin may already have set self; this line is for overrides of Begin that do not call
        // the base method.
        if(Client<T>.self == null) Client<T>.self = this as T;
      }
    }
    
    void OnDestroy()
    {
      if(Application.isPlaying)
      {
        End();
        if(Client<T>.self == this) Client<T>.self = null;
      }
    }

    /// <summary>
    /// Returns a new untracked instance of type T as a child to the nexus.
    /// </summary>
    public static T New()
    {
      GameObject go = new GameObject(typeof(T).Name);
      Nexus nexus = Nexus.instance;
      go.transform.parent = nexus.transform;
      return go.AddComponent<T>();
    }

    /// <summary>
    /// Notification of client registration complete.
    /// </summary>
    protected virtual void Begin()
    {
      if(Client<T>.self == null) Client<T>.self = this as T;
    }
    /// <summary>
    /// Notification of client de-registration complete.
    /// </summary>
    protected virtual void End()
    {
      if(Client<T>.self == this) Client<T>.self = null;
    }

    void IClient.Begin() { Begin(); }
    void IClient.End() { End(); }
  }
  /// <summary>
  /// Behaviour to delete the minion keeper shortly after it stops being useful.
  /// </summary>
  class MinionKeeper : MonoBehaviour
  {
    void OnTransformChildrenChanged()
    {
      // When the last parked latecomer is gone the keeper removes itself, and PrepareMinionKeeper
      // makes a new one when one is next needed.
      if(transform.childCount == 0)
        Destroy(gameObject);
    }
  }
}
