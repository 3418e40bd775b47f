/*
 * Lays a chain of child segments along recent poses of a source, one pose per child. Each
 * LateUpdate places children from the oldest stored pose onward and hides the rest. It then
 * records the previous pose while the source moves fast and drops one pose per frame while it is
 * idle, so the trail shrinks away.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Uber/Misc/Trail")]
public class Trail : MonoBehaviour {
    public Transform       source;
    [Tooltip("Speed at which the trail will be considered idle, in m/s")]
    public float           idleSpeed = 4;
    [Tooltip("Add trail items between each sample.")]
    public bool            overSample = true;

    private struct State {
        public Quaternion rotation;
        public Vector3 position;
    }
    private Queue<State> _states = new Queue<State>();
    private State _lastState;

	void LateUpdate() {
        if (source == null)
            return;

        var it = _states.GetEnumerator();
        bool inactive = false;

	    foreach (GameObject seg in gameObject.Children()) {
	        if (!inactive && it.MoveNext()) {
	            State s = it.Current;
    	        seg.SetActive(true, this);
                seg.transform.position = s.position;
                seg.transform.rotation = s.rotation;
    	    }
    	    else {
                inactive = true;
        	    seg.SetActive(false, this);
    	    }
	    }

        Vector3 travel = source.position - _lastState.position;

	    // Movement threshold per frame: idleSpeed 4 at 0.02 s gives 0.08 m.
	    if (travel.magnitude > idleSpeed * Time.deltaTime) {
	        _states.Enqueue(_lastState);

            if (overSample) {
    	        _states.Enqueue(new State() {
                    position = (source.position + _lastState.position) / 2,
                    rotation = Quaternion.Slerp(source.rotation, _lastState.rotation, 0.5f)
                });
            }

	        // Never keeps more poses than there are children to show them.
	        while (_states.Count > transform.childCount)
	            _states.Dequeue();
	    }
	    else if (_states.Count > 0) {
	        _states.Dequeue();
	    }

        _lastState.position = source.position;
        _lastState.rotation = source.rotation;
	}
}
