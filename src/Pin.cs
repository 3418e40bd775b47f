/*
 * Marks a GameObject with a label in the PinKeeper registry reached through Nexus, and offers
 * static lookups and watches by label, optionally under a parent. A pin registers on Awake when it
 * has a label, is re-registered each time the pool spawns it, and is forgotten when retired or
 * destroyed. Lookups return empty results once Nexus is destroyed instead of reaching for the
 * keeper.
 */
using UnityEngine;

[AddComponentMenu("Uber/Misc/Pin")]
public class Pin : MonoBehaviour, ISerializationCallbackReceiver, PrefabPool.ISpawnable {
    public Label label;

    #region Unity callbacks
    void Awake() {
        // An unlabelled pin is not registered on Awake.
        if (label == null)
            return;

        Nexus.Get<PinKeeper>().Register(this);
    }

    void OnDestroy() => Nexus.If<PinKeeper>()?.Forget(this);
    #endregion

    #region Find
    public static bool Any(Label label) {
        if (Nexus.isDestroyed)
            return false;

        var pinKeeper = Nexus.If<PinKeeper>();

        // A missing keeper counts as no pins.
        return (pinKeeper?.PinsWithLabel(label).Count ?? 0) > 0;
    }

    public static PinKeeper.PinEnumerable Find(Label label) {
        if (Nexus.isDestroyed)
            return PinKeeper.GetEmptyPins(label);

        return Nexus.Get<PinKeeper>().PinsWithLabel(label);
    }

    public static PinKeeper.PinEnumerable Find(Label label, Transform parent) {
        if (Nexus.isDestroyed)
            return PinKeeper.GetEmptyPins(label, parent);

        return Nexus.Get<PinKeeper>().ChildPinsWithLabel(label, parent);
    }

    /// <summary>
    /// A GameObject parent whose unwrapped value is null is passed on as a null Transform.
    /// </summary>
    public static PinKeeper.PinEnumerable Find(Label label, GameObject parent) => Find(label, parent.Unwrap()?.transform);

    /// <summary>
    /// Prefers an active pin. The first one active in the hierarchy is returned at once; otherwise
    /// the last inactive match seen is returned, or null when none match.
    /// </summary>
    public static Pin FindOne(Label label) {
        Pin retVal = null;

        foreach (var pin in Find(label)) {
            if (pin == null)
                continue;

            if (!pin.gameObject.activeInHierarchy) {
                retVal = pin;
                continue;
            }

            return pin;
        }

        return retVal;
    }

    /// <summary>
    /// Same preference as above, but only pins that carry a component of the given type count, and
    /// the component is returned.
    /// </summary>
    public static Component FindOne(Label label, System.Type type) {
        Component retVal = null;

        foreach (var pin in Find(label)) {
            if (pin == null)
                continue;

            var comp = pin.GetComponent(type);

            if (comp is null)
                continue;

            if (!pin.gameObject.activeInHierarchy) {
                retVal = comp;
                continue;
            }

            return comp;
        }

        return retVal;
    }

    public static T FindOne<T>(Label label) where T : Component => FindOne(label, typeof(T)) as T;

    public static Component FindOne(Label label, System.Type type, Transform parent) {
        Component retVal = null;

        foreach (var pin in Find(label, parent)) {
            if (pin == null)
                continue;

            var comp = pin.GetComponent(type);

            if (comp is null)
                continue;

            if (!pin.gameObject.activeInHierarchy) {
                retVal = comp;
                continue;
            }

            return comp;
        }

        return retVal;
    }

    public static T FindOne<T>(Label label, Transform parent) where T : Component => FindOne(label, typeof(T), parent) as T;
    public static T FindOne<T>(Label label, GameObject parent) where T : Component => FindOne(label, typeof(T), parent.Unwrap()?.transform) as T;

    /// <summary>
    /// Climbs from child through Walk.Lineage and returns the object of the first Pin whose label
    /// matches. A null label gives null.
    /// </summary>
    public static GameObject FindParent(GameObject child, Label parent) {
        if (parent == null)
            return null;

        foreach (var pin in Walk.Lineage<Pin>(child)) {
            if (pin.label == parent)
                return pin.gameObject;
        }

        return null;
    }
    #endregion

    #region Watching
    public interface IWatcher {
        void Start(PinKeeper.PinEnumerable pins);
        void Add(Pin pin);
        void Remove(Pin pin);
        void End(PinKeeper.PinEnumerable pins);

        void Dirty(Label label);
    }

    /// <summary>
    /// Does nothing once Nexus is destroyed. The overload without a parent passes null to the
    /// keeper.
    /// </summary>
    public static void Query(Behaviour owner, Label label, IWatcher watcher) {
        if (!Nexus.isDestroyed)
            Nexus.Get<PinKeeper>().Query(owner, label, null, watcher);
    }

    public static void Query(Behaviour owner, Label label, Transform parent, IWatcher watcher) {
        if (!Nexus.isDestroyed)
            Nexus.Get<PinKeeper>().Query(owner, label, parent, watcher);
    }

    public static void UnQuery(Behaviour owner, Label label, IWatcher watcher) => Nexus.If<PinKeeper>()?.UnQuery(owner, label, null, watcher);

    public static void UnQuery(Behaviour owner, Label label, Transform parent, IWatcher watcher) => Nexus.If<PinKeeper>()?.UnQuery(owner, label, parent, watcher);
    #endregion

    #region ISerializationCallbackReceiver

    void ISerializationCallbackReceiver.OnBeforeSerialize() { }

    /// <summary>
    /// Lets PrefabPool see each Pin as it is deserialized.
    /// </summary>
    void ISerializationCallbackReceiver.OnAfterDeserialize() => PrefabPool.OnDeserialize(this);
    #endregion

    #region ISpawnable
    void PrefabPool.ISpawnable.OnFinishSpawnNew() { }

    void PrefabPool.ISpawnable.OnSpawn() {
        var pinKeeper = Nexus.Get<PinKeeper>();
        // The pin is forgotten and registered again on each spawn, even if it had no label on
        // Awake.
        pinKeeper.Forget(this);
        pinKeeper.Register(this);
    }

    void PrefabPool.ISpawnable.OnRetire() => Nexus.If<PinKeeper>()?.Forget(this);
    #endregion
}
