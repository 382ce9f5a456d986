/*
 * Eager collection helpers: Map and Filter walk the source once and collect into a new List, and
 * MapArray copies Map's list into an array. Only Map is an extension method; the other two are
 * called on FUtils.
 */
using System;
using System.Collections.Generic;

public static class FUtils
{
    public static List<R> Map<T, R>(this IEnumerable<T> source, Func<T, R> f)
    {
        List<R> result = new List<R>();
        foreach (T item in source)
        {
            result.Add(f(item));
        }
        return result;
    }

    public static R[] MapArray<T, R>(IEnumerable<T> source, Func<T, R> f)
    {
        return Map(source, f).ToArray();
    }

    public static List<T> Filter<T>(IEnumerable<T> source, Func<T, bool> predicate)
    {
        List<T> result = new List<T>();
        foreach (T item in source)
        {
            if (predicate(item))
            {
                result.Add(item);
            }
        }
        return result;
    }
}
