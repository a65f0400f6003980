/*
 * Derives string keys from one column by calling ToString on that cell. Keys are compared with an
 * ordinal comparer unless another is given. The column index is fixed at construction and is not
 * checked against the row length.
 */
namespace ZALRIVO.Common.Tables.KeyGenerators
{
using System;
using System.Collections.Generic;

/// <summary>
/// The ToStringKeyGenerator simply calls nodeValues[index].ToString() and returns the string as key.
/// </summary>
public class ToStringKeyGenerator : ITableModelKeyGenerator<string>, IEqualityComparer<string>
{
    private readonly uint columnIndex;

    private readonly IEqualityComparer<string> equalityComparer;

    public ToStringKeyGenerator(uint columnIndex)
    {
        this.columnIndex = columnIndex;
        // NullKey is left null by this constructor.
        this.equalityComparer = StringComparer.Ordinal;
    }

    public ToStringKeyGenerator(uint columnIndex, string nullKey, IEqualityComparer<string> equalityComparer)
    {
        this.columnIndex = columnIndex;
        this.NullKey = nullKey;
        // A null comparer falls back to ordinal, case-sensitive comparison, e.g. "A" and "a"
        // become different keys.
        this.equalityComparer = equalityComparer ?? StringComparer.Ordinal;
    }

    #region IEqualityComparer<string> Members

    public bool Equals(string x, string y)
    {
        return this.equalityComparer.Equals(x, y);
    }

    public int GetHashCode(string obj)
    {
        return this.equalityComparer.GetHashCode(obj);
    }
    #endregion // IEqualityComparer<string>  Members

    #region IKeyGenerator Members

    public string NullKey { get; private set; }

    public string GetNextKey()
    {
        throw TableModelKeyGeneratorHelper.ThrowGetNextKeyNotSupportedException<string>(this);
    }

    public string GetKey(object[] nodeValues)
    {
        // A cell holding null throws NullReferenceException here. An index past the row's end
        // throws IndexOutOfRangeException.
        return nodeValues[(int)this.columnIndex].ToString();
    }

    #endregion // IKeyGenerator Members
}
}
