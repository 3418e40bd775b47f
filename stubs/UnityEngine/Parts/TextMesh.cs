// Stand-in for Unity's TextMesh component and Font asset (text and settings only; nothing is laid out).
namespace UnityEngine
{
    public sealed class Font : Object { }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public float characterSize { get; } = 1f;
    }
}
