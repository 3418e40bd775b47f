using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Indexes the registered pins by label, and tells the queries on a label of the pins that come
/// and go under their parent (anywhere, for a null parent).
/// </summary>
[AddComponentMenu("")]
public class PinKeeper : Nexus.Client<PinKeeper>
{
  /// <summary>
  /// The pins found at the time of asking, in order of registration; it can be walked any number
  /// of times, and changes to the pins while it is walked do not touch it.
  /// </summary>
  public struct PinEnumerable : IEnumerable<Pin>
  {
    public readonly Label label;
    private readonly Pin[] _pins;

    public PinEnumerable(Label label, Pin[] pins)
    {
      this.label = label;
      _pins = pins;
    }

    public int Count { get { return _pins?.Length ?? 0; } }

    public Enumerator GetEnumerator() { return new Enumerator(_pins); }
    IEnumerator<Pin> IEnumerable<Pin>.GetEnumerator() { return GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    public struct Enumerator : IEnumerator<Pin>
    {
      private readonly Pin[] _pins;
      private int _index;

      public Enumerator(Pin[] pins)
      {
        _pins = pins;
        _index = -1;
      }

      public Pin Current { get { return _pins[_index]; } }
      object IEnumerator.Current { get { return Current; } }
      public bool MoveNext() { return _pins != null && ++_index < _pins.Length; }
      public void Reset() { _index = -1; }
      public void Dispose() { }
    }
  }

  private class Watch
  {
    public Behaviour owner;
    public Transform parent;
    public Pin.IWatcher watcher;
    /// <summary>
    /// The pins the watcher has been told of, by Start or Add, and not yet by Remove or Dirty.
    /// </summary>
    public HashSet<Pin> pins = new HashSet<Pin>(ReferenceEqualityComparer.Instance);
    public bool ended;
  }

  private static readonly Pin[] _noPins = new Pin[0];

  private Dictionary<Label, List<Pin>> _pins =
    new Dictionary<Label, List<Pin>>(ReferenceEqualityComparer.Instance);
  /// <summary>
  /// The label each pin was registered under, which stays its key if the pin's label changes.
  /// </summary>
  private Dictionary<Pin, Label> _labels =
    new Dictionary<Pin, Label>(ReferenceEqualityComparer.Instance);
  private Dictionary<Label, List<Watch>> _watches =
    new Dictionary<Label, List<Watch>>(ReferenceEqualityComparer.Instance);

  public static PinEnumerable GetEmptyPins(Label label) => new PinEnumerable(label, _noPins);

  public static PinEnumerable GetEmptyPins(Label label, Transform parent) => new PinEnumerable(label, _noPins);

  /// <summary>
  /// Registering a registered pin again does nothing; a pin without a label is not registered.
  /// </summary>
  public void Register(Pin pin)
  {
    if (pin == null || pin.label == null || _labels.ContainsKey(pin))
      return;

    Label label = pin.label;
    List<Pin> pins;

    if (!_pins.TryGetValue(label, out pins))
    {
      pins = new List<Pin>();
      _pins[label] = pins;
    }

    _labels[pin] = label;
    pins.Add(pin);

    foreach (Watch watch in WatchesOf(label))
    {
      if (!watch.ended && IsUnder(pin, watch.parent) && watch.pins.Add(pin))
        watch.watcher.Add(pin);
    }
  }

  public void Forget(Pin pin)
  {
    Label label;

    if (ReferenceEquals(pin, null) || !_labels.TryGetValue(pin, out label))
      return;

    _labels.Remove(pin);
    RemoveFrom(_pins[label], pin);

    foreach (Watch watch in WatchesOf(label))
    {
      if (watch.ended || !watch.pins.Remove(pin))
        continue;

      // A destroyed pin can no longer be looked at, so the watcher is only told to tidy up.
      if (pin != null)
        watch.watcher.Remove(pin);
      else
        watch.watcher.Dirty(label);
    }
  }

  public PinEnumerable PinsWithLabel(Label label) => Collect(label, null);

  /// <summary>
  /// The pins with the label on parent or below it; a null parent means anywhere.
  /// </summary>
  public PinEnumerable ChildPinsWithLabel(Label label, Transform parent) => Collect(label, parent.Unwrap());

  /// <summary>
  /// Watches a label: watcher.Start hears of the pins there are now before this returns, then Add,
  /// Remove and Dirty of the changes until UnQuery with the same arguments.
  /// </summary>
  public void Query(Behaviour owner, Label label, Transform parent, Pin.IWatcher watcher)
  {
    parent = parent.Unwrap();

    PinEnumerable pins = Collect(label, parent);

    if (label != null)
    {
      var watch = new Watch { owner = owner, parent = parent, watcher = watcher };

      foreach (Pin pin in pins)
        watch.pins.Add(pin);

      List<Watch> watches;

      if (!_watches.TryGetValue(label, out watches))
      {
        watches = new List<Watch>();
        _watches[label] = watches;
      }

      // Listed before Start, so that pins appearing during Start are told as Add.
      watches.Add(watch);
    }

    watcher.Start(pins);
  }

  /// <summary>
  /// Ends the query made with the same arguments; End hears of the pins the watcher still knows.
  /// </summary>
  public void UnQuery(Behaviour owner, Label label, Transform parent, Pin.IWatcher watcher)
  {
    List<Watch> watches;

    if (label == null || !_watches.TryGetValue(label, out watches))
      return;

    // The parent may have been destroyed since the query, which then matches a null one.
    int index = watches.FindIndex(w => !w.ended
      && ReferenceEquals(w.owner, owner)
      && ReferenceEquals(w.watcher, watcher)
      && (ReferenceEquals(w.parent, parent) || (w.parent == null && parent == null)));

    if (index < 0)
      return;

    Watch watch = watches[index];
    watches.RemoveAt(index);
    watch.ended = true;

    var known = new List<Pin>();

    foreach (Pin pin in watch.pins)
    {
      if (pin != null)
        known.Add(pin);
    }

    watcher.End(new PinEnumerable(label, known.ToArray()));
  }

  /// <summary>
  /// Snapshot of the pins with the label under parent. Pins destroyed without being forgotten are
  /// dropped here, and the watchers that knew them are told Dirty.
  /// </summary>
  private PinEnumerable Collect(Label label, Transform parent)
  {
    List<Pin> pins;

    if (label == null || !_pins.TryGetValue(label, out pins))
      return GetEmptyPins(label, parent);

    var found = new List<Pin>();
    bool dirty = false;

    foreach (Pin pin in pins)
    {
      if (pin == null)
        dirty = true;
      else if (IsUnder(pin, parent))
        found.Add(pin);
    }

    if (dirty)
      Purge(label, pins);

    return new PinEnumerable(label, found.ToArray());
  }

  private void Purge(Label label, List<Pin> pins)
  {
    var dead = pins.FindAll(pin => pin == null);
    pins.RemoveAll(pin => pin == null);

    foreach (Pin pin in dead)
      _labels.Remove(pin);

    foreach (Watch watch in WatchesOf(label))
    {
      bool knew = false;

      foreach (Pin pin in dead)
        knew |= watch.pins.Remove(pin);

      if (knew && !watch.ended)
        watch.watcher.Dirty(label);
    }
  }

  /// <summary>
  /// A copy, so watchers may query and unquery while they are told; queries whose owner was
  /// destroyed are dropped.
  /// </summary>
  private Watch[] WatchesOf(Label label)
  {
    List<Watch> watches;

    if (!_watches.TryGetValue(label, out watches))
      return new Watch[0];

    for (int i = watches.Count - 1; i >= 0; --i)
    {
      if (watches[i].owner.IsDestroyed())
      {
        watches[i].ended = true;
        watches.RemoveAt(i);
      }
    }

    return watches.ToArray();
  }

  private static bool IsUnder(Pin pin, Transform parent)
  {
    if (ReferenceEquals(parent, null))
      return true;

    for (Transform t = pin.transform; t != null; t = t.parent)
    {
      if (ReferenceEquals(t, parent))
        return true;
    }

    return false;
  }

  private static void RemoveFrom(List<Pin> pins, Pin pin)
  {
    int index = pins.FindIndex(p => ReferenceEquals(p, pin));

    if (index >= 0)
      pins.RemoveAt(index);
  }
}
