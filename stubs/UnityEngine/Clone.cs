// Stand-in for Unity's engine core: Instantiate (copies a hierarchy and its components' serialized fields).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Clone
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static Object Make(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                map[so] = copy;
                Serialize(so);
                CopyFields(so, copy, so.GetType(), map, 0);
                copy.name = so.name + "(Clone)";
                Deserialize(copy);
                Engine.Wake(copy);
                return copy;
            }
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = original.CloneRaw();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var source = original as GameObject ?? ((Component)original).gameObject;
            var pairs = new List<KeyValuePair<Component, Component>>();
            Visit(source, g => { foreach (var c in g.components) Serialize(c); });
            var root = Build(source, map, pairs);
            root.name = source.name + "(Clone)";
            foreach (var p in pairs)
            {
                if (p.Key is Transform) continue;
                CopyFields(p.Key, p.Value, p.Key.GetType(), map, 0);
                if (p.Key is Behaviour b) ((Behaviour)p.Value).enabledSelf = b.enabledSelf;
            }

            var t = root.tr;
            if (parent != null)
            {
                t.parentT = parent;
                parent.children.Add(t);
            }
            else Engine.MoveRoot(root, SceneManagement.SceneManager.defaultScene);
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent == null || worldPositionStays)
            {
                t.position = source.tr.position;
                t.rotation = source.tr.rotation;
                if (parent != null) t.localScale = Transform.Unscale(source.tr.lossyScale, parent.lossyScale);
            }

            foreach (var p in pairs) Deserialize(p.Value);
            if (parent != null) Engine.ChildrenChanged(parent);
            if (root.activeInHierarchy) Engine.Refresh(root);
            return original is GameObject ? root : map[original];
        }

        static void Visit(GameObject g, Action<GameObject> act)
        {
            act(g);
            foreach (var child in g.tr.children) Visit(child.go, act);
        }

        static GameObject Build(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(source.name, true) { tag = source.tag, layer = source.layer, hideFlags = source.hideFlags };
            go.SetActiveRaw(source.activeSelf);
            map[source] = go;
            map[source.tr] = go.tr;
            go.tr.localPosition = source.tr.localPosition;
            go.tr.localRotation = source.tr.localRotation;
            go.tr.localScale = source.tr.localScale;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = go;
                copy.hideFlags = c.hideFlags;
                go.components.Add(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (var child in source.tr.children)
            {
                if (child.go.destroyed) continue;
                var cc = Build(child.go, map, pairs);
                cc.tr.parentT = go.tr;
                go.tr.children.Add(cc.tr);
            }
            return go;
        }

        static void Serialize(object o)
        {
            if (!(o is ISerializationCallbackReceiver r)) return;
            try { r.OnBeforeSerialize(); } catch (Exception e) { Debug.LogException(e, o as Object); }
        }
        internal static void Deserialize(object o)
        {
            if (!(o is ISerializationCallbackReceiver r)) return;
            try { r.OnAfterDeserialize(); } catch (Exception e) { Debug.LogException(e, o as Object); }
        }

        static bool IsBase(Type t)
        {
            return t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(ValueType);
        }

        // The engine's own types (the stand-ins) have their whole state copied, as Unity copies native state;
        // script types have the fields Unity serializes copied.
        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (var t = type; !IsBase(t); t = t.BaseType)
            {
                bool native = t.Assembly == engine;
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsNotSerialized) continue;
                    if (!native && (f.IsInitOnly || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) || !Serializable(f.FieldType)))
                        continue;
                    f.SetValue(to, Copy(f.GetValue(from), map, depth));
                }
            }
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null field stays null in the copy. Unity's serializer holds no null for a script's
            // string, array, List or serializable-class field, so after Unity's Instantiate such a
            // field holds an empty string, an empty collection or a new instance.
            if (v == null) return null;
            if (v is Object o)
            {
                Object m;
                return map.TryGetValue(o, out m) ? m : o;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
            if (v is Array a)
            {
                if (a.Rank != 1) return v;
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map, depth), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)v;
                var r = (IList)Activator.CreateInstance(t, list.Count);
                foreach (var e in list) r.Add(Copy(e, map, depth));
                return r;
            }
            // From depth 10 on, the original object is shared with the copy. Unity's serializer
            // stops at a depth of 10 nested serializable classes and copies nothing deeper.
            if (depth >= 10) return v;
            bool native = t.Assembly == engine;
            if (t.IsValueType)
            {
                if (native || !t.IsSerializable) return v;
                CopyFields(v, v, t, map, depth + 1);   // v is a fresh box
                return v;
            }
            if (!native && !(t.IsSerializable && IsScriptType(t))) return v;
            var copy = t.GetConstructor(Fields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, copy, t, map, depth + 1);
            return copy;
        }

        static bool IsScriptType(Type t)
        {
            return t.Assembly != typeof(object).Assembly && !t.Assembly.FullName.StartsWith("System");
        }

        // The field types Unity serializes on scripts.
        static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Leaf(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Leaf(t.GetGenericArguments()[0]);
            return Leaf(t);
        }

        static bool Leaf(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || t.IsAbstract || t.IsInterface || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Assembly == engine) return true;
            return t.IsSerializable && IsScriptType(t);
        }
    }
}
