namespace ZALRIVO.Common.Tables.KeyGenerators
{
using System;
using System.Collections.Generic;

/// <summary>
/// The Dummy key generator will throw exceptions in most cases. Use it when you want to be sure that you won't accidentially try to generate a key.
/// </summary>
/// <typeparam name="TKey">Specifies the type of the node keys.</typeparam>
public class DummyKeyGenerator<TKey> : ITableModelKeyGenerator<TKey>, IEqualityComparer<TKey>
{
    private readonly IEqualityComparer<TKey> equalityComparer;

    private readonly TKey nullKey;

    /// <summary>
    /// Initializes a new instance of the <see cref="DummyKeyGenerator{TKey}"/> class.
    /// </summary>
    public DummyKeyGenerator()
    {
        this.equalityComparer = EqualityComparer<TKey>.Default;
        this.nullKey = default(TKey);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DummyKeyGenerator{TKey}"/> class.
    /// </summary>
    /// <param name="equalityComparer">The equality comparer.</param>
    /// <param name="nullKey">The null key.</param>
    public DummyKeyGenerator(IEqualityComparer<TKey> equalityComparer, TKey nullKey = default(TKey))
    {
        // A null comparer falls back to the default comparer.
        this.equalityComparer = equalityComparer ?? EqualityComparer<TKey>.Default;
        this.nullKey = nullKey;
    }

    public bool Equals(TKey x, TKey y)
    {
        return this.equalityComparer.Equals(x, y);
    }

    public int GetHashCode(TKey obj)
    {
        return this.equalityComparer.GetHashCode(obj);
    }

    public TKey NullKey => nullKey;

    public TKey GetNextKey()
    {
        throw TableModelKeyGeneratorHelper.ThrowGetNextKeyNotSupportedException<TKey>(this);
    }

    public TKey GetKey(object[] nodeValues)
    {
        throw new NotSupportedException($"{this.GetType().Name} doesn't support generation of a key from node values");
    }
}
}
