// Stands in for KGySoft.CoreLibraries: EnumerableExtensions.IndexOf on a non-generic IEnumerable.
using System.Collections;

namespace KGySoft.CoreLibraries;

public static class EnumerableExtensions
{
    public static int IndexOf(this IEnumerable source, object? element)
    {
        ArgumentNullException.ThrowIfNull(source);
        if (source is IList list)
            return list.IndexOf(element);
        var index = 0;
        foreach (var item in source)
        {
            if (Equals(item, element))
                return index;
            index++;
        }
        return -1;
    }
}
