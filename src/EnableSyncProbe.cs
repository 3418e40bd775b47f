/*
 * Reports its GameObject's active state to registered watchers. Each new watcher gets the current
 * state straight away. After that, every watcher hears true on enable and false on disable. On
 * destroy, each gets a destroy notice before the list is cleared.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Object = UnityEngine.Object;

[AddComponentMenu("Uber/Enable/EnableSyncProbe")]
public class EnableSyncProbe : MonoBehaviour {
  public interface IWatcher {
    void ProbeDelta   (EnableSyncProbe probe, bool on);
    void ProbeDestroy (EnableSyncProbe probe);
  }

  [NonSerialized]
  public  NotifyList<IWatcher> syncs = new NotifyList<IWatcher>();

  public void AddSync<T>(T watcher) where T : Behaviour, IWatcher {
    // The initial state is sent only when syncs.Add returns true.
    if (syncs.Add(watcher, watcher, this)) watcher.ProbeDelta(this, gameObject.activeInHierarchy);
  }

  public void RemoveSync<T>(T watcher) where T : Behaviour, IWatcher {
    syncs.Remove(watcher);
  }

  //
  // Internal implementation
  //

  void PushDelta(bool on) {
    foreach (var info in syncs) info.notify.ProbeDelta(this, on);
  }

  //
  // MonoBehaviour
  //
  void OnEnable() {
    PushDelta(true);
  }

  void OnDisable() {
    PushDelta(false);
  }

  void OnDestroy() {
    foreach (var info in syncs) info.notify.ProbeDestroy(this);

    // Cleared after notifying, so the destroy notice cannot reach any watcher twice.
    syncs.Clear();
  }
}
