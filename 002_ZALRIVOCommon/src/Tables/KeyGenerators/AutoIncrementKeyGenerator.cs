namespace ZALRIVO.Common.Tables.KeyGenerators
{
using System;
using System.Collections.Generic;

/// <summary>
/// Defines the <see cref="AutoIncrementKeyGenerator"/> class which generates a new unsigned 32 bit
/// integer key with each call of the GetNextKey() method.
/// </summary>
public class AutoIncrementKeyGenerator : ITableModelKeyGenerator<uint>, IEqualityComparer<uint>
{
    /// <summary>
    /// Gets the last key generated using this key generator.
    /// </summary>
    protected uint LastKey { get; set; }

    /// <summary>
    /// Gets or sets the function that is used to check if a key already exist in the table.
    /// </summary>
    public Func<uint, bool> ExistsFunction { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="AutoIncrementKeyGenerator"/> class.
    /// </summary>
    public AutoIncrementKeyGenerator()
        : this(null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AutoIncrementKeyGenerator"/> class.
    /// </summary>
    /// <param name="existsFunction">A function that checks that a key already exist in the table.</param>
    public AutoIncrementKeyGenerator(Func<uint, bool> existsFunction)
        : this(existsFunction, 0)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AutoIncrementKeyGenerator"/> class.
    /// </summary>
    /// <param name="existsFunction">A function that checks that a key already exist in the table.</param>
    /// <param name="initialLastKey">The starting key. The next key generated will be initialLastKey + 1.</param>
    public AutoIncrementKeyGenerator(Func<uint, bool> existsFunction, uint initialLastKey)
    {
        LastKey = initialLastKey;
        this.ExistsFunction = existsFunction ?? new Func<uint, bool>(key => false);
    }

    /// <summary>
    /// Zero is reserved as the null key, which is why GetNextKey never returns it.
    /// </summary>
    public uint NullKey
    {
        get { return 0; }
    }

    /// <summary>
    /// Generates a new key.
    /// </summary>
    /// <returns>A new key.</returns>
    public uint GetNextKey()
    {
        // Keys taken by the table are skipped, and so is zero after the value wraps past
        // uint.MaxValue. For example, with LastKey 4 and keys 5 and 6 existing, the result is 7.
        // If every nonzero key exists, the loop never ends.
        var key = this.LastKey + 1;
        while (this.ExistsFunction(key) || key == 0)
        {
            key++;
        }

        this.LastKey = key;
        return key;
    }

    /// <summary>
    /// Generates a new key.
    /// </summary>
    /// <param name="rowValues">The array of column values. If row values contains a key column of type TKey then the key value can be read from it.</param>
    /// <returns>A new key.</returns>
    public uint GetKey(object[] rowValues)
    {
        // The row values are ignored, and every call consumes a new number.
        return GetNextKey();
    }

    /// <summary>
    /// Checks if two keys are equal.
    /// </summary>
    /// <param name="key1">First key.</param>
    /// <param name="key2">Second key.</param>
    /// <returns>True if the keys are equal.</returns>
    public bool Equals(uint key1, uint key2)
    {
        return key1 == key2;
    }

    /// <summary>
    /// Gets the hash code of the specified key.
    /// </summary>
    /// <param name="key">The specifed key.</param>
    /// <returns>The hash code of the key.</returns>
    public int GetHashCode(uint key)
    {
        return key.GetHashCode();
    }
}
}
