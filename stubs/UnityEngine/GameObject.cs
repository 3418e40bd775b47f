// Stand-in for Unity's engine core: GameObject (components, activation, scene membership).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly Transform tr;
        internal SceneData rootScene;   // meaningful on roots only
        bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false)
        {
            Engine.MoveRoot(this, SceneManager.defaultScene);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }
        // A GameObject in no scene yet (for Instantiate, which places it afterwards).
        internal GameObject(string name, bool unplaced)
        {
            this.name = name;
            tr = new Transform { go = this };
            components.Add(tr);
        }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when the tag is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored here, while Unity only accepts layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                for (var t = tr; t != null; t = t.parentT) if (!t.go._activeSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || destroyed) return;
            _activeSelf = value;
            // Also under an inactive parent: one that is being switched off may not have reached
            // this child yet (it is retired from an OnDisable above it), and its scripts are still on.
            Engine.Refresh(this);
        }
        internal void SetActiveRaw(bool value) { _activeSelf = value; }

        public Scene scene
        {
            get
            {
                var t = tr;
                while (t.parentT != null) t = t.parentT;
                return new Scene(t.go.rootScene);
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract
                || componentType == typeof(Transform))
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType, this);
                return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            components.Add(c);
            Engine.Sync(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var r = new List<T>();
            foreach (var c in components) if (c is T t) r.Add(t);
            return r.ToArray();
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            Collect(this, r, includeInactive);
            return r.ToArray();
        }
        static void Collect<T>(GameObject g, List<T> into, bool includeInactive)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            foreach (var c in g.components) if (c is T t) into.Add(t);
            foreach (var child in g.tr.children) Collect(child.go, into, includeInactive);
        }
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            // Every other primitive type gets no collider in this stub, while Unity gives each
            // primitive one: a CapsuleCollider for Capsule and Cylinder, a MeshCollider for Plane
            // and Quad.
            if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            return go;
        }
    }
}
