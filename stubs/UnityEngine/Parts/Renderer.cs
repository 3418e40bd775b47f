// Stand-in for Unity's Renderer and MeshRenderer components (state only; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1 }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material _shared;
        // Replaced as a whole on SetPropertyBlock, never changed in place, so a cloned renderer
        // that shares the reference is unaffected by later writes.
        private Dictionary<int, object> _block;

        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial { get { return _shared; } set { _shared = value; } }

        /// <summary>As Unity: the first read replaces the shared material with a copy owned by
        /// this renderer and keeps returning that copy.</summary>
        public Material material
        {
            get
            {
                if (_shared == null) return null;
                if (!ReferenceEquals(_shared.instanceOwner, this))
                {
                    var copy = new Material(_shared);
                    copy.name = _shared.name + " (Instance)";
                    copy.instanceOwner = this;
                    _shared = copy;
                }
                return _shared;
            }
            set { _shared = value; }
        }

        /// <summary>The world axis-aligned box around a unit cube centred on the transform.</summary>
        public Bounds bounds
        {
            get
            {
                var t = transform;
                var b = new Bounds(t.TransformPoint(new Vector3(-0.5f, -0.5f, -0.5f)), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(t.TransformPoint(new Vector3(
                        (i & 1) != 0 ? 0.5f : -0.5f, (i & 2) != 0 ? 0.5f : -0.5f, (i & 4) != 0 ? 0.5f : -0.5f)));
                return b;
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _block = properties == null ? null : new Dictionary<int, object>(properties.values);
        }

        /// <summary>Fills dest with the values last given to SetPropertyBlock (empty if none).</summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.values.Clear();
            if (_block != null) foreach (var kv in _block) dest.values[kv.Key] = kv.Value;
        }
    }

    public class MeshRenderer : Renderer { }
}
