/*
 * Flies an object from where it was enabled to its note over duration of track play time, adding a
 * height taken from launchYCurve, and shows child objects for the note's status. It needs both the
 * enable position and the note before it can compute the offset, so both OnEnable and the note
 * setter try to. While enabled it watches the Referee's fire state to toggle onFire. Disabling
 * resets the children, the start position and the stop flag so the object can be reused.
 */
using UnityEngine;

[AddComponentMenu("Uber/Note/NoteProjectile")]
public class NoteProjectile : MonoBehaviour, Referee.IOnFireWatcher {
    public GameObject onHot;
    public GameObject onHit;
    public GameObject onPerfect;
    public GameObject onMiss;
    public GameObject onFire;

    public bool StopOnHit = false;
    public bool StopOnPerfect = false;

    public AnimationCurve launchYCurve;

    public Note note {
        get => _note;
        set {
            _note = value;
            UpdateMovement();
        }
    }

    public float duration { get; set; }

    Note _note;

    Transform _transform;
    Vector3 _movement;
    Vector3? _startPos;

    float _enableTime;
    bool _stopped;

    void OnEnable() {
        _transform = transform;
        _enableTime = Conductor.trackPlayTime;
        _startPos = transform.position;
        Nexus.If<Referee>()?.WatchOnFire(this);

        UpdateMovement();
    }

    void OnDisable() {
        if (onHot != null)
            onHot.SetActive(false, this);

        if (onHit != null)
            onHit.SetActive(false, this);

        if (onPerfect != null)
            onPerfect.SetActive(false, this);

        if (onMiss != null)
            onMiss.SetActive(false, this);

        if (onFire != null)
            onFire.SetActive(false, this);

        _startPos = null;
        _stopped = false;
        Nexus.If<Referee>()?.UnWatchOnFire(this);
    }

    public void Stop() => _stopped = true;

    void UpdateMovement() {
        if (_note == null || !_startPos.HasValue)
            return;

        // The offset is fixed at this moment; a note moving later is not followed.
        _movement = note.transform.position - _startPos.Value;
    }

    private void Update() {
        if (_stopped)
            return;

        // Progress is 0 at enable and 1 after duration. With enable at 10, duration 2 and play
        // time 11 it is 0.5, and it keeps growing past 1.
        float normPlayTime = (Conductor.trackPlayTime - _enableTime) / duration;
        float yMovement = launchYCurve.Evaluate(normPlayTime);
        // Scales the full offset to the note, y included, and the curve's height is added on top
        // of it.
        var xzMovement = _movement * normPlayTime;

        // _startPos is set in OnEnable, and Update only runs while the component is enabled.
        _transform.position = xzMovement + Vector3.up * yMovement + _startPos.Value;
    }

    void Referee.IOnFireWatcher.OnFireChanged(bool onFire) => this.onFire.Unwrap()?.SetActive(onFire, this);

    public void NoteStatusChanged() {
        GameObject statusObject = null;

        switch (note.status) {
            case Note.NoteStatus.Hot:
                statusObject = onHot;
                break;
            case Note.NoteStatus.Hit:
                statusObject = onHit;

                // Stop freezes the projectile where it is until it is next disabled.
                if (StopOnHit)
                    Stop();

                break;
            case Note.NoteStatus.Perfect:
                statusObject = onPerfect;

                if (StopOnPerfect)
                    Stop();

                break;
            case Note.NoteStatus.Miss:
                statusObject = onMiss;
                break;
        }

        if (statusObject != null)
            statusObject.SetActive(true, this);
    }
}
