/*
 * Extension helpers for Unity objects: a destroyed-object test, and a forwarder that hands enable
 * requests to the EnablePump got from Nexus.
 */
using UnityEngine;

public static class ComponentExt
{
    public static bool IsDestroyed<T>(this T obj) where T : Object
    {
        // Unity's overloaded == reports a destroyed object as null while the C# reference is still
        // set, and only that combination returns true.
        return obj == null && !object.ReferenceEquals(obj, null);
    }

    public static void SetEnabled(this Behaviour behaviour, bool active, Behaviour enabler, bool soft = false)
    {
        Nexus.Get<EnablePump>().Enable(behaviour, active, enabler, soft);
    }
}
