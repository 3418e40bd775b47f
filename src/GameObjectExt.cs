/*
 * Component and child helpers on GameObject: a presence test, get-or-add, removal, child lookup by
 * index, and an activation call forwarded to the EnablePump from Nexus.
 */
using UnityEngine;

public static class GameObjectExt
{
    public static bool HasComponent<T>(this GameObject go) where T : Component
    {
        // Uses Unity's overloaded comparison, so a component that is already destroyed counts as
        // absent.
        return go.GetComponent<T>() != null;
    }

    public static T EnsureComponent<T>(this GameObject go) where T : Component
    {
        T component = go.GetComponent<T>();
        if (component == null)
            component = go.AddComponent<T>();
        return component;
    }

    /// <summary>
    /// Removes only the first component of type T that GetComponent finds. With immediate it is
    /// destroyed at once; otherwise Unity destroys it at the end of the frame, and GetComponent can
    /// still return it until then. Returns whether one was found.
    /// </summary>
    public static bool RemoveComponent<T>(this GameObject go, bool immediate = true) where T : Component
    {
        if (go == null)
            return false;

        T component = go.GetComponent<T>();
        if (component != null)
        {
            if (immediate)
                UnityEngine.Object.DestroyImmediate(component);
            else
                UnityEngine.Object.Destroy(component);

            return true;
        }

        return false;
    }

    public static void SetActive(this GameObject go, bool active, Object enabler, bool soft = false)
    {
        Nexus.Get<EnablePump>().Enable(go, active, enabler, soft);
    }

    /// <summary>
    /// A null GameObject returns null; the index goes straight to Transform.GetChild with no range
    /// check here.
    /// </summary>
    public static GameObject GetChild(this GameObject go, int index)
    {
        if (go == null)
            return null;

        Transform transform = go.transform.GetChild(index);
        if (transform == null)
            return null;
        else
            return transform.gameObject;
    }
}
