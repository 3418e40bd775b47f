/*
 * Schedules one-shot and repeating watcher notifications against an abstract clock and fires the
 * due ones when RunEvents is called. Pending events sit in a list kept sorted by event time, and
 * each keeps its index and offset so its time can be recomputed when the clock's period changes. A
 * repeating pulse has one queued event at a time and queues its next after firing. A revision
 * counter on the pulse marks queued events from older schedulings as stale, which is how cancel
 * and replace work without searching the list.
 */
using System;
using System.Collections.Generic;
using Log = UnityEngine.Debug;

internal class PeriodicEventScheduler<Watcher,Time> where Time: IComparable<Time>
{
  public PeriodicEventScheduler(IClock clock)
  {
    this.clock = clock;
  }

  public bool WatchOnEvent(UnityEngine.Behaviour target, Watcher watcher, Time index, Time timeOffset, object token=null)
  {
    if (target == null)
      return false;

    // Only a time strictly before Now is rejected; a time equal to Now is accepted and fires on
    // the next RunEvents.
    if (clock.GetEventTime(index, timeOffset).CompareTo(clock.Now) < 0)
      return false;

    _WatchOnEvent(target, watcher, index, timeOffset, null, token);
    return true;
  }
  public void CancelOnEvent(UnityEngine.Behaviour owner)
  {
    // The finder is static and shared by every scheduler with the same type arguments; with pulse
    // set to null it matches only the owner's one-shot events, so pulse events stay queued.
    _eventFinder.ownerId = owner.GetInstanceID();
    _eventFinder.pulse = null;
    
    _events.RemoveIf(_eventFinder);
  }
  
  public void PulseOnEvent(UnityEngine.Behaviour owner, Watcher watcher, Time eventOffset, Time timeOffset, object token=null)
  {
    var pulse = _eventPulseTrash.PopOrDefault() ?? new EventPulse();
    pulse.owner = owner;
    pulse.ownerId = owner.GetInstanceID();
    pulse.watcher = watcher;
    pulse.eventOffset = eventOffset;
    pulse.timeOffset = timeOffset;
    pulse.token = token;

    // One pulse per owner: a second call cancels the owner's earlier pulse and replaces it.
    CancelPulseOnEvent(owner);
    _eventPulses[pulse.ownerId] = pulse;

    EnqueueEventPulse(pulse);
  }
  public void CancelPulseOnEvent(UnityEngine.Behaviour owner)
  {
    if (owner == null)
      return;

    var ownerId = owner.GetInstanceID();
    var pulse = _eventPulses.Take(ownerId);
    if (pulse != null)
    {
      // Bumping the revision makes the pulse's queued event stale, so RunEvents skips it. The
      // revision is not reset when the object is reused from the trash, so old events stay stale.
      pulse.revision += 1;
      _eventPulseTrash.Add(pulse);
    }
  }
  
  public void RunEvents()
  {
    AdjustPeriod();
  
    var now = clock.Now;
    while (_events.Count > 0)
    {
      var next = _events[0];
      // Events due exactly now also fire; since the list is sorted, the first later event ends the
      // pass.
      if (next.eventTime.CompareTo(now) > 0)
        break;

      _events.RemoveAt(0);

      var owner = next.owner;
      if (owner != null)
      {
        if (next.pulse != null)
        {
          // A stale pulse event was replaced or cancelled after being queued, so it is dropped
          // without notifying.
          if (next.pulse.revision != next.pulseRevision)
          {
            continue;
          }
        }

        try
        {
          clock.NotifyEvent(next.watcher, next.token);
        }
        catch (Exception e)
        {
          // A throwing watcher is logged against its owner and does not stop the remaining due
          // events.
          UnityEngine.Debug.LogError(string.Format("Conductor.Event encountered an exception while processing {0}+{1} for {2}: {3}", next.index, next.timeOffset, owner, e), owner);
        }
        
        // The pulse schedules its next occurrence only after firing, so a pulse fires at most once
        // per RunEvents pass for each queued event. One cancelled or queued again while firing is
        // left alone.
        if (next.pulse != null && next.pulse.revision == next.pulseRevision)
          EnqueueEventPulse(next.pulse);
      }
      else if (next.pulse != null && next.pulse.revision == next.pulseRevision)
      {
        // The owner was destroyed, so its current pulse is dropped and recycled instead of being
        // scheduled again.
        _eventPulses.Remove(next.ownerId);
        _eventPulseTrash.Add(next.pulse);
      }
      
      _eventTrash.Add(next);
    }
  }
  
  public void Reset(IAction<Watcher> resetter)
  {
    // Swapping leaves _events empty, so events queued by the resetter go into a fresh list while
    // the old ones are walked.
    Misc.Swap(ref _eventResetBuffer, ref _events);
    
    // A watcher with several pending events is reset once; its Reset queues all of them again.
    foreach (var e in _eventResetBuffer)
    {
      // Watchers whose owner was destroyed are not reset, so their events are dropped.
      if (e.owner != null && _resetWatchers.Add(e.watcher))
        resetter.Eval(e.watcher);
    }
    _eventResetBuffer.Clear();
    _resetWatchers.Clear();
    
    foreach (var p in _eventPulses.ValuesExt())
      EnqueueEventPulse(p);
  }
  
  //==========================================================================
  // Implementation
  class Event
  {
    public UnityEngine.Behaviour owner;
    public int ownerId;

    public Watcher watcher;
    public Time eventTime;
    /// <summary>
    /// These are kept so AdjustPeriod can recompute eventTime after a period change.
    /// </summary>
    public Time index;
    public Time timeOffset;
    public EventPulse pulse;
    /// <summary>
    /// Revision of the pulse when this event was queued; a mismatch with the pulse's current
    /// revision marks the event stale.
    /// </summary>
    public int pulseRevision;
    public object token;
  }
  class EventPulse
  {
    public UnityEngine.Behaviour owner;
    public int ownerId;
    
    public Watcher watcher;
    public Time eventOffset;
    public Time timeOffset;
    public object token;

    public int revision;
  }
  
  class EventComparer: IComparer<Event>
  {
    public int Compare(Event x, Event y)
    {
      return x.eventTime.CompareTo(y.eventTime);
    }
  }
  
  EventComparer               _eventSort      = new EventComparer();
  
  IClock                      clock;
  
  Time                        _cachedPeriod;
  bool                        _cachedPeriodSet = false;

  List<Event>                 _events         = new List<Event>();
  List<Event>                 _eventTrash     = new List<Event>();
  List<Event>                 _eventResetBuffer= new List<Event>();
  HashSet<Watcher>            _resetWatchers = new HashSet<Watcher>();

  Dictionary<int,EventPulse>  _eventPulses     = new Dictionary<int,EventPulse>();
  List<EventPulse>            _eventPulseTrash = new List<EventPulse>();

  class EventFinder: IFunc<Event,bool>
  {
    public int ownerId;
    public EventPulse pulse;

    public bool Eval(Event e)
      {return (e.pulse == pulse) && (e.ownerId == ownerId) && (e.pulse == null || e.pulse.revision == e.pulseRevision);}
  }
  static EventFinder _eventFinder = new EventFinder();
  
  void _WatchOnEvent(UnityEngine.Behaviour owner, Watcher watcher, Time index, Time timeOffset, EventPulse pulse, object token)
  {
    // With nothing queued, no existing times depend on the old period, so the cache is refreshed
    // and the next AdjustPeriod does not recompute needlessly.
    if (_events.Count == 0)
    {
      _cachedPeriod = clock.Period;
      _cachedPeriodSet = true;
    }

    var e = _eventTrash.PopOrDefault() ?? new Event();
    e.owner           = owner;
    e.ownerId         = owner.GetInstanceID();
    e.watcher         = watcher;
    e.eventTime       = clock.GetEventTime(index, timeOffset);
    e.index           = index;
    e.timeOffset      = timeOffset;
    e.pulse           = pulse;
    e.pulseRevision   = (pulse!=null) ? pulse.revision : 0;
    e.token           = token;

    _events.AddSorted(e, _eventSort);
  }
  
  void EnqueueEventPulse(EventPulse pulse)
  {
    if (pulse.owner != null)
    {
      // Incrementing before queuing makes any event still queued for this pulse stale, so a pulse
      // has at most one live event.
      pulse.revision += 1;
      _WatchOnEvent(pulse.owner, pulse.watcher, clock.ResolveEventOffset(pulse.eventOffset), pulse.timeOffset, pulse, pulse.token);
    }
  }
  
  void AdjustPeriod()
  {
    var p = clock.Period;
    
    if (!_cachedPeriodSet)
    {
      _cachedPeriod = p;
      _cachedPeriodSet = true;
    }
    else if (_cachedPeriod.CompareTo(p) == 0)
      return;

    _cachedPeriod = p;

    //adjust and resort the event times
    foreach (var e in _events)
      e.eventTime = clock.GetEventTime(e.index, e.timeOffset);
    _events.Sort(_eventSort);
    
    // Reached only when the period changed, after every time has been recomputed and the list
    // resorted.
    clock.NotifyAdjustment();
  }

  
  public interface IClock
  {
    Time            Now                                   {get;}
    Time            Period                                {get;}

    Time            GetEventTime(Time index, Time offset) ;
    Time            ResolveEventOffset(Time eventOffset);
    
    void            NotifyEvent(Watcher watcher, object token)     ;
    void            NotifyAdjustment()                    ;
  }
}
