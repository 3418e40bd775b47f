// Stand-in for Unity's Material asset and MaterialPropertyBlock (property values only; no shader).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        // Replaced on write, never changed in place, so a memberwise copy keeps its own values.
        private Dictionary<string, Vector2> _offsets;
        // The renderer whose .material made this copy (see Renderer.material).
        internal object instanceOwner;

        /// <summary>Not Unity's: Unity makes a first material from a Shader, which is a static
        /// class in this stand-in. Here a material starts white with no texture offsets.</summary>
        public Material() { }

        /// <summary>A copy of the source's name, colour and texture offsets.</summary>
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            _offsets = source._offsets;
        }

        public Color color { get; set; } = Color.white;

        public void SetTextureOffset(string name, Vector2 value)
        {
            var d = _offsets == null ? new Dictionary<string, Vector2>() : new Dictionary<string, Vector2>(_offsets);
            d[name] = value;
            _offsets = d;
        }

        public Vector2 GetTextureOffset(string name)
        {
            Vector2 v;
            return _offsets != null && _offsets.TryGetValue(name, out v) ? v : new Vector2(0f, 0f);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void Clear() { values.Clear(); }
        public void SetColor(int nameID, Color value) { values[nameID] = value; }
        public void SetFloat(int nameID, float value) { values[nameID] = value; }
        public Color GetColor(int nameID)
        {
            object v;
            return values.TryGetValue(nameID, out v) && v is Color c ? c : new Color(0f, 0f, 0f, 0f);
        }
        public float GetFloat(int nameID)
        {
            object v;
            return values.TryGetValue(nameID, out v) && v is float f ? f : 0f;
        }
    }
}
