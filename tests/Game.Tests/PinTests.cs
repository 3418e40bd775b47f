/*
 * Checks Pin lookup by label, an EnableSync that follows pins as they appear and vanish, and
 * PrefabPool's spawn and reuse. Objects are built with helpers imported from LogicTests, and each
 * test starts from a reset Host with a PinKeeper obtained through Nexus.
 */
using UnityEngine;
using Xunit;
using static LogicTests;

public class PinTests {
  public PinTests() { Host.Reset(); Nexus.Get<PinKeeper>(); }

  [Fact] public void FindByLabel() {
    Label l = NewLabel(), m = NewLabel();
    var a = Pinned("A", l); var b = Pinned("B", l, Go("Box")); Pinned("C", m);
    // Find returns both pins labeled l, in creation order, and not the pin labeled m.
    Assert.Equal(new[] { a.GetComponent<Pin>(), b.GetComponent<Pin>() }, Pin.Find(l));
    // Passing a root limits the search to pins under it.
    Assert.Equal(new[] { b.GetComponent<Pin>() }, Pin.Find(l, b.transform.parent));
    Assert.Empty(Pin.Find(NewLabel()));
  }

  [Fact] public void QueryWatcherHearsPinsComeAndGo() {
    var l = NewLabel(); var t = Go("T", null, false); var g = Go("Sync", null, false);
    Add<EnableSync>(g, c => { c.labels.Add(l); c.target = t; });
    // With no pin carrying the label, the target stays off.
    g.SetActive(true); Assert.False(t.activeSelf);
    var p = Pinned("P", l); Assert.True(t.activeSelf);
    // Destroy takes effect at the end of the frame, hence the frame before the check.
    UnityEngine.Object.Destroy(p.GetComponent<Pin>()); Host.Frame(); Assert.False(t.activeSelf);
    Assert.DoesNotContain(Host.log, x => x.StartsWith("Exception") || x.StartsWith("Error"));
  }

  [Fact] public void PrefabPoolSpawnsInactiveAndReuses() {
    var l = NewLabel(); var prefab = Go("Pre", null, false); Add<Pin>(prefab, p => p.label = l);
    var parent = Go("Parent");
    // The final false keeps the copy off; its pin still counts for Find.
    var it = PrefabPool.Spawn(prefab, null, parent.transform, new Vector3(1, 2, 3), Quaternion.identity, false);
    Assert.False(it.activeSelf); Assert.Same(parent.transform, it.transform.parent);
    Assert.True(it.transform.position == new Vector3(1, 2, 3)); Assert.Single(Pin.Find(l));
    // Retire takes the reference by ref and sets it to null, while the object itself is kept,
    // switched off.
    var kept = it; PrefabPool.Retire(ref it, null);
    Assert.Null(it); Assert.False(kept.activeSelf); Assert.Empty(Pin.Find(l));
    // The next spawn of the same prefab hands back the retired object, switched on.
    var again = PrefabPool.Spawn(prefab, null, parent.transform, Vector3.zero, Quaternion.identity);
    Assert.Same(kept, again); Assert.True(again.activeSelf); Assert.Single(Pin.Find(l));
  }
}
