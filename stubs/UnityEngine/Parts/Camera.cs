// Stand-in for Unity's Camera component (settings only; nothing is rendered).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public int cullingMask { get; set; } = -1;
        public float nearClipPlane { get; } = 0.3f;

        /// <summary>The first enabled camera, active in the hierarchy, on an object tagged
        /// "MainCamera"; null when there is none.</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }
    }
}
