namespace ZALRIVO.Common.Tables.KeyGenerators
{
using System;
using System.Collections.Generic;

/// <summary>
/// Defines the <see cref="StringPassthroughKeyGenerator"/> class which returns the string column value of
/// the passed row values. It assumes that one of the key columns contain a key value that was set by the
/// user by GetKey(rowValues).
/// </summary>
public class StringPassthroughKeyGenerator : ITableModelKeyGenerator<string>, IEqualityComparer<string>
{
    private readonly uint columnIndex;

    private readonly IEqualityComparer<string> equalityComparer;

    public StringPassthroughKeyGenerator(uint columnIndex, IEqualityComparer<string> equalityComparer)
    {
        this.columnIndex = columnIndex;
        // A null comparer falls back to a culture-sensitive invariant comparison, not an ordinal
        // one.
        this.equalityComparer = equalityComparer ?? StringComparer.InvariantCulture;
    }

    /// <summary>
    /// Checks if two keys are equal.
    /// </summary>
    /// <param name="x">First key.</param>
    /// <param name="y">Second key.</param>
    /// <returns>True if the keys are equal.</returns>
    public bool Equals(string x, string y)
    {
        return this.equalityComparer.Equals(x, y);
    }

    /// <summary>
    /// Gets the hash code of the specified key.
    /// </summary>
    /// <param name="obj">The specifed key.</param>
    /// <returns>The hash code of the key.</returns>
    public int GetHashCode(string obj)
    {
        return this.equalityComparer.GetHashCode(obj);
    }

    /// <summary>
    /// Gets the null key.
    /// </summary>
    /// <value>The null key.</value>
    public string NullKey
    {
        get { return null; }
    }

    /// <summary>
    /// Generates a new key. This is not possible with this key generator.
    /// </summary>
    public string GetNextKey()
    {
        throw TableModelKeyGeneratorHelper.ThrowGetNextKeyNotSupportedException<string>(this);
    }

    /// <summary>
    /// Generates a new key.
    /// </summary>
    /// <param name="nodeValues">The array of column values. If row values contains a key column of type TKey then the key value can be read from it.</param>
    /// <returns>The key read from the key column.</returns>
    public string GetKey(object[] nodeValues)
    {
        // A non-string value throws InvalidCastException, a null value is returned as a null key,
        // and a short array throws IndexOutOfRangeException.
        return (string)nodeValues[(int)this.columnIndex];
    }
}
}
