/*
 * Extension helpers for lists and arrays: random picks from a leading range of items, a reverse
 * search by reference, and type-filtered count, lookup and existence checks over untyped lists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class ArrayExt
{
    /// <summary>
    /// Random.Range with int arguments excludes its upper bound, so the pick lies among the first
    /// min(Count, maxCount) items; an empty list has no valid index.
    /// </summary>
    public static T SelectRandom<T>(this List<T> arr, int maxCount = int.MaxValue) => arr[Random.Range(0, Mathf.Min(arr.Count, maxCount))];

    public static T SelectRandom<T>(this T[] arr, int maxCount = int.MaxValue) => arr[Random.Range(0, Mathf.Min(maxCount, arr.Length))];

    public static int IndexOf<T>(this T[] arr, T value) where T : class
    {
        int i;
        for (i = arr.Length - 1; i >= 0; i--)
            if (arr[i] == value)
                break;

        return i;
    }

    public static int CountWhere<T>(this IList arr)
    {
        int ret = 0;

        for (int i = 0; i < arr.Count; i++)
            if (arr[i] is T)
                ret++;

        return ret;
    }

    /// <summary>
    /// index counts only items of type T and starts at zero, so index 1 returns the second match;
    /// default(T) comes back when there are fewer matches.
    /// </summary>
    public static T GetWhere<T>(this IList arr, int index = 0)
    {
        for (int i = 0; i < arr.Count; i++)
            if (arr[i] is T)
                if ((index -= 1) < 0)
                    return (T)arr[i];

        return default(T);
    }

    public static bool Any<T>(this IList arr)
    {
        for (int i = 0; i < arr.Count; i++)
            if (arr[i] is T)
                return true;

        return false;
    }
}
