// Stand-in for Unity's engine core: Component, Behaviour, MonoBehaviour (coroutines), ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go?.transform; } }
        public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool enabledSelf = true, started;

        public Behaviour() { Engine.behaviours.Add(this); }

        public bool enabled
        {
            get { return enabledSelf; }
            set
            {
                if (enabledSelf == value) return;
                enabledSelf = value;
                if (go != null) Engine.Sync(this);
            }
        }

        // True once OnEnable has run, until OnDisable (as Unity's "added to manager").
        public bool isActiveAndEnabled { get { return on; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> routines = new List<Coroutine>();

        /// <summary>
        /// Only the IEnumerator form exists in this stub; Unity also starts a coroutine from a
        /// method name, with an optional argument.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (go == null || go.dying || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!", this);
                return null;
            }
            var co = new Coroutine { owner = this };
            co.stack.Push(routine);
            routines.Add(co);
            Engine.coroutines.Add(co);
            Engine.Step(co);
            return co;
        }

        /// <summary>
        /// This stub stops only by Coroutine handle; Unity also offers overloads that stop a
        /// coroutine by its IEnumerator or by method name.
        /// </summary>
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) Engine.Finish(routine, false);
        }

        public void StopAllCoroutines()
        {
            foreach (var co in routines.ToArray()) Engine.Finish(co, false);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Debug.LogError("Instance of " + type + " couldn't be created because it is not a non-abstract ScriptableObject type.");
                return null;
            }
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.Wake(so);
            return so;
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
