using UnityEngine;
using System;
using System.Collections.Generic;

public static class IListExtensions {
    /// <summary>
    /// Shuffles the element order of the specified list.
    /// </summary>
    public static void Shuffle<T>(this IList<T> ts) {
        int count = ts.Count;
        int last = count - 1;
        // The last element is never picked as i, because by then it is the only one left to swap
        // with itself.
        for (int i = 0; i < last; ++i) {
            // Range(int, int) excludes the upper bound, so r is in i..count-1. An empty or
            // one-element list is left unchanged.
            int r = UnityEngine.Random.Range(i, count);
            T temp = ts[i];
            ts[i] = ts[r];
            ts[r] = temp;
        }
    }
}
