// Stand-in for Unity's engine core: object registry, script messages, activation, destruction, coroutines, frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<Object> objects = new List<Object>();
        // Append-only during a frame (destroyed entries are dropped at its end), so passes iterate by index.
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();

        internal const int Awake = 0, OnEnable = 1, Start = 2, Update = 3, LateUpdate = 4, OnDisable = 5, OnDestroy = 6,
            OnTransformChildrenChanged = 7;
        /// <summary>
        /// Only these eight messages are ever sent in this stub; Unity also sends others, such as
        /// FixedUpdate, OnApplicationQuit and physics callbacks, which scripts here never receive.
        /// </summary>
        static readonly string[] messageNames =
            { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnDestroy", "OnTransformChildrenChanged" };
        static readonly Dictionary<Type, MethodInfo[]> messageCache = new Dictionary<Type, MethodInfo[]>();

        static MethodInfo[] Messages(Type type)
        {
            MethodInfo[] found;
            if (messageCache.TryGetValue(type, out found)) return found;
            found = new MethodInfo[messageNames.Length];
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (int i = 0; i < messageNames.Length; i++)
                for (var t = type; t != null && t != typeof(Object) && found[i] == null; t = t.BaseType)
                    found[i] = t.GetMethod(messageNames[i], flags, null, Type.EmptyTypes, null);
            messageCache[type] = found;
            return found;
        }

        internal static void Send(Object target, int message)
        {
            var m = Messages(target.GetType())[message];
            if (m == null) return;
            // The return value is discarded, so a Start declared as an IEnumerator only creates
            // its iterator here and its body never runs, whereas Unity runs such a Start as a
            // coroutine.
            try { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Debug.LogException(e, target); }
        }

        // Brings a component's Awake/OnEnable/OnDisable state in line with its object and enabled flag.
        internal static void Sync(Component c)
        {
            if (c is Transform) return;
            var go = c.go;
            if (!c.awoken && !c.destroyed && !c.dying && !go.dying && go.activeInHierarchy)
            {
                c.awoken = true;
                Send(c, Awake);
            }
            bool active = go.activeInHierarchy;
            bool want = !c.destroyed && !c.dying && !go.dying && active && (!(c is Behaviour b) || b.enabledSelf);
            if (want && !c.on)
            {
                c.on = true;
                Send(c, OnEnable);
            }
            else if (!want)
            {
                if (c.on)
                {
                    c.on = false;
                    Send(c, OnDisable);
                }
                if (!active && c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
        }

        internal static void Refresh(GameObject go)
        {
            foreach (var c in go.components.ToArray()) Sync(c);
            foreach (var t in go.tr.children.ToArray()) if (t.go.activeSelf) Refresh(t.go);
        }

        internal static void Wake(ScriptableObject so)
        {
            so.awoken = true;
            Send(so, Awake);
            if (so.destroyed || so.dying) return;
            so.on = true;
            Send(so, OnEnable);
        }

        internal static void ChildrenChanged(Transform parent)
        {
            if (parent.go.dying || parent.go.destroyed) return;
            foreach (var c in parent.go.components.ToArray()) if (!c.destroyed) Send(c, OnTransformChildrenChanged);
        }

        internal static void MoveRoot(GameObject go, SceneData to)
        {
            go.rootScene?.roots.Remove(go);
            go.rootScene = to;
            to.roots.Add(go);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed || o.dying) return;
            if (o is GameObject go) DestroyObject(go);
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.", o);
            else if (o is Component c)
            {
                if (c.go.dying) return;
                c.dying = true;
                Retire(c);
                c.go.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                o.dying = true;
                if (o.on) { o.on = false; Send(o, OnDisable); }
                if (o.awoken) Send(o, OnDestroy);
                o.destroyed = true;
            }
        }

        static void Retire(Component c)
        {
            Disable(c);
            if (c.awoken) Send(c, OnDestroy);
        }

        static void Disable(Component c)
        {
            if (c.on) { c.on = false; Send(c, OnDisable); }
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
        }

        static void DestroyObject(GameObject go)
        {
            var all = new List<GameObject>();
            Gather(go, all);
            foreach (var g in all) g.dying = true;
            foreach (var g in all)
                foreach (var c in g.components.ToArray()) Disable(c);
            foreach (var g in all) foreach (var c in g.components.ToArray()) if (c.awoken && !c.destroyed) Send(c, OnDestroy);
            var parent = go.tr.parentT;
            if (parent != null) parent.children.Remove(go.tr);
            else go.rootScene?.roots.Remove(go);
            all.Clear();
            Gather(go, all);
            foreach (var g in all)
            {
                foreach (var c in g.components) c.destroyed = true;
                g.destroyed = true;
            }
            if (parent != null) ChildrenChanged(parent);
        }

        static void Gather(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var t in go.tr.children) Gather(t.go, into);
        }

        // Runs a coroutine until it waits for something, or ends.
        internal static void Step(Coroutine co)
        {
            co.wait = null;
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, co.owner);
                    Finish(co, false);
                    return;
                }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) Finish(co, true);
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is Coroutine other && other.done) continue;
                co.wait = y;
                co.frame = Time.frameCount;
                return;
            }
        }

        // Ends a coroutine; when it ran to its end, coroutines waiting for it resume at once.
        internal static void Finish(Coroutine co, bool ended)
        {
            if (co.done) return;
            co.done = true;
            co.stack.Clear();
            co.owner.routines.Remove(co);
            if (!ended) return;
            foreach (var w in coroutines.ToArray()) if (!w.done && w.wait == co) Step(w);
        }

        static bool Ready(Coroutine co)
        {
            if (co.done || co.frame >= Time.frameCount) return false;
            if (co.wait is AsyncOperation op) return op.isDone;
            if (co.wait is Coroutine other) return other.done;
            return true;
        }

        internal static void RunFrame()
        {
            for (int i = 0; i < behaviours.Count; i++)
            {
                var b = behaviours[i];
                if (b.on && !b.started && !b.destroyed)
                {
                    b.started = true;
                    Send(b, Start);
                }
            }
            Pass(Update);
            for (int i = 0, n = coroutines.Count; i < n && i < coroutines.Count; i++) if (Ready(coroutines[i])) Step(coroutines[i]);
            Pass(LateUpdate);
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in batch) { o.queued = false; DestroyNow(o); }
            }
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
            objects.RemoveAll(o => o.destroyed);
        }

        static void Pass(int message)
        {
            for (int i = 0, n = behaviours.Count; i < n && i < behaviours.Count; i++)
            {
                var b = behaviours[i];
                if (b.on && b.started && !b.destroyed) Send(b, message);
            }
        }

        // Destroys every object, running OnDisable/OnDestroy; whatever those make is destroyed too.
        internal static void DestroyAll()
        {
            for (int pass = 0; pass < 5 && objects.Exists(o => !o.destroyed); pass++)
            {
                foreach (var s in SceneManager.AllScenes())
                    foreach (var root in s.roots.ToArray()) DestroyNow(root);
                foreach (var o in objects.ToArray()) if (!(o is Component)) DestroyNow(o);
            }
            foreach (var o in objects) o.destroyed = true;
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
        }

        // Resources.UnloadUnusedAssets: plain assets that nothing references any more leave the registry.
        internal static void UnloadUnused()
        {
            var slots = new object[objects.Count];
            for (int i = 0; i < slots.Length; i++)
            {
                var o = objects[i];
                bool keep = o.destroyed || o is GameObject || o is Component || o is ScriptableObject
                    || (o.hideFlags & HideFlags.DontUnloadUnusedAsset) != 0;
                slots[i] = keep ? (object)o : new WeakReference(o);
            }
            objects.Clear();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            foreach (var s in slots)
            {
                var o = s as Object ?? (Object)((WeakReference)s).Target;
                if (!(o is null) && !o.destroyed) objects.Add(o);
            }
        }
    }
}
