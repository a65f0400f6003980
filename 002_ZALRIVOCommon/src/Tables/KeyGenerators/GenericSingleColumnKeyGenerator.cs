namespace ZALRIVO.Common.Tables.KeyGenerators
{
using System;
using System.Collections.Generic;

/// <summary>
/// Defines the <see cref="GenericSingleColumnKeyGenerator{TKey, TValue}"/> class which retrieves the value of a specific column and passes
/// it to a getter function that returns the key.
/// </summary>
/// <typeparam name="TKey">Specifies the type of the node keys.</typeparam>
/// <typeparam name="TValue">Specifies the type of the column value that is used as value for the key.</typeparam>
/// <remarks>
/// You can use this key generator to e.g. use a string column as key column. Via getter functions you can e.g.
/// trim or normalize the key strings.
/// </remarks>
public class GenericSingleColumnKeyGenerator<TKey, TValue> : ITableModelKeyGenerator<TKey>, IEqualityComparer<TKey>
{
    private readonly uint columnIndex;

    private readonly Func<TValue, TKey> getKeyFunction;

    public GenericSingleColumnKeyGenerator(uint columnIndex, Func<TValue, TKey> getKeyFunction)
    {
        this.columnIndex = columnIndex;
        this.getKeyFunction = getKeyFunction;
    }

    public TKey NullKey => default(TKey);

    public TKey GetNextKey()
    {
        throw TableModelKeyGeneratorHelper.ThrowGetNextKeyNotSupportedException<TKey>(this);
    }

    /// <summary>
    /// Rejects a short array, a null value, and a value of the wrong type, each with its own
    /// ArgumentException. Only a TValue instance reaches the getter.
    /// </summary>
    public TKey GetKey(object[] nodeValues)
    {
        if (nodeValues.Length > this.columnIndex)
        {
            var value = nodeValues[(int)this.columnIndex];
            if (value is TValue)
            {
                return this.getKeyFunction((TValue)value);
            }
            else if (value != null)
            {
                throw new ArgumentException($"nodeValues[{this.columnIndex}] is of type '{value.GetType().Name}', but it should be of type '{typeof(TValue).Name}'.");
            }
            else
            {
                throw new ArgumentException($"nodeValues[{this.columnIndex}] is null. It should be a value of type {typeof(TValue).Name}.");
            }
        }
        else
        {
            throw new ArgumentException("nodeValues array doesn't have enough columns.");
        }
    }

    public bool Equals(TKey key1, TKey key2)
    {
        // object.Equals boxes value types and treats two nulls as equal.
        return object.Equals(key1, key2);
    }

    public int GetHashCode(TKey key)
    {
        // Throws when the key is null.
        return key.GetHashCode();
    }
}
}
