using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// In the global namespace, so it is found both under "using Brivatec;" and "using Brivatec.Sdk;".
/// </summary>
public static class ListExtensions
{
    /// <summary>
    /// Sorts in place; unlike List.Sort, items that compare equal keep their order.
    /// </summary>
    public static void StableSort<T>(this List<T> list, Comparison<T> comparison)
    {
        var sorted = list.OrderBy(item => item, Comparer<T>.Create(comparison)).ToList();
        list.Clear();
        list.AddRange(sorted);
    }
}
