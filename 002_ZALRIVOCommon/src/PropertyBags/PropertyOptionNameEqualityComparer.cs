/*
 * Compares option names case-insensitively under the invariant culture, through one shared
 * instance, since the constructor is private.
 */
using System;
using System.Collections.Generic;


namespace ZALRIVO.Common.PropertyBags
{
    public class PropertyOptionNameEqualityComparer : IEqualityComparer<string>
    {
        public static readonly PropertyOptionNameEqualityComparer Instance = new PropertyOptionNameEqualityComparer();

        private PropertyOptionNameEqualityComparer()
        {
        }

        /// <summary>
        /// Equality and hashing use the same comparer, so "Enabled" and "ENABLED" match and hash
        /// alike.
        /// </summary>
        public bool Equals(string x, string y)
        {
            return StringComparer.InvariantCultureIgnoreCase.Equals(x, y);
        }


        public int GetHashCode(string obj)
        {
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj);
        }
    }
}
