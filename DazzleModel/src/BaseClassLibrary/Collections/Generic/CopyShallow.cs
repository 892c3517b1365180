using System.Collections.Generic;
using System.Linq;

namespace Dazzle.BaseClassLibrary.Collections.Generic
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// A new sequence holding the same items, so later changes to the source do not show.
        /// </summary>
        public static IEnumerable<T> CopyShallow<T>(this IEnumerable<T> source)
        {
            return source.ToList();
        }
    }
}
