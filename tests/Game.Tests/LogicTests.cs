/*
 * Tests for the game's object-logic components: the Sequencer and the helpers that jump or advance
 * it, Enabler and its request queue, EnableSync, EnableLimit, the collision and speed triggers,
 * Pin lookups, PinGlue and Randomizer. Each test builds GameObjects with the small helpers below.
 * Most objects start inactive so their components are configured before they are switched on. The
 * test then toggles activity or advances the Host's simulated frames and time, and asserts which
 * objects are active through On. Host.log collects logged lines, so tests can count warnings and
 * errors or check that nothing starting with "Exception" was logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LogicTests {
  // The Nexus is up, as when the game runs (Reset leaves it shut down).
  public LogicTests() { Host.Reset(); Nexus.Get<PinKeeper>(); }

  /// <summary>
  /// Watcher that records every state change as "old&gt;new", using "-" for a missing object.
  /// AddWatcher itself produces a "-&gt;-" entry when nothing is active yet.
  /// </summary>
  public class Rec : MonoBehaviour, Sequencer.IWatcher {
    public List<string> seen = new List<string>();
    public void StateChange(GameObject o, GameObject n, object t) => seen.Add((o ? o.name : "-") + ">" + (n ? n.name : "-"));
  }

  /// <summary>
  /// Creates a named object, inactive when on is false, and parents it without keeping world
  /// position so its local transform stays at identity. An inactive child also stays off when its
  /// parent turns on.
  /// </summary>
  internal static GameObject Go(string n, GameObject parent = null, bool on = true) {
    var g = new GameObject(n);
    if (!on) g.SetActive(false);
    if (parent) g.transform.SetParent(parent.transform, false);
    return g;
  }
  /// <summary>
  /// On an already active object, the component's enable logic runs inside AddComponent, before set
  /// is applied. Callers who need set to be seen first pass an inactive object and activate it
  /// afterwards.
  /// </summary>
  internal static T Add<T>(GameObject g, Action<T> set = null) where T : Component {
    var c = g.AddComponent<T>(); set?.Invoke(c); return c;
  }
  // SeqIf and SeqGotoLabel are internal classes: added by type name.
  static void AddByName(GameObject g, string type, params object[] fv) {
    // The type is looked up by full name in the Sequencer's assembly. fv is read as name/value
    // pairs, two entries per field.
    var c = g.AddComponent(typeof(Sequencer).Assembly.GetType(type));
    for (int i = 0; i < fv.Length; i += 2) c.GetType().GetField((string)fv[i]).SetValue(c, fv[i + 1]);
  }
  internal static GameObject Pinned(string n, Label l, GameObject parent = null) {
    // The Pin is added while the object is off, so it is first enabled with its label already
    // assigned.
    var g = Go(n, parent, false); Add<Pin>(g, p => p.label = l); g.SetActive(true); return g;
  }
  /// <summary>
  /// Each call gives a distinct Label, so a fresh one never matches any pin. The missing-label
  /// tests rely on this.
  /// </summary>
  internal static Label NewLabel() => ScriptableObject.CreateInstance<Label>();
  /// <summary>
  /// Builds an inactive Sequencer root with n inactive children named S0 to S{n-1}. Nothing runs
  /// until a test activates the root or jumps into it.
  /// </summary>
  static Sequencer Seq(out GameObject[] s, int n = 3) {
    var q = Add<Sequencer>(Go("Seq", null, false));
    s = new GameObject[n];
    for (int i = 0; i < n; i++) s[i] = Go("S" + i, q.gameObject, false);
    return q;
  }
  /// <summary>
  /// Joins the names of the given objects that are themselves active, in argument order. For
  /// example, On(a, p) with both on gives "A,P", and with none on gives "".
  /// </summary>
  static string On(params GameObject[] s) => string.Join(",", s.Where(g => g.activeSelf).Select(g => g.name));
  /// <summary>
  /// Off then on, so behaviour that fires when an object is enabled runs again with the current
  /// settings.
  /// </summary>
  static void Toggle(GameObject g) { g.SetActive(false); g.SetActive(true); }
  static void NoExceptions() => Assert.DoesNotContain(Host.log, l => l.StartsWith("Exception"));

  /// <summary>
  /// Goto activates both the sequencer and the chosen state. Prev of the first state is null, so it
  /// does not wrap.
  /// </summary>
  [Fact] public void SequencerGotoStepRestartTellWatchers() {
    var q = Seq(out var s); var w = Add<Rec>(Go("W"));
    q.AddWatcher(w, null);
    q.Goto(s[1], null);
    Assert.True(q.gameObject.activeSelf); Assert.Equal("S1", On(s));
    Assert.Same(s[2], q.Next(s[1])); Assert.Same(s[0], q.Prev(s[1])); Assert.Null(q.Prev(s[0]));
    q.Step(w.gameObject, null, true, false);   // not a child: steps from the active state
    Assert.Equal("S2", On(s));
    // With the last flag true, stepping forward from the last state wraps round to S0.
    q.Step(s[2], null, true, true); Assert.Equal("S0", On(s));
    // Stepping backward from the first state with no wrap turns off the whole sequencer and clears
    // activeState.
    q.Step(s[0], null, false, false);
    Assert.False(q.gameObject.activeSelf); Assert.Equal("", On(s)); Assert.Null(q.activeState);
    q.Restart(null); Assert.Equal("S0", On(s));
    // Each entry has the form old>new. "->-" comes from AddWatcher while nothing is active, and
    // "S0>-" comes from the shutdown.
    Assert.Equal(new[] { "->-", "->S1", "S1>S2", "S2>S0", "S0>-", "->S0" }, w.seen);
    NoExceptions();
  }

  /// <summary>
  /// With no authored state, activating the root picks S0.
  /// </summary>
  [Fact] public void SequencerAutoStepAndAuthoredState() {
    var q = Seq(out var s);
    q.gameObject.SetActive(true); Assert.Equal("S0", On(s));
    q.gameObject.SetActive(false); Assert.Equal("", On(s)); Assert.Null(q.activeState);
    // With S1 and S2 both left on, activation keeps only the first of them, S1.
    var p = Seq(out var t); t[1].SetActive(true); t[2].SetActive(true);
    p.gameObject.SetActive(true); Assert.Equal("S1", On(t));
    // S3 is added after the sequencer started, yet stepping from S2 still reaches it.
    var n = Go("S3", p.gameObject, false); p.Step(t[2], null, true, false); Assert.True(n.activeSelf);
  }

  [Fact] public void JumpsGotoIfOverride() {
    var q = Seq(out var s);
    // This SeqGoto names only a state and no sequencer, yet it still moves that state's sequencer.
    var g = Go("G", null, false); Add<SeqGoto>(g, c => c.state = s[2]);
    g.SetActive(true); Assert.Equal("S2", On(s));
    var r = Go("R", null, false);
    // The weights are 0, 1 and 0, so the random jump can only land on S1, which keeps the
    // assertion deterministic.
    Add<SeqGoto>(r, c => { c.sequencer = q; foreach (var (st, w) in new[] { (s[0], 0f), (s[1], 1f), (s[2], 0f) }) c.randomState.Add(new SeqGoto.RandomState { state = st, weight = w }); });
    r.SetActive(true); Assert.Equal("S1", On(s));
    var flag = Go("Flag", null, false); var i = Go("If", null, false);
    // SeqIf checks whether flag is active: while it is off the jump goes to ifFalse (S2), and
    // after it is turned on it goes to ifTrue (S0).
    AddByName(i, "SeqIf", "sequencer", q, "flag", flag, "ifTrue", s[0], "ifFalse", s[2]);
    i.SetActive(true); Assert.Equal("S2", On(s));
    flag.SetActive(true); Toggle(i); Assert.Equal("S0", On(s));
    // SeqOverride holds S1 while enabled and returns to the state that was active before it (S0)
    // when disabled.
    var o = Go("O", null, false); Add<SeqOverride>(o, c => { c.sequencer = q; c.state = s[1]; });
    o.SetActive(true); Assert.Equal("S1", On(s));
    o.SetActive(false); Assert.Equal("S0", On(s));
  }

  [Fact] public void JumpsByLabelAndKnobIndex() {
    Label lp = NewLabel(), ls = NewLabel();
    // The Sequencer sits under an object pinned with lp, and its state S1 is pinned with ls.
    var menu = Pinned("Menu", lp); var sq = Go("Seq", menu);
    var s = new[] { Go("S0", sq), Pinned("S1", ls, sq), Go("S2", sq) };
    var q = Add<Sequencer>(sq);
    // A second ls pin outside the lp parent must not be chosen. The jump lands on S1, so the
    // search stays inside the parent.
    Pinned("S1b", ls);   // outside the pinned parent
    var j = Go("J", null, false); AddByName(j, "SeqGotoLabel", "parent", lp, "state", ls);
    j.SetActive(true); Assert.Equal("S1", On(s));
    // The knob is marked temporary before use.
    var k = ScriptableObject.CreateInstance<KnobInt>(); k.temporary = true;
    var save = Go("Save", null, false); Add<SeqSaveKnobIndex>(save, c => { c.sequencer = q; c.index = k; });
    // Saving stores the active state's child index: S1 gives 1.
    save.SetActive(true); Assert.Equal(1, k.value);
    q.Goto(s[2], null);
    var go = Go("GoK", null, false); Add<SeqGotoKnobIndex>(go, c => { c.sequencer = q; c.index = k; });
    go.SetActive(true); Assert.Equal("S1", On(s));
    // An index of -1 matches no state, so the sequencer is switched off entirely.
    k.value = -1; Toggle(go); Assert.Equal("", On(s)); Assert.False(sq.activeSelf);
    // Missing pins: warned, nothing moves.
    q.Goto(s[0], null);
    // M1 names a parent label that no pin carries, and M2 names a state label that no pin carries.
    // Each one only logs a warning.
    var m1 = Go("M1", null, false); AddByName(m1, "SeqGotoLabel", "parent", NewLabel(), "state", ls); m1.SetActive(true);
    var m2 = Go("M2", null, false); AddByName(m2, "SeqGotoLabel", "parent", lp, "state", NewLabel()); m2.SetActive(true);
    Assert.Equal("S0", On(s));
    Assert.Contains(Host.log, l => l.StartsWith("Warning: ") && l.Contains("unable to find parent"));
    Assert.Contains(Host.log, l => l.StartsWith("Warning: ") && l.Contains("unable to find state"));
  }

  [Fact] public void SeqGotoKnobIndexWithNoSequencerDoesNothing() {
    var k = ScriptableObject.CreateInstance<KnobInt>(); k.temporary = true;
    var go = Go("GoK", null, false); Add<SeqGotoKnobIndex>(go, c => c.index = k);
    // The log is cleared first, so the check covers only this activation.
    Host.log.Clear(); go.SetActive(true);
    NoExceptions();
  }

  [Fact] public void AdvancesTickStepStepOnDisableRestartStop() {
    var q = Seq(out var s, 4);
    // S0 waits two frames, S1 steps on the next frame, S2 steps as soon as it is disabled, and S3
    // restarts the sequence.
    Add<SeqTick>(s[0], c => c.numFrames = 2); Add<SeqStep>(s[1]); Add<SeqStepOnDisable>(s[2]); Add<SeqRestart>(s[3]);
    q.gameObject.SetActive(true);
    // The first frame after activation is still S0, because numFrames is 2.
    Host.Frame(); Assert.Equal("S0", On(s));
    Host.Frame(); Assert.Equal("S1", On(s));
    Host.Frame(); Assert.Equal("S2", On(s));
    s[2].SetActive(false); Assert.Equal("S3", On(s));
    Host.Frame(); Assert.Equal("S0", On(s));
    // After one frame, SeqStop turns off the sequencer, all of its states and its own object X.
    var x = Go("X", null, false); Add<SeqStop>(x, c => c.sequencer = q); x.SetActive(true);
    Host.Frame();
    Assert.False(q.gameObject.activeSelf); Assert.False(x.activeSelf); Assert.Equal("", On(s));
    NoExceptions();
  }

  [Fact] public void SeqTimerStepsAfterDirectorSecondsNotWhilePaused() {
    var q = Seq(out var s, 2);
    // Worked timing: 1.5 s runs, then 1 s passes while paused and is not counted. Another 0.4 s
    // gives 1.9 s, still below 2, and a further 0.2 s gives 2.1 s, which steps to S1.
    Add<SeqTimer>(s[0], c => c.seconds = 2);
    q.gameObject.SetActive(true);
    Host.Run(1.5f); Nexus.Get<Director>().Pause(true);
    Host.Run(1f); Assert.Equal("S0", On(s));
    Nexus.Get<Director>().Pause(false);
    Host.Run(0.4f); Assert.Equal("S0", On(s));
    Host.Run(0.2f); Assert.Equal("S1", On(s));
  }

  [Fact] public void EnablerSwitchesObjectsAndPinsRestoresWhenPooled() {
    var l = NewLabel(); var a = Go("A", null, false); var p = Pinned("P", l); p.SetActive(false);
    // An Enabler switches both listed objects and every pin carrying a listed label. P is reached
    // only through its label.
    var e = Go("E", null, false); Add<Enabler>(e, c => { c.objects.Add(a); c.labels.Add(l); });
    e.SetActive(true); Assert.Equal("A,P", On(a, p));
    e.SetActive(false); Assert.Equal("", On(a, p));
    // With invert and flash set, A still ends up on. An unmatched label causes a warning but does
    // not stop the rest.
    var f = Go("F", null, false); Add<Enabler>(f, c => { c.objects.Add(a); c.invert = c.flash = true; c.labels.Add(NewLabel()); });
    f.SetActive(true); Assert.True(a.activeSelf);
    Assert.Contains(Host.log, x => x.StartsWith("Warning: Enabler F did not find label"));
    var prefab = Go("Pre", null, false); var child = Go("C", prefab, false);
    // whenDisabled is false, and the child starts off in the prefab.
    Add<Enabler>(prefab, c => { c.objects.Add(child); c.whenDisabled = false; });
    var it = PrefabPool.Spawn(prefab, null, null, Vector3.zero, Quaternion.identity);
    var ic = it.transform.GetChild(0).gameObject;
    Assert.True(ic.activeSelf);
    // Retiring the pooled instance turns the child back off, which is its authored state.
    PrefabPool.Retire(it, null); Assert.False(ic.activeSelf);
  }

  [Fact] public void ChildrenMessageDestroyAndDebugEnable() {
    var r = Go("R"); var c1 = Go("C1", r, false); var g = Go("G", c1, false);
    // EnableChildren switches the children of root. Without deep, only direct children change, so
    // C1 turns on but its child G does not.
    var e = Go("E", null, false); var ec = Add<EnableChildren>(e, c => c.root = r);
    e.SetActive(true); Assert.Equal("C1", On(c1, g));
    // deep is set while E is off, so it takes effect at the next enable and reaches G as well.
    e.SetActive(false); ec.deep = true; Assert.Equal("", On(c1, g));
    e.SetActive(true); Assert.Equal("C1,G", On(c1, g));
    var t = Go("T", null, false); Add<DebugEnable>(t, d => d.prefix = "dbg ");
    // With flash set, the message enables T and then disables it again. Both switches are logged
    // by DebugEnable with the "dbg " prefix.
    Add<EnableOnMessage>(Go("M"), c => { c.target = t; c.flash = true; }).message();
    Assert.Equal(new[] { "Enabled by M (EnableOnMessage)", "Disabled by M (EnableOnMessage)" },
        Host.log.Where(x => x.StartsWith("dbg Object T")).Select(x => x.Substring(13, x.IndexOf(" via") - 13)));
    Assert.False(t.activeSelf);
    var d1 = Go("D1"); var d2 = Go("D2");
    var de = Go("DE", null, false); Add<DestroyOnEnable>(de, c => c.targets = new[] { d1 });
    // A plain DestroyOnEnable removes its target only at the next frame, while immediate removes
    // it at once. The checks use Unity's == null for destroyed objects.
    de.SetActive(true); Assert.True(d1 != null);
    Host.Frame(); Assert.True(d1 == null);
    var di = Go("DI", null, false); Add<DestroyOnEnable>(di, c => { c.targets = new[] { d2 }; c.immediate = true; });
    di.SetActive(true); Assert.True(d2 == null);
  }

  [Fact] public void EnablePumpQueuesSoftWhenEmptyAndGuard() {
    // Requests made while one runs wait for it: A logs before the C its Enabler asked for.
    var a = Go("A", null, false); var c = Go("C", null, false);
    Add<Enabler>(a, x => x.objects.Add(c)); Add<DebugEnable>(a, d => d.prefix = "q "); Add<DebugEnable>(c, d => d.prefix = "q ");
    a.SetActive(true, null); c.GetComponent<DebugEnable>().SetEnabled(false, null);
    // The log lines have the form "q Object <name> <Enabled|Disabled> ...". Words 2 and 3 give
    // entries such as "AEnabled".
    Assert.Equal(new[] { "AEnabled", "CEnabled", "CDisabled" }, Host.log.Where(x => x.StartsWith("q ")).Select(x => x.Split(' ')[2] + x.Split(' ')[3]));
    // The Sequencer's soft switch-off of a state loses to the waiting request for it.
    var q = Seq(out var s); var t = Go("T", null, false);
    Add<Enabler>(t, x => { x.objects.Add(q.gameObject); x.objects.Add(s[1]); });
    t.SetActive(true, null); Assert.True(s[1].activeSelf);
    // SetParent waits for the queue to drain.
    var np = Go("NP"); var sp = Go("SP", null, false); Add<SetParent>(sp, x => x.parent = np.transform);
    var u = Go("U", null, false); Add<Enabler>(u, x => x.objects.Add(sp));
    u.SetActive(true, null); Assert.Same(np.transform, sp.transform.parent);
    // Two Enablers that switch each other forever stop after 1001 requests.
    var x1 = Go("X1", null, false); var x2 = Go("X2", null, false);
    Add<Enabler>(x1, x => x.objects.Add(x2)); Add<Enabler>(x2, x => { x.objects.Add(x1); x.invert = true; });
    x1.SetActive(true, null);
    // After the loop guard stops the cycle, X1 is left on and X2 off.
    Assert.Equal("X1", On(x1, x2));
  }

  [Fact] public void EnableSyncGate() {
    var a = Go("A", null, false); Add<EnableSyncProbe>(a); var b = Go("B", null, false); Add<EnableSyncProbe>(b);
    var t = Go("T", null, false); var g = Go("Sync", null, false);
    // With Mix.All, the target is on only while every source's probe is active.
    var sync = Add<EnableSync>(g, c => { c.mix = EnableSync.Mix.All; c.sources.Add(a); c.sources.Add(b); c.target = t; });
    g.SetActive(true); Assert.False(t.activeSelf);
    a.SetActive(true); Assert.False(t.activeSelf);
    b.SetActive(true); Assert.True(t.activeSelf);
    a.SetActive(false); Assert.False(t.activeSelf);
    // Changing mix does nothing until the gate is evaluated again, so B is toggled. Mix.One needs
    // exactly one active source: with only B on, the target turns on, and adding A turns it off.
    sync.mix = EnableSync.Mix.One; Toggle(b); Assert.True(t.activeSelf);
    a.SetActive(true); Assert.False(t.activeSelf);
    // With both sources on, None is false, and invert turns that into on.
    sync.mix = EnableSync.Mix.None; sync.invert = true; Toggle(b); Assert.True(t.activeSelf);
    // A knob flag and a source with no probe (warned, then followed).
    var k = ScriptableObject.CreateInstance<KnobFlag>(); k.temporary = true;
    var n = Go("N", null, false); var t2 = Go("T2", null, false); var g2 = Go("Sync2", null, false);
    Add<EnableSync>(g2, c => { c.sources.Add(n); c.knobs.Add(k); c.target = t2; });
    g2.SetActive(true); Assert.False(t2.activeSelf);
    // N has no EnableSyncProbe. It is warned about but still followed: it drives T2 once the knob
    // is false.
    Assert.Contains(Host.log, x => x.StartsWith("Warning: ") && x.Contains("does not have an EnableSyncProbe"));
    k.value = true; Assert.True(t2.activeSelf);
    k.value = false; n.SetActive(true); Assert.True(t2.activeSelf);
    n.SetActive(false); Assert.False(t2.activeSelf);
  }

  [Fact] public void EnableLimitCountsThenResets() {
    var t = Go("T", null, false); var lim = Go("Lim", null, false); var e = Go("E", null, false);
    // The first two enables pass through to T, and the third goes to onLimit instead.
    var el = Add<EnableLimit>(e, c => { c.limit = 2; c.target = t; c.onLimit = lim; });
    for (int i = 0; i < 2; i++) {
      e.SetActive(true); Assert.Equal("T", On(t, lim));
      e.SetActive(false); Assert.Equal("", On(t, lim));
    }
    e.SetActive(true); Assert.Equal("Lim", On(t, lim));
    e.SetActive(false);
    var r = Go("R", null, false); Add<ResetEnableLimit>(r, c => c.limit = el);
    // Resetting sets the count back to 0 and turns the onLimit object off, so T is reachable
    // again.
    r.SetActive(true); Assert.Equal(0, el.count); Assert.False(lim.activeSelf);
    e.SetActive(true); Assert.Equal("T", On(t, lim));
  }

  [Fact] public void EnableOnCollisionFollowsOverlap() {
    var t = Go("T", null, false); var src = Go("Src", null, false); Add<SphereCollider>(src);
    // Only layer 8 counts, and the cube below is put on layer 8.
    Add<EnableOnCollision>(src, c => { c.target = t; c.layers = 1 << 8; });
    src.SetActive(true);
    // A primitive cube is 1 unit wide and the default sphere has a radius of 0.5. At x = 3 they
    // are far apart, while at x = 0.9 the cube spans 0.4 to 1.4 and overlaps the sphere's reach of
    // 0.5.
    var box = GameObject.CreatePrimitive(PrimitiveType.Cube); box.layer = 8; box.transform.position = new Vector3(3, 0, 0);
    Host.Frame(); Assert.False(t.activeSelf);
    box.transform.position = new Vector3(0.9f, 0, 0); Host.Frame(); Assert.True(t.activeSelf);
    box.transform.position = new Vector3(3, 0, 0); Host.Frame(); Assert.False(t.activeSelf);
    // A box as source is refused once, and never switches its target.
    var t2 = Go("T2", null, false); var bs = Go("BoxSrc", null, false); Add<BoxCollider>(bs);
    Add<EnableOnCollision>(bs, c => { c.target = t2; c.layers = 1 << 8; });
    bs.SetActive(true); box.transform.position = Vector3.zero;
    Host.Frame(); Host.Frame();
    Assert.False(t2.activeSelf);
    // The box-collider source logs its error only once over two frames and never switches T2.
    Assert.Single(Host.log, x => x.StartsWith("Error: Only sphere colliders"));
  }

  [Fact] public void EnableOnSpeedOnFastOffAfterTwoSlowFrames() {
    var t = Go("T", null, false); var m = Go("M", null, false); Add<EnableOnSpeed>(m, c => { c.target = t; c.speed = 5; });
    // One frame first records the starting position, so the next move gives a measurable speed.
    m.SetActive(true); Host.Frame(0.1f);
    void Move(float dx) { m.transform.position += new Vector3(dx, 0, 0); Host.Frame(0.1f); }
    // Each frame is 0.1 s. A move of 1 gives 10 units/s, above 5, and a move of 0.1 gives 1
    // unit/s. The first slow frame keeps T on and the second turns it off.
    Move(1); Assert.True(t.activeSelf);
    Move(0.1f); Assert.True(t.activeSelf);
    Move(0.1f); Assert.False(t.activeSelf);
    Move(1); Assert.True(t.activeSelf);
    for (int i = 0; i < 4; i++) Move(0);
    Assert.False(t.activeSelf);
  }

  [Fact] public void PinGlueAndFinders() {
    var l = NewLabel(); var a = Go("A"); a.transform.position = new Vector3(0, 0, 10);
    var p = Pinned("P", l, a); p.transform.localPosition = new Vector3(2, 0, 0);
    var o = Go("O", Go("H"));
    var g = Go("G", null, false); var glue = Add<PinGlue>(g, c => { c.label = l; c.output = o.transform; c.positionScale = 0.5f; c.resetOnDisable = true; });
    // The pin's world position is (2,0,10). The result (1,0,10) is that position with the local
    // offset (2,0,0) halved by positionScale 0.5 and the parent's (0,0,10) kept.
    g.SetActive(true); Host.Frame(); Assert.True(o.transform.position == new Vector3(1, 0, 10));
    // resetOnDisable puts O back where it was before being glued: the origin.
    g.SetActive(false); Assert.True(o.transform.position == Vector3.zero);
    glue.invert = true; glue.positionScale = 1; o.transform.position = new Vector3(0, 5, 0);
    // With invert, the pin is moved to the output instead. Disabling then returns P to its own
    // (2,0,10).
    g.SetActive(true); Host.Frame(); Assert.True(p.transform.position == new Vector3(0, 5, 0));
    g.SetActive(false); Assert.True(p.transform.position == new Vector3(2, 0, 10));
    var l2 = NewLabel(); var p1 = Pinned("P1", l2); var p2 = Pinned("P2", l2, p); p1.SetActive(false);
    // With P1 inactive, FindOne picks the active P2, and it still returns P2 once both are
    // inactive.
    Assert.Same(p2.GetComponent<Pin>(), Pin.FindOne(l2));
    p2.SetActive(false); Assert.Same(p2.GetComponent<Pin>(), Pin.FindOne(l2));
    Assert.True(Pin.Any(l2)); Assert.False(Pin.Any(NewLabel()));
    // FindParent searches only the ancestors: P2 carries l2 itself, yet FindParent(p2, l2) is
    // null.
    Assert.Same(p, Pin.FindParent(p2, l)); Assert.Null(Pin.FindParent(p2, l2));
  }

  [Fact] public void PinGlueWithNoOutputMovesAndRestoresItself() {
    var l = NewLabel(); var p = Pinned("P", l, Go("A")); p.transform.localPosition = new Vector3(3, 0, 0);
    var g = Go("G", null, false); g.transform.position = new Vector3(0, 1, 0);
    Add<PinGlue>(g, c => { c.label = l; c.resetOnDisable = true; });
    // With no output, G itself is moved onto the pin. A sits at the origin, so the pin's world
    // position is (3,0,0).
    g.SetActive(true); Host.Frame(); Assert.True(g.transform.position == new Vector3(3, 0, 0));
    g.SetActive(false); Assert.True(g.transform.position == new Vector3(0, 1, 0));
    NoExceptions();
  }

  [Fact] public void PinGlueRestoresWhatItMovedAndTakesARootPinInWorldSpace() {
    var l = NewLabel(); var g = Go("G", null, false); g.transform.position = new Vector3(0, 1, 0);
    Add<PinGlue>(g, c => { c.label = l; c.resetOnDisable = true; });
    // At enable no pin with the label exists yet, so G stays where it is.
    g.SetActive(true); Host.Frame(); Assert.True(g.transform.position == new Vector3(0, 1, 0));
    var p = Pinned("P", l); p.transform.position = new Vector3(3, 0, 0);
    // A pin created later is found on the next frame. It is a root, so its own world position is
    // used.
    Host.Frame(); Assert.True(g.transform.position == new Vector3(3, 0, 0));
    g.SetActive(false); Assert.True(g.transform.position == new Vector3(0, 1, 0));
    NoExceptions();
  }

  [Fact] public void RandomizerPicksByWeightAndCleansUp() {
    // The fixed seed makes the 400 draws repeatable.
    UnityEngine.Random.InitState(7);
    var a = Go("A", null, false); var b = Go("B", null, false); var r = Go("R", null, false);
    Add<Randomizer>(r, c => { c.normalize = true;
      c.targets.Add(new Randomizer.RandomTarget { target = a, weight = 1 }); c.targets.Add(new Randomizer.RandomTarget { target = b, weight = 3 }); });
    int nb = 0;
    for (int i = 0; i < 400; i++) {
      r.SetActive(true); Assert.Single(new[] { a, b }, x => x.activeSelf); nb += b.activeSelf ? 1 : 0;
      r.SetActive(false); Assert.Equal("", On(a, b));
    }
    // Normalized weights 1:3 give B 75%, about 300 of 400. The range allows ±30.
    Assert.InRange(nb, 270, 330);
  }

  [Fact] public void RandomizerWithoutNormalizeAssumesATotalWeightOfOne() {
    UnityEngine.Random.InitState(7);
    var a = Go("A", null, false); var b = Go("B", null, false); var r = Go("R", null, false);
    Add<Randomizer>(r, c => {
      // Without normalize, the weights 0.2 and 0.3 cover only half the range. The other 0.5 picks
      // nothing, so about 200 of 400 draws leave both off.
      c.targets.Add(new Randomizer.RandomTarget { target = a, weight = 0.2f }); c.targets.Add(new Randomizer.RandomTarget { target = b, weight = 0.3f }); });
    int none = 0;
    for (int i = 0; i < 400; i++) {
      r.SetActive(true); none += On(a, b) == "" ? 1 : 0;
      r.SetActive(false);
    }
    Assert.InRange(none, 160, 240);
  }
}
