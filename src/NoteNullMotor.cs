/*
 * A visual-only note motor: it queues a start and an end token per note and only shows the note's
 * object between them, with warmup and cooldown rounded to the beat on each tempo change. No
 * status is set and nothing is spawned.
 */
using UnityEngine;

[AddComponentMenu("Uber/Note/NoteNullMotor")]
public class NoteNullMotor : NoteBaseMotor {
    class StartNoteToken : Token {
        public override void Notify(NoteBaseMotor motor) => (motor as NoteNullMotor).StartNote(note);
    }

    class EndNoteToken : Token {
        public override void Notify(NoteBaseMotor motor) => (motor as NoteNullMotor).EndNote(note);
    }

    public float beatWindow = 0.2f;
    public float warmupTime = 0.1f;
    public float cooldownTime = 0.1f;
    float _adjWarmupTime;
    float _adjCooldownTime;

    public float adjWarmupTime => _adjWarmupTime;
    public float adjCooldownTime => _adjCooldownTime;

    protected override void EnqueueNote(Note note) {
        // there are no beat triggers - this motor is purely visual
        NotifyNote<StartNoteToken>(note, 0f, -_adjWarmupTime);
        NotifyNote<EndNoteToken>(note, 0f, _adjCooldownTime);
    }

    /// <summary>
    /// A note taken out of the queue is hidden at once through the same path as its end token.
    /// </summary>
    protected override void DequeueNote(Note note) => EndNote(note);
    protected override void OnChangeTempo() {
        base.OnChangeTempo();
        _adjWarmupTime = Conductor.RoundTimeToBeat(warmupTime);
        _adjCooldownTime = Conductor.RoundTimeToBeat(cooldownTime);
    }

    void StartNote(Note note) => note.gameObject.SetActive(true, this);
    void EndNote(Note note) => note.gameObject.SetActive(false, this, true);
}
