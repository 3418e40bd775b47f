// Stand-in for the Typogenic text renderer: TypogenicText holds its text and counts mesh rebuilds; nothing is drawn.
using UnityEngine;

public class TypogenicText : MonoBehaviour
{
    string _text = "";

    /// <summary>Setting a different text rebuilds the mesh.</summary>
    public string text
    {
        get { return _text; }
        set
        {
            if (_text == value)
                return;
            _text = value;
            RebuildMesh();
        }
    }

    /// <summary>How often the mesh was rebuilt.</summary>
    public int rebuildCount { get; private set; }

    public void RebuildMesh()
    {
        rebuildCount++;
    }
}

public class TypogenicFont : ScriptableObject
{
}
