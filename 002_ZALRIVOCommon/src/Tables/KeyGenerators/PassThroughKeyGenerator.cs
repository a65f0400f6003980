namespace ZALRIVO.Common.Tables.KeyGenerators
{
using System;
using System.Collections.Generic;

/// <summary>
/// Defines the <see cref="PassThroughKeyGenerator{TKey}"/> class which returns the column value of
/// the passed row values. It assumes that one of the key columns contain a key value that was set by the
/// user by GetKey(rowValues).
/// </summary>
/// <typeparam name="TKey">Specifies the type of the node key.</typeparam>
public class PassThroughKeyGenerator<TKey> : ITableModelKeyGenerator<TKey>, IEqualityComparer<TKey>
{
    /// <summary>
    /// Shared per-column instances, created under a lock, that always use the default equality
    /// comparer. Use the public constructor when a custom comparer is needed.
    /// </summary>
    private static readonly Dictionary<uint, PassThroughKeyGenerator<TKey>> Instances
        = new Dictionary<uint, PassThroughKeyGenerator<TKey>>();

    private readonly uint columnIndex;

    private IEqualityComparer<TKey> keyEqualityComparer;

    public static PassThroughKeyGenerator<TKey> GetInstance(uint columnIndex)
    {
        lock (Instances)
        {
            PassThroughKeyGenerator<TKey> result;
            if (!Instances.TryGetValue(columnIndex, out result))
            {
                result = new PassThroughKeyGenerator<TKey>(columnIndex);
                Instances.Add(columnIndex, result);
            }

            return result;
        }
    }

    protected PassThroughKeyGenerator(uint columnIndex)
    {
        this.columnIndex = columnIndex;
        this.keyEqualityComparer = EqualityComparer<TKey>.Default;
    }

    public PassThroughKeyGenerator(uint columnIndex, IEqualityComparer<TKey> keyEqualityComparer)
    {
        this.columnIndex = columnIndex;
        this.keyEqualityComparer = keyEqualityComparer ?? EqualityComparer<TKey>.Default;
    }

    public TKey NullKey => default(TKey);

    /// <summary>
    /// Generates a new key. This is not possible with this key generator.
    /// </summary>
    public TKey GetNextKey()
    {
        throw TableModelKeyGeneratorHelper.ThrowGetNextKeyNotSupportedException<TKey>(this);
    }

    /// <summary>
    /// Generates a new key.
    /// </summary>
    /// <param name="nodeValues">The array of column values. If row values contains a key column of type TKey then the key value can be read from it.</param>
    /// <returns>The key read from the key column.</returns>
    public TKey GetKey(object[] nodeValues)
    {
        // columnIndex is unsigned, so the length check also covers the negative case. Indexes
        // above int.MaxValue are rejected before the cast.
        if (nodeValues.Length > this.columnIndex)
        {
            // This is an unboxing cast. A null value with a value-type TKey, or a value of another
            // type, throws InvalidCastException.
            return (TKey)nodeValues[(int)this.columnIndex];
        }
        else
        {
            throw new ArgumentException("nodeValues array doesn't have enough columns");
        }
    }

    /// <summary>
    /// Checks if two keys are equal.
    /// </summary>
    /// <param name="key1">First key.</param>
    /// <param name="key2">Second key.</param>
    /// <returns>True if the keys are equal.</returns>
    public bool Equals(TKey key1, TKey key2)
    {
        return this.keyEqualityComparer.Equals(key1, key2);
    }

    /// <summary>
    /// Gets the hash code of the specified key.
    /// </summary>
    /// <param name="key">The specifed key.</param>
    /// <returns>The hash code of the key.</returns>
    public int GetHashCode(TKey key)
    {
        return this.keyEqualityComparer.GetHashCode(key);
    }
}
}
