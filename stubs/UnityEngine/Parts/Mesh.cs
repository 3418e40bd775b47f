// Stand-in for Unity's Mesh asset and MeshFilter component (mesh data kept as given; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        // Arrays are replaced on write, never changed in place, so copies may share them.
        private Vector3[] _vertices = new Vector3[0];
        private Color[] _colors = new Color[0];
        private Vector2[][] _uvs = new Vector2[8][];
        private int[][] _submeshes = new int[0][];
        // The filter whose .mesh made or was given this mesh (see MeshFilter.mesh).
        internal object instanceOwner;

        /// <summary>True after MarkDynamic, the hint that the mesh is rewritten often.</summary>
        public bool isDynamic { get; private set; }

        // Read-backs are copies, as in Unity.
        public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } }
        /// <summary>The indices of all submeshes, in order.</summary>
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in _submeshes) all.AddRange(s); return all.ToArray(); }
        }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _colors = new Color[0];
            _uvs = new Vector2[8][];
            _submeshes = new int[0][];
        }

        public void MarkDynamic() { isDynamic = true; }
        public void SetVertices(List<Vector3> inVertices) { _vertices = inVertices.ToArray(); }
        public void SetColors(List<Color> inColors) { _colors = inColors.ToArray(); }
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            var a = (Vector2[][])_uvs.Clone();
            a[channel] = uvs.ToArray();
            _uvs = a;
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            foreach (var i in triangles)
                if (i < 0 || i >= _vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
            var a = new int[System.Math.Max(_submeshes.Length, submesh + 1)][];
            for (int i = 0; i < a.Length; i++) a[i] = i < _submeshes.Length ? _submeshes[i] : new int[0];
            a[submesh] = triangles.ToArray();
            _submeshes = a;
        }

        internal Mesh Copy()
        {
            return new Mesh { name = name, _vertices = _vertices, _colors = _colors, _uvs = _uvs, _submeshes = _submeshes, isDynamic = isDynamic };
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh _shared;

        public Mesh sharedMesh { get { return _shared; } }

        /// <summary>As Unity: reading gives a mesh owned by this filter, copying the shared one on
        /// first read; a mesh assigned here is taken as the filter's own.</summary>
        public Mesh mesh
        {
            get
            {
                if (_shared != null && !ReferenceEquals(_shared.instanceOwner, this))
                {
                    _shared = _shared.Copy();
                    _shared.name += " Instance";
                    _shared.instanceOwner = this;
                }
                return _shared;
            }
            set
            {
                _shared = value;
                if (value != null) value.instanceOwner = this;
            }
        }
    }
}
