/*
 * Keeps one notify target and token per Unity object, keyed by instance ID, and lets callers
 * change the set while enumerating it. Enumeration locks the list, and while any lock is held,
 * Add, Remove and Clear record their effect in staged add and remove sets instead of the main
 * dictionary. The last unlock applies the staged changes. Entries whose owner was destroyed are
 * skipped during enumeration and queued for removal.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Uses object as the token type for callers that need no token.
/// </summary>
public class NotifyList<T>: NotifyList<T,object>
{}

public class NotifyList<T,O>: IEnumerable<NotifyList<T,O>.Info>
{
  public struct Info
  {
    public int ownerId;
    public UnityEngine.Object owner;
    public T notify;
    public O token;
  }

  /// <summary>
  /// Locks the parent on the first MoveNext and unlocks when the values run out or on Dispose, so a
  /// foreach that breaks early still releases its lock.
  /// </summary>
  public struct Enumerator: IEnumerator<Info>
  {
    public NotifyList<T,O> parent;
    bool _locked;
    
    DictionaryExt.ValuesEnumerator<int, Info> _inner;
    
    public void Dispose()
    {
      _inner.Dispose();
      if (_locked)
      {
        parent.Unlock();
        _locked = false;
      }
    }
  
    public bool MoveNext()
    {
      if (!_locked)
      {
        _locked = true;
        parent.Lock();
      }
  
      while (_inner.MoveNext())
      {
        // Unity's overloaded null check is true for a destroyed owner; such entries are not
        // returned and are removed when the lock ends.
        if (_inner.Current.owner == null)
        {
          if (parent._lockedRemove == null)
            parent._lockedRemove = new HashSet<int>();
          parent._lockedRemove.Add(_inner.Current.ownerId);
        }
        else
          return true;
      }

      if (_locked)
      {
        parent.Unlock();
        _locked = false;
      }

      return false;
    }
    public Info Current
      {get {return _inner.Current;}}
    bool IEnumerator.MoveNext()
      {return MoveNext();}
    void IEnumerator.Reset()
    {}
    object IEnumerator.Current
      {get {return Current;}}
    
    public static Enumerator New(NotifyList<T,O> parent)
    {
      return new Enumerator()
        { parent = parent
        , _locked = false
        , _inner = parent._infos.ValuesExt().GetEnumerator()
        };
    }
  }
  
  public Enumerator GetEnumerator()
    {return Enumerator.New(this);}
  
  IEnumerator<Info> IEnumerable<Info>.GetEnumerator()
    {return Enumerator.New(this);}
  
  IEnumerator IEnumerable.GetEnumerator()
    {return Enumerator.New(this);}
  
  // implementation ========
  
  Dictionary<int, Info> _infos = new Dictionary<int, Info>();
  int _lockCount              = 0;
  HashSet<int> _lockedRemove;
  Dictionary<int, Info> _lockedAdd;
  bool isLocked
  {
    get {return _lockCount != 0;}
  }

  /// * Add, Remove and Clear are the only IEnumerable-safe methods on this
  ///   collection.
  /// * Note: The following IEnumerable-safe behavior is only true while
  ///   enumeration is in progress.  Calling Add(x) and then Remove(x) on
  ///   an un-notified entry will cause an essentially silent no-op.
  public bool Add(UnityEngine.Object owner, T notify, O token = default(O))
  {
    if (owner == null)
      return false;

    // Entries are keyed by the owner's instance ID, so adding the same owner again replaces its
    // notify and token, and while unlocked that returns false.
    var info = new Info(){ownerId=owner.GetInstanceID(),owner=owner,notify=notify,token=token};
    var success = false;

    if (!isLocked)
    {
      success = !_infos.ContainsKey(info.ownerId);
      _infos[info.ownerId] = info;
    }
    else
    {
      if (_lockedAdd == null)
        _lockedAdd = new Dictionary<int,Info>();

      success = !_lockedAdd.ContainsKey(info.ownerId);
      var wasAdded = _infos.ContainsKey(info.ownerId);
      _lockedAdd[info.ownerId] = info;

      var wasRemoved = _lockedRemove?.Remove(info.ownerId) ?? false;
      
      // Because | binds tighter than &&, this reads notStaged && (notPresent | wasRemoved);
      // re-adding a present entry that was removed during this lock returns true.
      success = success && !wasAdded | wasRemoved;
    }
    
    return success;
  }
  public bool Remove(UnityEngine.Object owner)
  {
    if (owner == null)
      return false;

    var ownerId = owner.GetInstanceID();
    
    if (!isLocked)
    {
      return _infos.Remove(ownerId);
    }
    else
    {
      if (_lockedRemove == null)
        _lockedRemove     = new HashSet<int>();
        
      var wasAdded        = _lockedAdd?.Remove(ownerId) ?? false;
      // A staged add is cancelled outright; a present entry is queued only once, so a second
      // Remove of it returns false.
      return (_infos.ContainsKey(ownerId) && _lockedRemove.Add(ownerId)) || wasAdded;
    }
  }
  public void Clear()
  {
    if (!isLocked)
      _infos.Clear();
    else
    {
      if (_lockedRemove == null)
        _lockedRemove = new HashSet<int>();
        
      foreach (var k in _infos.KeysExt())
        _lockedRemove.Add(k);

      _lockedAdd?.Clear();
    }
  }
  
  public bool isEmpty
  {
    get
    {
      if (!isLocked)
        return _infos.Count == 0;
      else
      {
        var removeCount = _lockedRemove?.Count ?? 0;
        // Staged adds are not counted, so while locked the list reads empty once every present
        // entry is queued for removal.
        return _infos.Count == removeCount;
      }
    }
  }

  void Lock()
    {_lockCount += 1;}
  void Unlock()
  {
    // Clamped at zero so an extra Unlock cannot make the count negative; staged changes apply only
    // when the outermost lock is released.
    _lockCount = Mathf.Max(_lockCount-1, 0);
    if (isLocked)
      return;
    
    //apply async actions
    if (_lockedAdd != null)
    {
      foreach (var add in _lockedAdd.ValuesExt())
        _infos[add.ownerId] = add;
      _lockedAdd.Clear();
    }
    // Removes run after adds, so an ID in both sets ends up removed.
    if (_lockedRemove != null)
    {
      foreach (var id in _lockedRemove)
        _infos.Remove(id);
      _lockedRemove.Clear();
    }
  }
}
