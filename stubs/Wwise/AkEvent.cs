// Stand-in for the Wwise integration's AkEvent and AkTerminator components and AkEventCallbackMsg.
using UnityEngine;

/// <summary>Names a Wwise event on its object. While that event plays on this object, callbacks
/// of the types in callbackFlags are sent as an AkEventCallbackMsg to the method callbackFunction
/// of every component on callbackObject (this object when null), as SendMessage does.</summary>
public class AkEvent : MonoBehaviour
{
    public int eventID;
    public string callbackFunction;
    public AkCallbackType callbackFlags = AkCallbackType.AK_Marker;
    public GameObject callbackObject;
}

public class AkEventCallbackMsg
{
    public AkCallbackType type;
    public GameObject sender;
    public object info;
}

public class AkTerminator : MonoBehaviour
{
    /// <summary>Stops everything the sound engine plays (counted in AkHost.terminations).</summary>
    public void Terminate()
    {
        AkHost.Terminate();
    }
}
