/*
 * Maps a row's column values to a key through a caller-supplied function, and compares keys with a
 * supplied comparer or the default one, so one object is both the key source and the key comparer
 * for a table. It cannot create keys of its own, so GetNextKey always throws.
 */
namespace ZALRIVO.Common.Tables.KeyGenerators
{
using System;
using System.Collections.Generic;

public class GenericKeyGenerator<TKey> : ITableModelKeyGenerator<TKey>, IEqualityComparer<TKey>
{
    private readonly IEqualityComparer<TKey> comparer;

    private readonly Func<object[], TKey> getNodeKeyFunc;

    public GenericKeyGenerator(IEqualityComparer<TKey> comparer, Func<object[], TKey> getNodeKeyFunc)
    {
        this.comparer = comparer ?? EqualityComparer<TKey>.Default;
        this.getNodeKeyFunc = getNodeKeyFunc;
    }

    public bool Equals(TKey x, TKey y)
    {
        return this.comparer.Equals(x, y);
    }

    /// <summary>
    /// Hashing uses comparer, so hashes are consistent with Equals. Whether a null key throws
    /// depends on comparer.
    /// </summary>
    public int GetHashCode(TKey obj)
    {
        return this.comparer.GetHashCode(obj);
    }

    /// <summary>
    /// For reference types the null key is null. For value types it is the zero value, e.g. 0 for
    /// int.
    /// </summary>
    public TKey NullKey => default(TKey);

    public TKey GetNextKey()
    {
        throw TableModelKeyGeneratorHelper.ThrowGetNextKeyNotSupportedException<TKey>(this);
    }

    public TKey GetKey(object[] nodeValues)
    {
        return this.getNodeKeyFunc(nodeValues);
    }
}
}
