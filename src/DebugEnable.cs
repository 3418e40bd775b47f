/*
 * Logs a message each time its GameObject is enabled or disabled, on the channel picked in the
 * inspector, naming the enabler and target that EnablePump reports at that moment.
 */
using UnityEngine;

[AddComponentMenu("Uber/Debug/DebugEnable")]
public class DebugEnable : MonoBehaviour
{
    public enum Channel { Info, Warning, Error };
    public Channel channel = Channel.Info;
    public string prefix = "";
    public string extra = "";

    void OnEnable()
    {
        LogToChannel(true);
    }

    void OnDisable()
    {
        LogToChannel(false);
    }

    void LogToChannel(bool on)
    {
        var action = on ? "Enabled": "Disabled";
        // prefix is joined directly to "Object" with no space, so it needs its own separator;
        // extra follows after a space.
        var message = string.Format("{0}Object {1} {2} by {3} via {4} {5}", prefix, name, action, EnablePump.curEnabler, EnablePump.curTarget, extra);
        switch (channel)
        {
        case Channel.Info:
            Debug.Log(message, gameObject);
            break;
        case Channel.Warning:
            Debug.LogWarning(message, gameObject);
            break;
        case Channel.Error:
            Debug.LogError(message, gameObject);
            break;
        }
    }
}
