/*
 * Exercises notes end to end: their beat timing under the Conductor, the parts their motors spawn,
 * how probes and zones turn into Referee scores, multipliers and stars, edge flashes, history
 * ledgers and conductor resets. Every object is built by small helpers that create it switched
 * off, wire its fields and only then switch it on, so each component already holds its settings
 * when it wakes. Time moves only through Host.Frame, which RunUntil calls in 1/60 s steps until a
 * condition holds or a simulated time budget runs out. Play starts the music that beats are
 * counted from, and every test that builds notes calls it first.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class NotesTests
{
    /// <summary>
    /// xUnit builds a fresh instance for each test, so this reset runs before every test and no
    /// objects or log lines carry over.
    /// </summary>
    public NotesTests() { Host.Reset(); }

    // Fields are set before Awake; prefabs stay switched off.
    static T Add<T>(string name, Action<T> set = null, Component parent = null, bool active = true) where T : Component
    {
        var go = new GameObject(name);
        // Unity gives an inactive object's components no Awake or OnEnable, so switching off
        // before AddComponent lets set wire the fields first.
        go.SetActive(false);
        // worldPositionStays false keeps the child's local position at zero under its parent.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        var c = go.AddComponent<T>();
        set?.Invoke(c);
        // Switching on here is when Awake and OnEnable run, with set's values already in place.
        go.SetActive(active);
        return c;
    }

    // An inactive child, pinned when a label is given.
    static GameObject Child(Component parent, string name, Label label = null, params Type[] types)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent.transform, false);
        // The Pin goes on before the other components, so it carries its label by the time any of
        // them wake.
        if (label != null) go.AddComponent<Pin>().label = label;
        // Nothing here switches the child on; the caller or the component that owns it does that
        // later.
        foreach (var t in types) go.AddComponent(t);
        return go;
    }

    /// <summary>
    /// Each call makes a distinct asset, so two labels never match each other.
    /// </summary>
    static Label NewLabel() => ScriptableObject.CreateInstance<Label>();
    /// <summary>
    /// The Pin and its label are added inside set, while the object is still off.
    /// </summary>
    static T Pinned<T>(string name, Label label) where T : Component => Add<T>(name, c => c.gameObject.AddComponent<Pin>().label = label);

    // The music on a pinned AkEvent, played by a ConductorPlay as a level wires it.
    static void Play(float bpm = 120f)
    {
        // The same 40 is given to the AkEvent below; the bpm sets the beat length, e.g. 120 gives
        // half a second per beat.
        AkHost.SetMusic(40, bpm, 4);
        var label = NewLabel();
        Add<AkEvent>("Music", e => { e.eventID = 40; e.gameObject.AddComponent<Pin>().label = label; });
        // ConductorPlay gets only the label, so it reaches the music through the Pin on the event
        // rather than by a direct reference.
        Add<ConductorPlay>("Play", p => p.playLabel = label);
    }

    static Referee MakeReferee(Action<Referee> set = null) => Add<Referee>("Referee", r =>
    {
        // A single tier at multiplier 1 means one plain hit adds exactly referee.HitScore, which
        // several tests assert.
        r.scoreMults = new() { new Referee.ScoreMultipler { Multiplier = 1f } };
        // Callers run after the default tier is in place, so they can append higher tiers to it.
        set?.Invoke(r);
    });

    /// <summary>
    /// The name joins "Note" and the beat, e.g. beat 4f gives "Note4", the name that log assertions
    /// look for.
    /// </summary>
    static Note MakeNote(NoteBaseMotor motor, float beat, Component parent = null, NoteBaseMotor random = null) =>
        Add<Note>("Note" + beat, n =>
        {
            // motor may be null when a random motor is given; the first test relies on that single
            // weighted entry instead.
            n.motor = motor; n.hitBeat = beat;
            if (random != null) n.randomMotor.Add(new Note.RandomMotor { motor = random, weight = 1f });
        }, parent);

    // A motor given new food, indicator and trigger prefabs where it has those fields.
    static T Motor<T>(Action<T> set = null) where T : NoteBaseMotor => Add<T>(typeof(T).Name, m =>
    {
        // Fields are looked up by name, so a motor type lacking one gets null and the ?. chains
        // skip it.
        var type = typeof(T);
        (type.GetField("food")?.GetValue(m) as IList)?.Add(Add<NoteProjectile>("Food", p => p.launchYCurve = new AnimationCurve(), null, false));
        // startPoint is a new, active transform at the world origin.
        type.GetField("startPoint")?.SetValue(m, new GameObject("Start").transform);
        // The indicator prefab and its three result children all start off; tests read which child
        // a note's result switches on.
        var i = Add<NoteIndicator>("Indicator", null, null, false);
        i.onHit = Child(i, "OnHit"); i.onPerfect = Child(i, "OnPerfect"); i.onMiss = Child(i, "OnMiss");
        type.GetField("indicator")?.SetValue(m, i);
        // The trigger field's declared type picks the kind: avoid motors get a NoteAvoidTrigger
        // with EnableSyncProbe children, every other motor a NoteTrigger with NoteTriggerProbe
        // children, all switched off.
        var trigger = type.GetField("trigger");
        if (trigger?.FieldType == typeof(NoteAvoidTrigger))
            trigger.SetValue(m, Add<NoteAvoidTrigger>("Trigger", t =>
                (t.hitProbe, t.perfectProbe) = (Add<EnableSyncProbe>("Hit", null, t, false), Add<EnableSyncProbe>("Perfect", null, t, false)), null, false));
        else
            trigger?.SetValue(m, Add<NoteTrigger>("Trigger", t =>
                (t.hitProbe, t.perfectProbe) = (Add<NoteTriggerProbe>("Hit", null, t, false), Add<NoteTriggerProbe>("Perfect", null, t, false)), null, false));
        // set runs after the prefabs exist, so callers can edit food[0] and other wired parts.
        set?.Invoke(m);
    });

    /// <summary>
    /// Returns true as soon as done holds, or false after the given simulated seconds, e.g. the
    /// default 8 s allows up to 480 frames.
    /// </summary>
    static bool RunUntil(Func<bool> done, float seconds = 8f)
    {
        for (float t = 0; t < seconds && !done(); t += 1f / 60f) Host.Frame();
        // done is checked once more after the loop, so a condition met on the last frame still
        // counts.
        return done();
    }

    /// <summary>
    /// Polls the note's status with the default 8 s budget.
    /// </summary>
    static bool Until(Note note, Note.NoteStatus status) => RunUntil(() => note.status == status);

    /// <summary>
    /// Spawned parts become children of the note; the true flag includes inactive ones, and null
    /// comes back when none exist.
    /// </summary>
    static T Spawned<T>(Note note) where T : Component => note.GetComponentsInChildren<T>(true).FirstOrDefault();

    /// <summary>
    /// Switching a probe object on is what registers a touch on the note.
    /// </summary>
    static void Probe(Note note, bool perfect = false)
    {
        var trigger = Spawned<NoteTrigger>(note);
        // A note without a NoteTrigger is taken to carry a NoteAvoidTrigger, whose hit probe is
        // used whatever perfect says.
        if (trigger == null) Spawned<NoteAvoidTrigger>(note).hitProbe.gameObject.SetActive(true);
        else (perfect ? trigger.perfectProbe : trigger.hitProbe).gameObject.SetActive(true);
    }

    [Fact]
    public void NotesFollowTheirSegmentsBeatsAndTempo()
    {
        // At 60 bpm one beat is one second, so beats and seconds line up below.
        Play(60f);
        var motor = Motor<NoteNullMotor>(m => { m.warmupTime = 1f; m.cooldownTime = 1f; });
        var outer = Add<SongSegment>("Verse", s => s.baseBeat = 2f);
        var inner = Add<SongSegment>("Bar", s => s.baseBeat = 1f, outer);
        // Beats add up through the nested segments: 2 from the verse, 1 from the bar and 1 on the
        // note make absolute beat 4.
        var note = MakeNote(null, 1f, inner, motor);
        Assert.Equal(4f, note.absoluteBeat);
        Assert.Equal(Note.NoteStatus.Active, note.status);

        // At 60 bpm a beat lasts a second; the note shows until a second (cooldown) after beat 4.
        Assert.True(RunUntil(() => Conductor.beatCount == 4));
        float beat4 = Conductor.trackPlayTime;
        // 0.9 s after beat 4 falls inside the cooldown, so the note must still show.
        Host.Run(0.9f);
        Assert.True(note.gameObject.activeSelf);
        Assert.True(RunUntil(() => !note.gameObject.activeSelf, 1f));
        // The ±0.05 s window allows for 1/60 s frame steps.
        Assert.InRange(Conductor.trackPlayTime - beat4, 0.95f, 1.05f);
        Assert.Equal(Note.NoteStatus.Inactive, note.status);
    }

    [Fact]
    public void NotesYouHitSpawnTheirPartsAndScore()
    {
        // At the default 120 bpm beat 4 comes at 2 s and each beat lasts half a second.
        Play();
        var referee = MakeReferee();
        var gesture = NewLabel();
        // The flinger finds this hand through the shared gesture label.
        var hand = Pinned<VelocityTracker>("Hand", gesture);
        var chopped = MakeNote(Motor<NoteChopMotor>(), 4f);
        var missed = MakeNote(Motor<NoteCookMotor>(), 6f);
        var grabbed = MakeNote(Motor<NoteGrabMotor>(), 8f);
        var flung = MakeNote(Motor<NoteFlingMotor>(m =>
        {
            // The food body starts kinematic so the fling can be seen switching it to dynamic.
            m.food[0].gameObject.AddComponent<Rigidbody>().isKinematic = true;
            m.food[0].gameObject.AddComponent<NoteFlinger>().gesture = gesture;
        }), 10f);

        Assert.True(Until(chopped, Note.NoteStatus.Warmup));
        Assert.NotNull(Spawned<NoteProjectile>(chopped));
        Assert.True(Until(chopped, Note.NoteStatus.Hot));
        // The status changes at once, but the score arrives only on a later frame, hence the
        // RunUntil below.
        Probe(chopped);
        Assert.Equal(Note.NoteStatus.Hit, chopped.status);
        Assert.True(Spawned<NoteIndicator>(chopped).onHit.activeSelf);
        Assert.True(RunUntil(() => referee.score > 0));
        Assert.Equal(referee.HitScore, referee.score);

        // The cook note is never probed, so it reaches Miss on its own and lights onMiss.
        Assert.True(Until(missed, Note.NoteStatus.Miss));
        Assert.True(Spawned<NoteIndicator>(missed).onMiss.activeSelf);
        Assert.True(Until(grabbed, Note.NoteStatus.Hot));
        Probe(grabbed);

        Assert.True(Until(flung, Note.NoteStatus.Hot));
        // Two frames, each moving the hand 0.1 forward in 1/60 s, give a speed of 0.1 × 60 = 6
        // along z, which the flung body is expected to take.
        for (int i = 0; i < 2; i++)
        {
            hand.transform.position += Vector3.forward * 0.1f;
            Host.Frame();
        }
        Probe(flung, true);
        var body = Spawned<Rigidbody>(flung);
        Assert.False(body.isKinematic);
        Assert.InRange(body.velocity.z, 5.9f, 6.1f);
        Assert.True(RunUntil(() => !flung.gameObject.activeSelf));
        // Three hits score: chopped, grabbed and flung; the missed note adds nothing.
        Assert.Equal(3 * referee.HitScore, referee.score);
        // Once the note has gone the body is kinematic again.
        Assert.True(body.isKinematic);
        // Every note ends Inactive with all of its spawned children removed.
        foreach (var note in new[] { chopped, missed, grabbed, flung })
            Assert.Equal((Note.NoteStatus.Inactive, 0), (note.status, note.transform.childCount));
    }

    [Fact]
    public void NotesYouDodgeScoreUnlessTouched()
    {
        Play();
        var referee = MakeReferee();
        // Both notes share one motor instance; each still gets its own spawned parts.
        var avoid = Motor<NoteAvoidMotor>();
        var dodged = MakeNote(avoid, 4f);
        var touched = MakeNote(avoid, 6f);

        // The dodged note is never probed, yet it reaches Hit and scores.
        Assert.True(Until(dodged, Note.NoteStatus.Hit));
        Assert.Equal(referee.HitScore, referee.score);
        Assert.True(Until(touched, Note.NoteStatus.Hot));
        // Touching an avoid note turns it into a Miss.
        Probe(touched);
        Assert.Equal(Note.NoteStatus.Miss, touched.status);
        Assert.True(Spawned<NoteIndicator>(touched).onMiss.activeSelf);
        Assert.True(RunUntil(() => !touched.gameObject.activeSelf));
        // The miss leaves the score at the one hit from the dodged note.
        Assert.Equal(referee.HitScore, referee.score);
        Assert.Equal(0, touched.transform.childCount);
    }

    [Fact]
    public void PrefabNotesScoreFromInsideAndFlashTheEdges()
    {
        Play();
        // log makes the referee write the lines asserted on below.
        var referee = MakeReferee(r => r.log = true);
        // The Periphery sits on the main camera at the origin, with left and right edge renderers
        // switched off and a gradient that is green throughout.
        var edges = Add<Periphery>("Camera", p =>
        {
            p.gameObject.tag = "MainCamera";
            p.gameObject.AddComponent<Camera>();
            p.left = Add<MeshRenderer>("Left", null, p, false);
            p.right = Add<MeshRenderer>("Right", null, p, false);
            p.hitGradient = new Gradient();
            p.hitGradient.SetKeys(new[] { new GradientColorKey(Color.green, 0f) }, new[] { new GradientAlphaKey(1f, 0f) });
        });
        // One label each for the hit zone, the miss zone, the beat-window glow and the socket that
        // spawned dishes go under.
        Label hitL = NewLabel(), missL = NewLabel(), windowL = NewLabel(), socketL = NewLabel();
        var stage = new GameObject("Stage").transform;
        // The stage lies at x = 10, right of the camera, and only the right edge is expected to
        // light.
        stage.position = new Vector3(10f, 0f, 1f);
        var socket = Child(stage, "Socket", socketL).transform;
        // Child leaves the socket off; it is switched on so dishes spawned into it can run.
        socket.gameObject.SetActive(true);
        // The dish prefab stays off; its pinned zones carry the probe and referee components that
        // score when switched on.
        var dish = Add<NoteRef>("Dish", null, null, false);
        Child(dish, "HitZone", hitL, typeof(EnableSyncProbe), typeof(RefereeHit));
        Child(dish, "MissZone", missL, typeof(EnableSyncProbe), typeof(RefereeMiss));
        Child(dish, "Glow", windowL);
        var motor = Motor<NotePrefabMotor>(m =>
        {
            m.prefab = dish.gameObject; m.spawnRoot = stage; m.spawnRootSocketLabel = socketL; m.beatWindowLabel = windowL;
            m.onNoteHitLabel = hitL; m.onNoteMissLabel = missL;
            // onHit and onMiss get DebugNoteHistory objects so their enable and disable switches
            // can be counted.
            m.onHit = Child(m, "HitFlash", null, typeof(DebugNoteHistory));
            m.onMiss = Child(m, "MissFlash", null, typeof(DebugNoteHistory));
        });
        var hit = MakeNote(motor, 4f);
        var missed = MakeNote(motor, 6f);

        Assert.True(Until(hit, Note.NoteStatus.Warmup));
        // One more frame lets the edge flash appear after warmup begins.
        Host.Frame();
        Assert.True(edges.right.gameObject.activeSelf && !edges.left.gameObject.activeSelf);
        var block = new MaterialPropertyBlock();
        edges.right.GetPropertyBlock(block);
        // The flash colour is read from the renderer's property block under "_Color" and must be
        // the gradient's green.
        Assert.Equal(Color.green, block.GetColor(Shader.PropertyToID("_Color")));

        Assert.True(Until(hit, Note.NoteStatus.Hot));
        // Each spawned dish's NoteRef names its note, which tells the two dishes apart.
        var dishes = socket.GetComponentsInChildren<NoteRef>(true);
        // The lookup is scoped to the hit note's dish, so the other dish's glow is not found.
        var glow = Pin.FindOne<Transform>(windowL, dishes.Single(r => r.note == hit).transform).gameObject;
        Assert.True(glow.activeSelf);
        // Switching the RefereeHit zone on scores at once, with no frame needed.
        dishes.Single(r => r.note == hit).GetComponentsInChildren<RefereeHit>(true)[0].gameObject.SetActive(true);
        Assert.Equal(referee.HitScore, referee.score);
        Assert.Contains(Host.log, l => l.StartsWith("Referee: Hit note Note4 @4"));
        var flashes = motor.onHit.GetComponent<DebugNoteHistory>().past;
        // The hit flash was switched on and off once, leaving exactly two entries.
        Assert.Equal(new[] { "Enable", "Disable" }, flashes.Select(e => e.other.ToString()));
        Assert.True(RunUntil(() => !glow.activeSelf));
        // Scoring through the dish leaves the note's own status at Active.
        Assert.Equal(Note.NoteStatus.Active, hit.status);

        Assert.True(Until(missed, Note.NoteStatus.Hot));
        dishes = socket.GetComponentsInChildren<NoteRef>(true);
        dishes.Single(r => r.note == missed).GetComponentsInChildren<RefereeMiss>(true)[0].gameObject.SetActive(true);
        Assert.Contains("Referee: Missed note Note6", Host.log);
        Assert.Equal(2, motor.onMiss.GetComponent<DebugNoteHistory>().past.Count);
        Assert.True(RunUntil(() => !missed.gameObject.activeSelf));
        // With both notes done nothing remains under the socket, and the Periphery is switched
        // off.
        Assert.Equal(0, socket.childCount);
        Assert.False(edges.enabled);
    }

    [Fact]
    public void ScoringClimbsTheMultiplierAndShowsIt()
    {
        Play();
        // Labels for the gain and lose effects, the score text and the multiplier text.
        Label gainL = NewLabel(), loseL = NewLabel(), scoreL = NewLabel(), multL = NewLabel();
        var gain = Add<Pin>("Gain", p => p.label = gainL).gameObject;
        var lose = Add<Pin>("Lose", p => p.label = loseL).gameObject;
        // The effect objects begin off, so seeing one on shows the referee switched it.
        gain.SetActive(false); lose.SetActive(false);
        var scoreText = Pinned<TextMesh>("Score", scoreL);
        // Both text kinds share the score label and must show the same number.
        var scoreType = Pinned<TypogenicText>("ScoreType", scoreL);
        var multText = Pinned<TextMesh>("Mult", multL);
        // Tiers: the default ×1, ×2 after a chain of 2 with a gain effect, and ×5 after a chain of
        // 3 with a lose effect.
        var referee = MakeReferee(r =>
        {
            r.scoreMults.Add(new Referee.ScoreMultipler { ChainAmount = 2, Multiplier = 2f, onGain = gainL });
            r.scoreMults.Add(new Referee.ScoreMultipler { ChainAmount = 3, Multiplier = 5f, onLose = loseL });
            r.scoreLabel = scoreL; r.multiplierLabel = multL;
        });
        // BadgeOnPerfect is used here only for its hit and miss counts.
        var watcher = Add<BadgeOnPerfect>("Perfect");
        // The food prefab gets an onFire child so the fire state can be seen on spawned
        // projectiles.
        var avoid = Motor<NoteAvoidMotor>(m => m.food[0].onFire = Child(m.food[0], "Fire"));
        var notes = new[] { 4f, 5f, 6f, 7f }.Select(b => MakeNote(avoid, b)).ToArray();

        // The first dodge scores 100 at ×1, so HitScore is 100 here.
        Assert.True(RunUntil(() => referee.score == 100f));
        Assert.Equal("", multText.text);
        Assert.True(Until(notes[1], Note.NoteStatus.Hit));
        // The second hit reaches the chain of 2: 100 + 2 × 100 = 300.
        Assert.Equal((300f, "x2", true), (referee.score, multText.text, gain.activeSelf));
        Assert.True(Until(notes[2], Note.NoteStatus.Hit));
        // The third reaches the chain of 3: 300 + 5 × 100 = 800.
        Assert.Equal(("800", "800"), (scoreText.text, scoreType.text));
        Assert.True(referee.isOnFire);
        Assert.True(Spawned<NoteProjectile>(notes[3]).onFire.activeSelf);

        Assert.True(Until(notes[3], Note.NoteStatus.Hot));
        // Touching the last avoid note is a miss, which breaks the chain.
        Probe(notes[3]);
        Assert.True(RunUntil(() => multText.text == ""));
        Assert.True(lose.activeSelf);
        Assert.False(referee.isOnFire);
        Assert.False(Spawned<NoteProjectile>(notes[3]).onFire.activeSelf);
        // Three dodges and one touch make three hits and one miss.
        Assert.Equal((3, 1), (watcher.hits, watcher.misses));
    }

    static GameObject Stars(int children)
    {
        var go = new GameObject("Stars");
        go.SetActive(false);
        // The children are made off; the star switch decides which to show.
        for (int i = 0; i < children; i++) Child(go.transform, "Star" + i);
        // RefereeStarSwitch is looked up by name in the referee's assembly and added while the
        // object is off.
        go.AddComponent(typeof(Referee).Assembly.GetType("RefereeStarSwitch"));
        go.SetActive(true);
        return go;
    }

    [Fact]
    public void StarsAndGameOverFollowTheScore()
    {
        // The campaign flag is a plain instance with key and value set directly.
        var campaign = ScriptableObject.CreateInstance<KnobFlag>();
        campaign.key = "campaign";
        campaign.value = true;
        var album = Add<Album>("Album");
        // The star levels are given out of order.
        var referee = MakeReferee(r => { r.starLevels = new[] { 100f, 300f, 200f }; r.knobCampaignMode = campaign; r.album = album; });
        // A bonus of 250 without the multiplier gives score 250, which passes 100 and 200 but not
        // 300, so two stars.
        Add<RefereeHit>("Bonus", h => { h.score = 250; h.multiplier = false; });
        Assert.Equal(2, referee.numStars);

        var stars = Stars(4);
        // With two stars, only child index 2 of four is shown.
        Assert.Equal(new[] { false, false, true, false }, Enumerable.Range(0, 4).Select(i => stars.transform.GetChild(i).gameObject.activeSelf));
        var few = Stars(2);
        // Two children are too few for two stars: an error is logged and none are shown.
        Assert.Contains(Host.log, l => l.StartsWith("Error: Unable to process") && l.EndsWith("OnEnable: Not enough children."));
        Assert.All(few.GetComponentsInChildren<Transform>(true).Skip(1), t => Assert.False(t.gameObject.activeSelf));

        // Three judges are made, each with yes and no children off at first.
        var judges = Enumerable.Range(0, 3).Select(i => Add<RefereeJudge>("Judge", j =>
        {
            j.positive = Child(j, "Yes");
            j.negative = Child(j, "No");
        })).ToList();
        Assert.Equal(2, judges.Count(j => j.positive.activeSelf && !j.negative.activeSelf));
        Assert.Equal(1, judges.Count(j => j.negative.activeSelf && !j.positive.activeSelf));

        // Each switch picks its child when it wakes, so a new one is built after the album's state
        // changes.
        RefereeGameOverSwitch Over() => Add<RefereeGameOverSwitch>("Over", o => { o.positive = Child(o, "Won"); o.negative = Child(o, "Lost"); });
        var playing = Over();
        // While the album is not won, the switch shows its Lost child.
        Assert.True(playing.negative.activeSelf && !playing.positive.activeSelf);
        album.finished = Album.FinishState.Won;
        var won = Over();
        Assert.True(won.positive.activeSelf && !won.negative.activeSelf);
    }

    [Fact]
    public void NoteHistoryLogsToItsLedger()
    {
        Play();
        // The null motor gets the helper's default prefabs and keeps its own timing.
        var motor = Motor<NoteNullMotor>();
        var note = MakeNote(motor, 4f);
        var ledger = new GameObject("Ledger");
        // Beat 3 is before the note's beat 4, so its status is still Active when recorded.
        Assert.True(RunUntil(() => Conductor.beatCount == 3));
        // Record puts a DebugNoteHistory on the ledger, whose first entry is Enable.
        DebugNoteHistory.Record(note, ledger, motor);
        // The motor given with the switch-off is stored as the Disable entry's motor.
        ledger.SetActive(false, motor);

        var past = ledger.GetComponent<DebugNoteHistory>().past;
        Assert.Equal(new[] { "Enable", "Nothing", "Disable" }, past.Select(e => e.other.ToString()));
        Assert.Equal((note, (UnityEngine.Object)motor, Note.NoteStatus.Active), (past[1].note, past[1].motor, past[1].status));
        // The Nothing entry holds the conductor's beat and time at the moment of recording.
        Assert.Equal((Conductor.currentBeat, Conductor.trackPlayTime), (past[1].beat, past[1].time));
        Assert.Same(motor, past[2].motor);
        DebugNoteHistory.Record(note, null);
        // A null ledger is reported by note name, Note4 here.
        Assert.Contains("Error: Note Note4 does not have a ledger", Host.log);
    }

    [Fact]
    public void TriggerStatusOnlyMovesForward()
    {
        Play();
        var referee = MakeReferee();
        var note = MakeNote(Motor<NoteChopMotor>(), 4f);
        Assert.True(Until(note, Note.NoteStatus.Hot));
        // The perfect probe goes first; the hit probe that follows must not lower the result.
        Probe(note, true);
        Probe(note);
        Assert.Equal(Note.NoteStatus.Perfect, note.status);
        var indicator = Spawned<NoteIndicator>(note);
        Assert.True(indicator.onPerfect.activeSelf && !indicator.onHit.activeSelf);
        Assert.True(RunUntil(() => !note.gameObject.activeSelf));
        // Only one score is awarded for the two probes.
        Assert.Equal(referee.HitScore, referee.score);
        // The perfect indicator is switched off again when the note ends.
        Assert.False(indicator.onPerfect.activeSelf);
    }

    [Fact]
    public void StepsAlreadyPastAreDroppedUnlessKept()
    {
        Play();
        MakeReferee();
        var dropping = Motor<NoteChopMotor>();
        // keepPast is the only difference between the two motors.
        var keeping = Motor<NoteChopMotor>(m => m.keepPast = true);
        Assert.True(RunUntil(() => Conductor.beatCount == 4));
        // With a one-second warmup, two beats at 120 bpm, notes for beat 6 should have warmed up
        // at beat 4, which has just passed.
        Host.Run(0.1f);
        var late = MakeNote(dropping, 6f);
        var kept = MakeNote(keeping, 6f);

        // The dropping motor skips the past warmup: no projectile, and the status stays Active.
        Assert.Equal(Note.NoteStatus.Active, late.status);
        Assert.Null(Spawned<NoteProjectile>(late));
        // The keeping motor runs the past warmup at once.
        Assert.Equal(Note.NoteStatus.Warmup, kept.status);
        Assert.NotNull(Spawned<NoteProjectile>(kept));
        Assert.True(Until(late, Note.NoteStatus.Hot));
        // Without a projectile the trigger goes straight under the note; with one it goes under
        // the projectile.
        Assert.Same(late.transform, Spawned<NoteTrigger>(late).transform.parent);
        Assert.Same(Spawned<NoteProjectile>(kept).transform, Spawned<NoteTrigger>(kept).transform.parent);
    }

    [Fact]
    public void ConductorResetSchedulesNotesOnceAgain()
    {
        Play();
        MakeReferee();
        var chop = Motor<NoteChopMotor>();
        var first = MakeNote(chop, 8f);
        var second = MakeNote(chop, 10f);
        // One second at 120 bpm puts the conductor just past beat 2 when the reset arrives.
        Host.Run(1f);
        Add<ConductorReset>("Reset");

        // The next beat (at 1.5 s) is beat 1 again, so the first note warms up 2.5 s after it.
        Assert.True(Until(first, Note.NoteStatus.Warmup));
        Assert.InRange(Time.time, 3.95f, 4.05f);
        // The second note is never probed, so it ends as a Miss.
        Assert.True(Until(second, Note.NoteStatus.Miss));
        Assert.True(RunUntil(() => !second.gameObject.activeSelf));
        Assert.Equal(Note.NoteStatus.Inactive, first.status);
        // Rescheduling after the reset must not log any error.
        Assert.DoesNotContain(Host.log, l => l.StartsWith("Error"));
    }

    [Fact]
    public void NotesStartOnceAndForgottenNotesStayOff()
    {
        Play();
        MakeReferee();
        var chop = Motor<NoteChopMotor>();
        // This note is switched off before its time and must never come back on.
        var dropped = MakeNote(chop, 4f);
        dropped.gameObject.SetActive(false);
        // Four motor kinds share beat 5, so all warm up together at beat 3.
        var warm = new[] { MakeNote(chop, 5f), MakeNote(Motor<NoteAvoidMotor>(), 5f), MakeNote(Motor<NoteCookMotor>(), 5f), MakeNote(Motor<NoteGrabMotor>(), 5f) };
        Assert.True(Until(warm[0], Note.NoteStatus.Warmup));
        Assert.False(dropped.gameObject.activeSelf);

        // After the reset, beat 3 (when the warmup starts) comes again while the notes still warm up.
        Add<ConductorReset>("Reset");
        Assert.True(RunUntil(() => Conductor.beatCount == 4));
        Assert.DoesNotContain(Host.log, l => l.StartsWith("Error"));
        // Each note holds exactly one indicator, so the repeated beat did not spawn a second.
        Assert.All(warm, n => Assert.Single(n.GetComponentsInChildren<NoteIndicator>(true)));
    }

    [Theory]
    [InlineData(120f)]
    [InlineData(100f)]
    public void NotesQueuedBeforeTheMusicGoHotOnTheirBeat(float bpm)
    {
        Play(bpm);
        MakeReferee();
        // The note is made straight after Play, before any frame has run.
        var note = MakeNote(Motor<NoteChopMotor>(), 5f);

        // The one-second warmup rounds to two beats at either tempo.
        Assert.True(Until(note, Note.NoteStatus.Warmup));
        // Beat 5 minus two beats of warmup is beat 3.
        Assert.InRange(Conductor.currentBeat, 2.95f, 3.05f);
    }

    [Fact]
    public void NotesDueAtTheSameTimeRunInTheOrderTheyCame()
    {
        Play(100f);
        // A bare NoteNullMotor, not built by Motor, keeps its default warmup and cooldown.
        var motor = Add<NoteNullMotor>("Motor");
        // The later note is made first.
        var late = MakeNote(motor, 18f);
        var early = MakeNote(motor, 17f);
        // The array carries the beats out of the thread and stays 0 when a wait times out.
        float[] offAt = { 0, 0 };

        // The default warmup and cooldown round to no beat, so each note starts and ends at once.
        // A frame that never returns would hang the run, so the frames run on their own thread.
        var frames = new Thread(() =>
        {
            // At 100 bpm a beat lasts 0.6 s, so beat 17 comes at 10.2 s, inside the 12 s budget.
            if (RunUntil(() => !early.gameObject.activeSelf, 12f)) offAt[0] = Conductor.currentBeat;
            if (RunUntil(() => !late.gameObject.activeSelf, 2f)) offAt[1] = Conductor.currentBeat;
        }) { IsBackground = true };
        frames.Start();
        // Join's 20 s limit is measured in real time, not simulated time.
        Assert.True(frames.Join(TimeSpan.FromSeconds(20)));
        Assert.InRange(offAt[0], 17f, 17.05f);
        Assert.InRange(offAt[1], 18f, 18.05f);
    }
}
