/*
 * Helpers that resolve a table model's null key and node-key comparer. When no model or key
 * generator is given, they fall back to default(TKey) and EqualityComparer<TKey>.Default, so
 * callers need not check for null first.
 */
namespace ZALRIVO.Common.Tables
{
    using System;
    using System.Collections.Generic;

    public static class TableModelHelper
    {
        public static Boolean IsNullKey<TKey>(this ITableModelKeyGenerator<TKey> keyGenerator, TKey nodeKey)
        {
            TKey nullKey = 
                keyGenerator == null
                    ? default(TKey)
                    : keyGenerator.NullKey;

            return EqualityComparer<TKey>.Default.Equals(nodeKey, nullKey);
        }

        /// <summary>
        /// With a model, the comparison still uses the default comparer against the generator's
        /// null key, not the generator's own equality.
        /// </summary>
        public static Boolean IsNullKey<TKey>(ITableModel<TKey> model, TKey nodeKey)
        {
            return model == null
                    ? EqualityComparer<TKey>.Default.Equals(nodeKey, default(TKey))
                    : EqualityComparer<TKey>.Default.Equals(nodeKey, model.KeyGenerator.NullKey);
        }

        public static TKey GetNullKey<TKey>(ITableModel<TKey> model)
        {
            return model == null
                    ? default(TKey)
                    : model.KeyGenerator.NullKey;
        }

        /// <summary>
        /// A non-null model hands back its key generator itself, which also serves as the key
        /// equality comparer.
        /// </summary>
        public static IEqualityComparer<TKey> GetNodeKeyEqualityComparer<TKey>(ITableModel<TKey> model)
        {
            return model == null
                    ? EqualityComparer<TKey>.Default
                    : model.KeyGenerator;
        }
    }
}
