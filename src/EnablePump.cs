/*
 * Applies Behaviour enable and GameObject activation requests one at a time from a queue. A
 * request made while another is being applied, for example from an OnEnable it triggers, is only
 * queued, and the outer loop runs it next. While each request runs, curEnabler names its
 * requester, so code reacting to the change can read it. WhenEmpty watchers are held until the
 * queue drains.
 */
using System.Collections.Generic;

using UnityEngine;

[AddComponentMenu("")]
public class EnablePump : Nexus.Client<EnablePump> {
  public interface IWatcher {
    void WhenEmpty(object token);
  }

  private struct Request {
    public Behaviour  behaviour;
    public GameObject go;
    public bool       on;
    public Object     enabler;
  }

  private struct WhenEmptyRequest {
    public Behaviour  owner;
    public IWatcher   watcher;
    public object     token;
  }

  private const int SANITY_LIMIT = 1000;

  private Queue<Request>          _todo = new Queue <Request> ();

  private Object _curEnabler;

  public static Object curEnabler {
    get { return self?._curEnabler; }
  }

  private Queue <WhenEmptyRequest>  _whenEmpty = new Queue<WhenEmptyRequest> ();

  private bool _busy = false;

  public static bool IsBusy {
    get { return self?._busy ?? false; }
  }

  private GameObject _curTarget;

  public static GameObject  curTarget {
    get { return self?._curTarget; }
  }

  /// <summary>
  /// When idle, a request matching the current state is dropped. While busy, every request is
  /// queued, because earlier queued ones may change the state first. A soft request is dropped if
  /// the same behaviour is already waiting.
  /// </summary>
  public          void  Enable  (Behaviour behaviour, bool on, Object enabler, bool soft) {
    if (!_busy && behaviour.enabled == on) return;

    if (_busy & soft) {
      foreach (Request request in _todo) {
        if (request.behaviour == behaviour) return;
      }
    }

    Process(new Request { behaviour = behaviour, on = on, enabler = enabler });
  }

  public          void  Enable  (GameObject go, bool on, Object enabler, bool soft) {
    if (!_busy && go.activeSelf == on) return;

    if (_busy & soft) {
      foreach (Request request in _todo) {
        if (request.go == go) return;
      }
    }

    Process(new Request { go = go, on = on, enabler = enabler });
  }

  /// <summary>
  /// The watcher runs at once when idle. Otherwise it runs after the queue drains, and only if
  /// owner still passes Unity's null check.
  /// </summary>
  public void WhenEmpty(Behaviour owner, IWatcher watcher, object token) {
    if (!_busy) watcher.WhenEmpty(token);
    else {
      _whenEmpty.Enqueue(new WhenEmptyRequest { owner = owner, watcher = watcher,
        token = token });
    }
  }

  private void Process(Request req) {
    _todo.Enqueue(req);

    // A nested call returns here; the running loop below picks its request up, so changes apply in
    // request order rather than recursively.
    if (_busy) return;

    _busy = true;

    try {
      int     count = 0;

      while (_todo.Count > 0) {
        Request request = _todo.Dequeue();

        _curEnabler = request.enabler;

        try {
          if (request.behaviour != null) request.behaviour.enabled = request.on;
          else if (request.go != null) {
            // _curTarget is set only for GameObject requests and keeps its value after the loop
            // ends.
            _curTarget = request.go;
            request.go.SetActive(request.on);
          }
        } finally { _curEnabler = null; }

        /* Just to be safe, in case I blow it, don't want to have a bug
         * snowball into a worse one.  If we ever DO overrun, just blow away our
         * queue. */
        if (++count > SANITY_LIMIT) _todo.Clear();

        // Watchers run only while the queue is empty. If one queues new requests, those are
        // processed before the remaining watchers run.
        while (_todo.Count == 0 && _whenEmpty.Count > 0) {
          WhenEmptyRequest  whenEmpty = _whenEmpty.Dequeue();

          if (whenEmpty.owner != null) whenEmpty.watcher.WhenEmpty(whenEmpty.token);
        }
      }
    } finally { _busy = false; }
  }
}
