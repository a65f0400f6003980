namespace ZALRIVO.Common.Tables.KeyGenerators
{
using System.Collections.Generic;

/// <summary>
/// Defines the <see cref="AutoIncrementLongKeyGenerator"/> class which generates a new 64 bit
/// integer key with each call of the GetNextKey() method.
/// </summary>
public class AutoIncrementLongKeyGenerator : ITableModelKeyGenerator<long>, IEqualityComparer<long>
{
    private long lastKey;

    /// <summary>
    /// Zero is the null key, and the first generated key is 1.
    /// </summary>
    public long NullKey
    {
        get { return 0; }
    }

    /// <summary>
    /// Generates a new key.
    /// </summary>
    /// <returns>A new key.</returns>
    public long GetNextKey()
    {
        // No existence check and no wraparound handling. Keys are unique only within this
        // instance, and the class is not synchronized.
        var key = this.lastKey + 1;
        this.lastKey = key;
        return key;
    }

    /// <summary>
    /// Generates a new key.
    /// </summary>
    /// <param name="rowValues">The array of column values. If row values contains a key column of type TKey then the key value can be read from it.</param>
    /// <returns>A new key.</returns>
    public long GetKey(object[] rowValues)
    {
        return this.GetNextKey();
    }

    /// <summary>
    /// Checks if two keys are equal.
    /// </summary>
    /// <param name="key1">First key.</param>
    /// <param name="key2">Second key.</param>
    /// <returns>True if the keys are equal.</returns>
    public bool Equals(long key1, long key2)
    {
        return key1 == key2;
    }

    /// <summary>
    /// Gets the hash code of the specified key.
    /// </summary>
    /// <param name="key">The specifed key.</param>
    /// <returns>The hash code of the key.</returns>
    public int GetHashCode(long key)
    {
        return key.GetHashCode();
    }
}
}
