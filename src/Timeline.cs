/*
 * Plays a list of timed activations. On enable it turns each event into sorted on and off edges,
 * and Update applies every edge whose time has passed since the start. Elapsed time survives a
 * disable and re-enable; a finished run, or resetOnEnable, rebuilds the edges and starts again
 * from zero. With cleanup, the component deactivates its own object after the last edge, which
 * also switches all targets off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/** Simple behavior that toggles game objects on their specified timelines.
 */
[AddComponentMenu("Uber/Misc/Timeline")]
public class Timeline : MonoBehaviour {

    [Serializable]
	public struct Event {
		[Tooltip("Game object to activate")]
		public GameObject       target;
		public float            time;
		[Tooltip("How long to keep target activated.  Use -1 to never de-activate, 0 to immediately toggle.")]
		public float            duration;
	}

	private struct EventEdge {
	    public GameObject target;
	    public float      time;
	    public bool       on;
	}

	public Event[]              events = new Event[0];
	[Tooltip("Disables all targets when the Timeline is disabled")]
	public bool                 cleanup = true;
	[Tooltip("Start over every time the game object is enabled")]
	public bool                 resetOnEnable = false;
	[Tooltip("Take director pausing into account")]
	public bool                 pauseSync = true;

	private List<EventEdge> _todo = new List<EventEdge>();
	private int             _nextTodo = 0;
	private float           _startTime = 0;
	private float           _endTime = 0;

    /// <summary>
    /// Elapsed seconds since the start, frozen at the moment of disable while inactive.
    /// </summary>
    public float now {
		get {
            return isActiveAndEnabled ? (localClock - _startTime) : (_endTime - _startTime);
        }

	}

	/// <summary>
	/// Director time follows director pausing, while Time.time does not.
	/// </summary>
	private float localClock {
        get {
            return pauseSync ? Nexus.Get<Director>().now : Time.time;
        }
    }

	// Because this is better done in the inspector.
	[ContextMenu("Sort Events")]
	void SortEvents() {
	    // Only tidies the inspector list; runtime order comes from the sorted edges.
	    Array.Sort(events, _sortEventsByTime);
	}

	void OnEnable() {
	    if (resetOnEnable || _nextTodo >= _todo.Count) {
	        _todo.Clear();

	        _nextTodo = 0;
	        _startTime = 0;
	        _endTime = 0;

	        DisableAllTargets();

	        // Reconstruct the edges of the timeline.
	        foreach (Event e in events) {
	            _todo.AddSorted(new EventEdge() {
	                target = e.target,
	                time = e.time,
	                on = true
	            }, _sortEdgesByTime);

	            // A negative duration adds no off edge, so the target stays on. Zero adds an off
	            // edge at the same time as the on edge, after it, since AddSorted keeps ties in the
	            // order they were added.
	            if (e.duration >= 0) {
    	            // An event at time 2 with duration 3 gives an on edge at 2 and an off edge at
    	            // 5.
    	            _todo.AddSorted(new EventEdge() {
    	                target = e.target,
    	                time = e.time + e.duration,
    	                on = false
    	            }, _sortEdgesByTime);
	            }
	        }
	    }

        // Restarts the clock so elapsed time resumes where it stopped; after a reset both values
        // are zero, and the start is simply the current clock.
        _startTime = localClock - (_endTime - _startTime);
	}

	void OnDisable() {
		_endTime = localClock;
		// Targets are left as they are when pausing mid-run, so re-enabling continues with the
		// same state.
		if (cleanup && (resetOnEnable || _nextTodo >= _todo.Count))
			DisableAllTargets();
	}

	void Update() {
		float now = localClock - _startTime;

		while (_nextTodo < _todo.Count) {
		    EventEdge e = _todo[_nextTodo];
		    // Edges are in time order, so the first future edge ends this frame's work.
		    if (e.time > now)
		        break;

		    if (e.target != null)
			    e.target.SetActive(e.on, this);

		    ++_nextTodo;
		}

		if (cleanup && _nextTodo >= _todo.Count)
            gameObject.SetActive(false, this);
	}

	void DisableAllTargets() {
        foreach (Event e in events) {
            if (e.target != null)
                e.target.SetActive(false, this);
        }
	}

    private class EventsByTime : Comparer<Event> {
        public override int Compare(Event x, Event y) {
            return x.time.CompareTo(y.time);
        }
    }
	private static EventsByTime _sortEventsByTime = new EventsByTime();

    private class EventEdgesByTime : Comparer<EventEdge> {
	    public override int Compare(EventEdge x, EventEdge y)  {
            return x.time.CompareTo(y.time);
        }
	}
    private static EventEdgesByTime _sortEdgesByTime = new EventEdgesByTime();
}
