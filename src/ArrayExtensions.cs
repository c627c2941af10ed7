using System;
using System.Collections.Generic;

/// <summary>
/// List helpers of arrays and collections, in the form of List's own methods.
/// </summary>
public static class ArrayExtensions
{
    public static T GetRandom<T>(this T[] array)
    {
        return array[UnityEngine.Random.Range(0, array.Length)];
    }

    /// <summary>
    /// Removes and returns a random item; an empty list gives the default value.
    /// </summary>
    public static T PopRandom<T>(this List<T> list)
    {
        if (list.Count == 0)
        {
            return default(T);
        }
        int index = UnityEngine.Random.Range(0, list.Count);
        T item = list[index];
        list.RemoveAt(index);
        return item;
    }

    public static T Find<T>(this T[] array, Predicate<T> match)
    {
        return Array.Find(array, match);
    }

    public static T[] FindAll<T>(this T[] array, Predicate<T> match)
    {
        return Array.FindAll(array, match);
    }

    public static int FindIndex<T>(this T[] array, Predicate<T> match)
    {
        return Array.FindIndex(array, match);
    }

    public static bool Contains<T>(this T[] array, T item)
    {
        return Array.IndexOf(array, item) >= 0;
    }

    public static bool IsNullOrEmpty<T>(this T[] array)
    {
        return array == null || array.Length == 0;
    }

    public static bool TrueForAll<T>(this T[] array, Predicate<T> match)
    {
        return Array.TrueForAll(array, match);
    }

    public static bool TrueForAny<T>(this IEnumerable<T> items, Predicate<T> match)
    {
        foreach (T item in items)
        {
            if (match(item))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each item turned into another by selector, in order.
    /// </summary>
    public static List<TOut> GetMappedList<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, TOut> selector)
    {
        List<TOut> result = new List<TOut>();
        foreach (TIn item in items)
        {
            result.Add(selector(item));
        }
        return result;
    }

    public static TOut[] GetMappedArray<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, TOut> selector)
    {
        return items.GetMappedList(selector).ToArray();
    }

    /// <summary>
    /// Removes the first occurrence of each of the given items.
    /// </summary>
    public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
    {
        foreach (T item in items)
        {
            list.Remove(item);
        }
    }
}
