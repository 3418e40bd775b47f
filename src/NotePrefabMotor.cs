/*
 * Spawns a pooled prefab for each note under a spawn root, or under a labelled socket inside it,
 * and tracks it from warmup to cooldown through four queued tokens. During the beat window it
 * switches on the pins labelled beatWindowLabel inside the instance, along with the shared onBeat
 * object. When hit or miss labels are set, it registers itself with the matching EnableSyncProbe
 * found in the instance and flashes onHit or onMiss when that probe turns on. On start it can also
 * report the note to a Periphery on the main camera. EndNote undoes the registrations and retires
 * the instance.
 */
using System.Collections.Generic;

using UnityEngine;

[AddComponentMenu("Uber/Note/NotePrefabMotor")]
public class NotePrefabMotor : NoteBaseMotor, EnableSyncProbe.IWatcher {
    class StartNoteToken : Token {
        public override void Notify(NoteBaseMotor motor) => (motor as NotePrefabMotor).StartNote(note);
    }

    class StartBeatToken : Token {
        public override void Notify(NoteBaseMotor motor) => (motor as NotePrefabMotor).StartBeat(note);
    }

    class EndBeatToken : Token {
        public override void Notify(NoteBaseMotor motor) => (motor as NotePrefabMotor).EndBeat(note);
    }

    class EndNoteToken : Token {
        public override void Notify(NoteBaseMotor motor) => (motor as NotePrefabMotor).EndNote(note);
    }

    public float preBeatWindow = 0.125f;
    public float postBeatWindow = 0.125f;
    public float warmupTime = 1f;
    public float cooldownTime = 1f;
    /// <summary>
    /// When false, warmup and cooldown are used as entered rather than rounded with
    /// Conductor.RoundTimeToBeat.
    /// </summary>
    public bool roundToBeat = false;
    public bool peripheryNotify = true;

    public GameObject prefab;
    public Transform spawnRoot;
    public Label spawnRootSocketLabel;
    public GameObject onNote;
    public GameObject onBeat;

    public Label beatWindowLabel;

    [Tooltip("Choose if this is a hit or chop")]
    public bool isHit = true;

    [Tooltip("Pin to watch via EnableSyncProbe for when the note is hit.")]
    public Label onNoteHitLabel;
    [Tooltip("Game object flashed when the note is hit, if onNoteHitLabel is set.")]
    public GameObject onHit;
    [Tooltip("Pin to watch via EnableSyncProbe for when the note is missed.")]
    public Label onNoteMissLabel;
    [Tooltip("Game object flashed when the note is missed, if onNoteMissLabel is set.")]
    public GameObject onMiss;

    float _adjWarmupTime;
    float _adjCooldownTime;

    /// <summary>
    /// Live instance per note. A note's entry lets the beat methods and EndNote find its prefab.
    /// Without an entry, StartNote spawns one and EndNote does nothing.
    /// </summary>
    Dictionary<Note, GameObject> _prefabs = new Dictionary<Note, GameObject>();

    /// <summary>
    /// Reverse maps from each registered probe to its note, read by ProbeDelta to tell hit probes
    /// from miss probes.
    /// </summary>
    Dictionary<EnableSyncProbe, Note> _hitSyncs = new Dictionary<EnableSyncProbe, Note>();
    Dictionary<EnableSyncProbe, Note> _missSyncs = new Dictionary<EnableSyncProbe, Note>();

    /// <summary>
    /// Static, so one cached Periphery is shared by every motor of this type.
    /// </summary>
    static Periphery _periphery;


    public float adjWarmupTime => _adjWarmupTime;
    public float adjCooldownTime => _adjCooldownTime;

    /// <summary>
    /// Start and beat start share the negative pre-window offset, and beat end and note end share
    /// the positive post-window offset. Warmup and cooldown go in the second slot.
    /// </summary>
    protected override void EnqueueNote(Note note) {
        NotifyNote<StartNoteToken>(note, -preBeatWindow, -_adjWarmupTime);
        NotifyNote<StartBeatToken>(note, -preBeatWindow, 0f);
        NotifyNote<EndBeatToken>(note, postBeatWindow, 0f);
        NotifyNote<EndNoteToken>(note, postBeatWindow, _adjCooldownTime);
    }

    protected override void DequeueNote(Note note) => EndNote(note);
    protected override void OnChangeTempo() {
        base.OnChangeTempo();
        _adjWarmupTime = roundToBeat ? Conductor.RoundTimeToBeat(warmupTime) : warmupTime;
        _adjCooldownTime = roundToBeat ? Conductor.RoundTimeToBeat(cooldownTime) : cooldownTime;
    }

    /// <summary>
    /// Set on the first successful socket lookup and reused for all later spawns. While the lookup
    /// finds nothing it is retried on each spawn.
    /// </summary>
    Transform _cacheSpawnRootSocket;

    void StartNote(Note note) {
        // A note started already, and queued again by a tempo change or reset, keeps its parts.
        if (_prefabs.ContainsKey(note)) return;
        // Falls back to this motor's own transform when the unwrapped spawnRoot is null.
        var spawnParent = spawnRoot.Unwrap() ?? transform;

        if (spawnRootSocketLabel) {
            if (!_cacheSpawnRootSocket)
                _cacheSpawnRootSocket = Pin.FindOne<Transform>(spawnRootSocketLabel, spawnParent);

            spawnParent = _cacheSpawnRootSocket ?? spawnParent;
        }

        var newPrefab = PrefabPool.Spawn(prefab, this, spawnParent, spawnParent.position, spawnParent.rotation, false);

        _prefabs.Add(note, newPrefab);

        // Lets code on the instance find the note it was spawned for.
        newPrefab.EnsureComponent<NoteRef>().note = note;

        newPrefab.SetActive(true, this);

        note.gameObject.SetActive(true, this);    // enable the child game object, but not the note GGO.  cheaper than adding/removing coroutines
        note.status = Note.NoteStatus.Warmup;

        if (onNote)
            onNote.SetActive(true, this);

        if (onNoteHitLabel) {
            var syncComp = Pin.FindOne<EnableSyncProbe>(onNoteHitLabel, newPrefab);

            if (!syncComp) {
                Debug.LogWarning($"EnableSync for {onNoteHitLabel.name} not found in {newPrefab.name}", this);
            } else {
                _hitSyncs.Add(syncComp, note);
                // Registering the motor, which implements EnableSyncProbe.IWatcher, is what lets
                // the probe call ProbeDelta and ProbeDestroy below.
                syncComp.AddSync(this);
            }
        }

        if (onNoteMissLabel) {
            var syncComp = Pin.FindOne<EnableSyncProbe>(onNoteMissLabel, newPrefab);

            if (!syncComp) {
                Debug.LogWarning($"EnableSync for {onNoteMissLabel.name} not found in {newPrefab.name}", this);
            } else {
                _missSyncs.Add(syncComp, note);
                syncComp.AddSync(this);
            }
        }

        if (peripheryNotify) {
            // The cached value is reused unless its unwrapped value is null, in which case it is
            // looked up again on the main camera's object.
            _periphery = _periphery.Unwrap() ?? Camera.main.gameObject.GetComponent<Periphery>();

            if (!_periphery) {
                Debug.LogWarning("Missing Periphery on Main Camera", Camera.main);
            } else {
                // Reports the hit-or-chop choice and the spawn parent's position, not the note's
                // own position.
                _periphery.Note(isHit, spawnParent.position);
            }
        }
    }

    void StartBeat(Note note) {
        note.status = Note.NoteStatus.Hot;

        if (beatWindowLabel) {
            var instance = _prefabs.GetValueOrDefault(note);
            // Notes with no live instance skip the pin toggling.
            if (instance) {
                foreach (var p in Pin.Find(beatWindowLabel, instance))
                    p.gameObject.SetActive(true, this);
            }
        }

        if (onBeat)
            onBeat.SetActive(true, this);
    }

    void EndBeat(Note note) {
        // Unlike the grab motor, a note still Hot when the window closes goes back to Active
        // rather than Miss.
        if (note.status == Note.NoteStatus.Hot)
            note.status = Note.NoteStatus.Active;

        if (beatWindowLabel) {
            var instance = _prefabs.GetValueOrDefault(note);
            if (instance) {
                foreach (var p in Pin.Find(beatWindowLabel, instance))
                    p.gameObject.SetActive(false, this);
            }
        }

        if (onBeat)
            onBeat.SetActive(false, this);
    }

    void EndNote(Note note) {
        var instance = _prefabs.GetValueOrDefault(note);
        // Returning when there is no instance makes the work run once per note, although both the
        // end token and DequeueNote call EndNote.
        if (!instance)
            return;

        note.gameObject.SetActive(false, this, true);
        _prefabs.Remove(note);

        // The probes are found again inside the instance and unregistered before it is retired to
        // the pool, while it can still be searched.
        if (onNoteHitLabel) {
            var syncComp = Pin.FindOne<EnableSyncProbe>(onNoteHitLabel, instance);

            if (syncComp) {
                syncComp.RemoveSync(this);
                _hitSyncs.Remove(syncComp);
            }
        }

        if (onNoteMissLabel) {
            var syncComp = Pin.FindOne<EnableSyncProbe>(onNoteMissLabel, instance);

            if (syncComp) {
                syncComp.RemoveSync(this);
                _missSyncs.Remove(syncComp);
            }
        }

        PrefabPool.Retire(instance, this);

        if (onNote)
            onNote.SetActive(false, this);

    }

    void EnableSyncProbe.IWatcher.ProbeDelta(EnableSyncProbe probe, bool on) {
        // Only a probe switching on counts; switching off is ignored.
        if (!on)
            return;

        var foundSync = false;

        if (onHit) {
            var note = _hitSyncs.GetValueOrDefault(probe);

            if (note) {
                // Turning onHit on and straight back off runs its enable and disable callbacks in
                // the same call, so it flashes without staying active.
                onHit.SetActive(true, this);
                onHit.SetActive(false, this);

                foundSync = true;
            }
        }

        if (onMiss) {
            var note = _missSyncs.GetValueOrDefault(probe);

            if (note) {
                onMiss.SetActive(true, this);
                onMiss.SetActive(false, this);

                foundSync = true;
            }
        }

        // Also warns when onHit and onMiss are both unset, since then neither lookup runs.
        if (!foundSync) {
            Debug.LogWarning($"Hit or miss not found for probe {probe.name} for motor {base.name}", this);
        }
    }

    /// <summary>
    /// Drops a destroyed probe from both maps so ProbeDelta can no longer match it.
    /// </summary>
    void EnableSyncProbe.IWatcher.ProbeDestroy(EnableSyncProbe probe) {
        _hitSyncs.Remove(probe);
        _missSyncs.Remove(probe);
    }
}
