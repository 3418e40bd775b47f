/*
 * List helpers: bounds-safe index lookups, insertion that keeps a list ascending, a random pick
 * and in-place shuffle, pop-from-end, and an in-place filter. AddSorted assumes the list is
 * already sorted by the same ordering it is given. It places an item after any equal ones, so
 * equal items keep their insertion order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ListExt
{
    public static TValue GetValueOrDefault<TValue>(this IList<TValue> list, int index)
    {
        // A negative or past-the-end index returns default, but the list itself must not be null.
        return index < 0 || index >= list.Count ?
                default(TValue) :
                list[index];
    }

    public static TValue GetValueOrDefault<TValue>(this IList<TValue> list, int index, TValue defaultValue)
    {
        return index < 0 || index >= list.Count ?
                defaultValue :
                list[index];
    }

    public static TValue GetValueOrDefault<TValue>(this IList<TValue> list, int index, Func<TValue> makeDefault)
    {
        return index < 0 || index >= list.Count ?
                makeDefault() :
                list[index];
    }

    public static int AddSorted<T>(this List<T> list, T item) where T : System.IComparable<T>
    {
        if (list.Count == 0)
        {
            list.Add(item);
            return 0;
        }

        // Fast path for appending in order; it also sends an item equal to the last element to the
        // end.
        if (list[list.Count - 1].CompareTo(item) <= 0)
        {
            list.Add(item);
            return list.Count - 1;
        }

        if (list[0].CompareTo(item) > 0)
        {
            list.Insert(0, item);
            return 0;
        }

        // Reaching here means list[0] <= item < the last element, so the forward scan over equal
        // elements always stops before running off the end. Example: [1,3,3,5] with item 3 finds
        // index 1 or 2, steps to 3, and gives [1,3,3,3,5].
        int index = list.BinarySearch(item);
        // On a miss BinarySearch returns the complement of the next larger index: ~2 is -3, and it
        // inserts at 2. On a hit it may match any one of the equal elements, so it steps past them.
        if (index < 0)
            index = ~index;
        else
            while (list[index].CompareTo(item) <= 0)
                index++;
        list.Insert(index, item);
        return index;
    }

    /// <summary>
    /// Same as above, ordering by comparer; the list must already be sorted by this same comparer
    /// for BinarySearch and the fast paths to agree.
    /// </summary>
    public static int AddSorted<T, C>(this List<T> list, T item, C comparer) where C : IComparer<T>
    {
        if (list.Count == 0)
        {
            list.Add(item);
            return 0;
        }

        if (comparer.Compare(list[list.Count - 1], item) <= 0)
        {
            list.Add(item);
            return list.Count - 1;
        }

        if (comparer.Compare(list[0], item) > 0)
        {
            list.Insert(0, item);
            return 0;
        }

        int index = list.BinarySearch(item, comparer);
        if (index < 0)
            index = ~index;
        else
            while (comparer.Compare(list[index], item) <= 0)
                index++;
        list.Insert(index, item);
        return index;
    }

    public static T Random<T>(this List<T> list)
    {
        if (list == null || list.Count == 0)
            return default(T);
        else
        if (list.Count == 1)
            return list[0];
        else
        {
            int rand = UnityEngine.Random.Range(0, list.Count);
            return list[rand];
        }
    }

    public static void Randomize<T>(this List<T> list)
    {
        if (list == null || list.Count <= 1)
            return;

        for (int i = 0; i < list.Count; i++)
        {
            // Range's upper bound is exclusive, so rand lies in [i, Count-1]; this is the same
            // Fisher–Yates shuffle as the array version.
            int rand = UnityEngine.Random.Range(i, list.Count);
            T elem = list[i];
            T randElem = list[rand];
            list[i] = randElem;
            list[rand] = elem;
        }
    }

    /// <summary>
    /// Takes from the end so no elements shift; an empty list gives default(T).
    /// </summary>
    public static T PopOrDefault<T>(this List<T> list)
    {
        if (list.Count == 0)
            return default(T);

        T item = list[list.Count - 1];
        list.RemoveAt(list.Count - 1);

        return item;
    }

    /// <summary>
    /// Compacts in one pass: kept items are copied down to head in their original order, then the
    /// leftover tail is cut with a single RemoveRange. Example: in [a,b,c,d], dropping b and d
    /// moves c to index 1, head ends at 2, and the call removes 2 items and returns 2.
    /// </summary>
    public static int RemoveIf<T>(this List<T> list, IFunc<T, bool> remove)
    {
        if (list.Count == 0)
            return 0;

        int head = 0;
        int tail = list.Count;

        int i;
        for (i = 0; i < tail; i++)
        {
            T item = list[i];
            if (remove.Eval(item))
                continue;

            if (head != i)
                list[head] = item;

            head++;
        }

        // i equals head only when nothing was dropped, in which case the list is left as is.
        if (i == head)
            return 0;

        list.RemoveRange(head, i - head);
        return i - head;
    }
}
