/*
 * Drives a note through warmup, a beat window and cooldown by queuing four tokens per note, each
 * of which calls back into this motor when it fires. StartNote spawns a pooled indicator on the
 * note and marks it Warmup. StartBeat marks it Hot and spawns a pooled trigger whose probes can
 * raise it to Hit or Perfect. EndBeat turns a still-Hot note into a Miss and retires the trigger,
 * and EndNote hides the note and retires what remains. The two dictionaries hold each note's live
 * trigger and indicator between these calls.
 */
using System.Collections.Generic;

using UnityEngine;

[AddComponentMenu("Uber/Note/NoteGrabMotor")]
public class NoteGrabMotor : NoteBaseMotor {
    /// <summary>
    /// Each token forwards to the matching method on the motor it is notified with, passing the
    /// note it carries.
    /// </summary>
    class StartNoteToken : Token {
        public override void Notify(NoteBaseMotor motor) => (motor as NoteGrabMotor).StartNote(note);
    }

    class StartBeatToken : Token {
        public override void Notify(NoteBaseMotor motor) => (motor as NoteGrabMotor).StartBeat(note);
    }

    class EndBeatToken : Token {
        public override void Notify(NoteBaseMotor motor) => (motor as NoteGrabMotor).EndBeat(note);
    }

    class EndNoteToken : Token {
        public override void Notify(NoteBaseMotor motor) => (motor as NoteGrabMotor).EndNote(note);
    }

    /// <summary>
    /// Half-width of the hit window. It is queued as the first offset, negated for StartBeat and
    /// positive for EndBeat.
    /// </summary>
    public float beatWindow = 0.125f;
    public float warmupTime = 1f;
    public float cooldownTime = 1f;
    public NoteTrigger trigger;
    public NoteIndicator indicator;
    float _adjWarmupTime;
    float _adjCooldownTime;

    public float adjWarmupTime => _adjWarmupTime;
    public float adjCooldownTime => _adjCooldownTime;

    /// <summary>
    /// Warmup and cooldown use the beat-rounded values set in OnChangeTempo, so they stay zero
    /// until that has run.
    /// </summary>
    protected override void EnqueueNote(Note note) {
        NotifyNote<StartNoteToken>(note, 0f, -_adjWarmupTime);
        NotifyNote<StartBeatToken>(note, -beatWindow, 0f);
        NotifyNote<EndBeatToken>(note, beatWindow, 0f);
        NotifyNote<EndNoteToken>(note, 0f, _adjCooldownTime);
    }

    protected override void DequeueNote(Note note) => EndNote(note);
    protected override void OnChangeTempo() {
        base.OnChangeTempo();
        _adjWarmupTime = Conductor.RoundTimeToBeat(warmupTime);
        _adjCooldownTime = Conductor.RoundTimeToBeat(cooldownTime);
    }

    Dictionary<Note, NoteTrigger> triggers = new Dictionary<Note, NoteTrigger>();
    Dictionary<Note, NoteIndicator> indicators = new Dictionary<Note, NoteIndicator>();

    /// <summary>
    /// Only notes with a live indicator react. For any other note GetValueOrDefault yields null and
    /// the call is skipped.
    /// </summary>
    public override void NoteStatusChanged(Note note) => indicators.GetValueOrDefault(note)?.NoteStatusChanged();

    void StartNote(Note note) {
        // A note started already, and queued again by a tempo change or reset, keeps its parts.
        if (indicators.ContainsKey(note)) return;
        var newIndicator = PrefabPool.Spawn(indicator, this, note.transform, note.transform.position, note.transform.rotation, false);
        newIndicator.note = note;
        indicators.Add(note, newIndicator);
        newIndicator.gameObject.SetActive(true, this);

        note.gameObject.SetActive(true, this);    // enable the child GameObject.  cheaper than adding/removing coroutines
        note.status = Note.NoteStatus.Warmup;
    }

    void StartBeat(Note note) {
        note.status = Note.NoteStatus.Hot;
        var noteTransform = note.transform;
        var newTrigger = PrefabPool.Spawn(trigger, this, noteTransform, noteTransform.position, noteTransform.rotation, false);
        newTrigger.note = note;
        // Dictionary.Add throws if the note already has a trigger, so a second StartBeat before
        // EndBeat or EndNote would fail.
        triggers.Add(note, newTrigger);
        newTrigger.gameObject.SetActive(true, this);
    }

    void EndBeat(Note note) {
        if (note.status == Note.NoteStatus.Hot)
            note.status = Note.NoteStatus.Miss;

        PrefabPool.Retire(triggers.Take(note), this);
        // Calls the base implementation directly, so the indicator override above is not run from
        // here.
        base.NoteStatusChanged(note);
    }

    void EndNote(Note note) {
        note.gameObject.SetActive(false, this, true);
        PrefabPool.Retire(triggers.Take(note), this);
        PrefabPool.Retire(indicators.Take(note), this);
    }
}
