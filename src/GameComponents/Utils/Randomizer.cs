/*
 * Random order helpers built on Unity's Random: an index shuffle, a shuffled copy of a list, and a
 * draw function that empties a shuffled bag before reshuffling.
 */
using System;
using System.Collections.Generic;

public static class Randomizer
{
    public static int[] RandomizedIndices(int count)
    {
        int[] indices = new int[count];
        for (int i = 0; i < count; ++i)
        {
            indices[i] = i;
        }
        // Fisher–Yates from the end: Range with ints excludes its max, so j lies in 0..i. For
        // count 3 the steps swap index 2 with one of 0..2, then index 1 with 0..1; a count of 0 or
        // 1 gives the identity.
        for (int i = count - 1; i > 0; --i)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            int t = indices[i];
            indices[i] = indices[j];
            indices[j] = t;
        }
        return indices;
    }

    public static List<T> PermutateList<T>(List<T> list)
    {
        List<T> result = new List<T>(list.Count);
        foreach (int i in RandomizedIndices(list.Count))
        {
            result.Add(list[i]);
        }
        return result;
    }

    // Gives the items in a random order, each once, then again in a new order.
    public static Func<T> CreateRandomGenerator<T>(List<T> items)
    {
        // The copy keeps later changes to the caller's list out of the draws. Each bag is a fresh
        // permutation, so the last item of one round can come first in the next; empty items make
        // every call throw.
        List<T> source = new List<T>(items);
        List<T> bag = new List<T>();
        return () =>
        {
            if (bag.Count == 0)
            {
                bag = PermutateList(source);
            }
            T item = bag[bag.Count - 1];
            bag.RemoveAt(bag.Count - 1);
            return item;
        };
    }
}
