using System;
using System.Collections.Generic;

namespace TorlaVex.Collections
{
    public static class CollectionUtil
    {
        /// <summary>
        /// The first item that match accepts, or the type's default when none does.
        /// </summary>
        public static T Find<T>(IEnumerable<T> items, Predicate<T> match)
        {
            foreach (T item in items)
            {
                if (match(item))
                    return item;
            }
            return default(T);
        }
    }
}
