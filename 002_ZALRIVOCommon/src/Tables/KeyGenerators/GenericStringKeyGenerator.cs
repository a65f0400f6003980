namespace ZALRIVO.Common.Tables.KeyGenerators
{
using System;
using System.Collections.Generic;

/// <summary>
/// Defines the <see cref="GenericStringKeyGenerator"/> class which gets a string
/// key from the node values by a getter function.
/// </summary>
public class GenericStringKeyGenerator : ITableModelKeyGenerator<string>, IEqualityComparer<string>
{
    /// <summary>
    /// Both the comparer and the getter are stored without a null check. A null comparer fails on
    /// the first Equals or GetHashCode call, and a null getter on the first GetKey call.
    /// </summary>
    private readonly StringComparer comparer;

    private readonly Func<object[], string> getNodeKeyFunc;

    public GenericStringKeyGenerator(StringComparer comparer, Func<object[], string> getNodeKeyFunc)
    {
        this.comparer = comparer;
        this.getNodeKeyFunc = getNodeKeyFunc;
    }

    /// <summary>
    /// Checks if two keys are equal.
    /// </summary>
    /// <param name="x">First key.</param>
    /// <param name="y">Second key.</param>
    /// <returns>True if the keys are equal.</returns>
    public bool Equals(string x, string y)
    {
        return this.comparer.Equals(x, y);
    }

    /// <summary>
    /// Gets the hash code of the specified key.
    /// </summary>
    /// <param name="obj">The specifed key.</param>
    /// <returns>The hash code of the key.</returns>
    public int GetHashCode(string obj)
    {
        return this.comparer.GetHashCode(obj);
    }

    /// <summary>
    /// Gets the null key.
    /// </summary>
    /// <value>The null key.</value>
    public string NullKey
    {
        // Null marks a row without a key. Whether the getter may return null depends on the
        // getter.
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
    /// <returns>The key returned by the getter function.</returns>
    public string GetKey(object[] nodeValues)
    {
        // The key is exactly what the getter returns; no trimming or validation happens here.
        return this.getNodeKeyFunc(nodeValues);
    }
}
}
