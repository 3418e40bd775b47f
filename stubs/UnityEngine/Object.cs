// Stand-in for Unity's engine core: the Object base (identity, destroyed-is-null, Destroy, Instantiate, Find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, DontUnloadUnusedAsset = 32, DontSave = 52
    }

    public class Object
    {
        static int nextId;
        int id;
        // destroyed: gone (compares equal to null); dying: OnDisable/OnDestroy in progress.
        internal bool destroyed, dying, awoken, on, queued;
        string _name = "";

        public Object() { Register(); }

        void Register()
        {
            id = ++nextId;
            destroyed = dying = awoken = on = queued = false;
            Engine.objects.Add(this);
        }

        /// <summary>
        /// A destroyed object's name can still be read and set in this stub, unlike Unity, which
        /// throws a MissingReferenceException.
        /// </summary>
        public virtual string name { get { return _name; } set { _name = value; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return id; }

        public override int GetHashCode() { return id; }
        public override bool Equals(object other)
        {
            return (other == null || other is Object) && this == (Object)other;
        }
        public override string ToString()
        {
            return destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !(o is null) && !o.destroyed; }

        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed || obj.queued) return;
            obj.queued = true;
            Engine.pendingDestroy.Add(obj);
        }
        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            Engine.MoveRoot(go, SceneManagement.SceneManager.ddol);
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type)
        {
            foreach (var o in Engine.objects) if (IsFindable(o, type)) return o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var r = new List<T>();
            foreach (var o in Engine.objects) if (IsFindable(o, typeof(T))) r.Add((T)o);
            return r.ToArray();
        }
        static bool IsFindable(Object o, Type type)
        {
            if (o.destroyed || !type.IsInstanceOfType(o)) return false;
            var go = o as GameObject ?? (o as Component)?.gameObject;
            return go == null || go.activeInHierarchy;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone.Make(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone.Make(original, parent, false, null, null); }

        // A copy of a plain object (not a GameObject, Component or ScriptableObject): through its copy
        // constructor when it has one (Material), else field by field, with its own identity.
        internal Object CloneRaw()
        {
            var copyCtor = GetType().GetConstructor(new[] { GetType() });
            if (copyCtor != null) return (Object)copyCtor.Invoke(new object[] { this });
            var o = (Object)MemberwiseClone();
            o.Register();
            return o;
        }
    }
}
