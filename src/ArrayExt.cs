using UnityEngine;

public static class ArrayExt
{
    /// <summary>
    /// Null or empty arrays yield default(T); the int Range excludes its upper bound, so rand stays
    /// within 0..Length-1.
    /// </summary>
    public static T Random<T>(this T[] list)
    {
        if (list == null || list.Length == 0)
            return default(T);
        else
        if (list.Length == 1)
            return list[0];
        else
        {
            int rand = UnityEngine.Random.Range(0, list.Length);
            return list[rand];
        }
    }

    /// <summary>
    /// Swaps in place; null, empty and single-element arrays are left untouched.
    /// </summary>
    public static void Randomize<T>(this T[] list)
    {
        if (list == null || list.Length <= 1)
            return;

        for (int i = 0; i < list.Length; i++)
        {
            int rand = UnityEngine.Random.Range(i, list.Length);
            T elem = list[i];
            T randElem = list[rand];
            list[i] = randElem;
            list[rand] = elem;
        }
    }
}
