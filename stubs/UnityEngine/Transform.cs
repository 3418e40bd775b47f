// Stand-in for Unity's engine core: Transform (local pose, hierarchy, world-space conversions).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 lp;
        Quaternion lr = Quaternion.identity;
        Vector3 ls = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }

        public Vector3 position
        {
            get { return parentT == null ? lp : parentT.TransformPoint(lp); }
            set { lp = parentT == null ? value : parentT.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get
            {
                var q = lr;
                for (var t = parentT; t != null; t = t.parentT) q = t.lr * q;
                return q;
            }
            set { lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }
        /// <summary>
        /// Multiplies the scales axis by axis and ignores the rotations between levels, unlike
        /// Unity, which derives lossyScale from the world matrix. Under a rotated parent with
        /// uneven scale, Unity gives other values.
        /// </summary>
        public Vector3 lossyScale { get { return parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls); } }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } }
        public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            for (var t = this; t != null; t = t.parentT) p = t.lr * Vector3.Scale(t.ls, p) + t.lp;
            return p;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentT != null) p = parentT.InverseTransformPoint(p);
            return Unscale(Quaternion.Inverse(lr) * (p - lp), ls);
        }
        public Vector3 TransformVector(Vector3 v)
        {
            for (var t = this; t != null; t = t.parentT) v = t.lr * Vector3.Scale(t.ls, v);
            return v;
        }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

        internal static Vector3 Unscale(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
        }

        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        public void Rotate(Vector3 axis, float angle) { lr = lr * Quaternion.AngleAxis(angle, axis); }

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT) || go.dying) return;
            for (var t = p; t != null; t = t.parentT)
                if (t == this)
                {
                    Debug.LogError("Cannot make " + name + " a child of its own descendant " + p.name, this);
                    return;
                }
            Vector3 wp = position, wsc = lossyScale;
            Quaternion wr = rotation;
            bool wasActive = go.activeInHierarchy;
            var old = parentT;
            if (old != null)
            {
                old.children.Remove(this);
                parentT = null;
                go.rootScene = old.go.scene.data ?? SceneManagement.SceneManager.defaultScene;
            }
            if (p != null)
            {
                go.rootScene?.roots.Remove(go);
                go.rootScene = null;
                parentT = p;
                p.children.Add(this);
            }
            else go.rootScene.roots.Add(go);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                ls = p == null ? wsc : Unscale(wsc, p.lossyScale);
            }
            if (old != null) Engine.ChildrenChanged(old);
            if (p != null) Engine.ChildrenChanged(p);
            // Also when it stays active: moved out of a parent whose activation is still running,
            // it is woken under its new parent.
            if (wasActive != go.activeInHierarchy || go.activeInHierarchy) Engine.Refresh(go);
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
            return children[index];
        }
        public int GetSiblingIndex()
        {
            if (parentT != null) return parentT.children.IndexOf(this);
            return go.rootScene != null ? go.rootScene.roots.IndexOf(go) : 0;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }
    }
}
