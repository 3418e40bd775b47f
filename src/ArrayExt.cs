/*
 * Picks a random element of an array and shuffles an array in place, both drawing indices from
 * UnityEngine.Random. A null or empty array gives default(T) from Random and is left untouched by
 * Randomize.
 */
using UnityEngine;

public static class ArrayExt
{
    public static T Random<T>(this T[] array)
    {
        if (array == null || array.Length == 0)
            return default(T);
        else
        if (array.Length == 1)
            return array[0];
        else
        {
            int rand = UnityEngine.Random.Range(0, array.Length);
            return array[rand];
        }
    }

    public static void Randomize<T>(this T[] array)
    {
        if (array == null || array.Length <= 1)
            return;

        for (int i = 0; i < array.Length; i++)
        {
            // The int overload of Range excludes its upper bound, so rand falls in [i, Length-1];
            // swapping slot i with a pick from the not-yet-fixed tail is a Fisher–Yates shuffle,
            // and rand == i leaves the element where it is.
            int rand = UnityEngine.Random.Range(i, array.Length);
            T elem = array[i];
            T randElem = array[rand];
            array[i] = randElem;
            array[rand] = elem;
        }
    }
}
