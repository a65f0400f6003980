namespace ZALRIVO.Common.Tables.KeyGenerators
{
using System;
using System.Collections.Generic;

/// <summary>
/// Defines the <see cref="IntegerKeyGenerator"/> class which retrieves the value of a specific column and passes
/// it to a getter function that returns the integer key value.
/// </summary>
public class IntegerKeyGenerator : ITableModelKeyGenerator<int>, IEqualityComparer<int>
{
    private readonly uint columnIndex;

    private readonly Func<object, int> getKeyFunc;

    public IntegerKeyGenerator(uint columnIndex, Func<object, int> getKeyFunc)
    {
        this.columnIndex = columnIndex;
        this.getKeyFunc = getKeyFunc;
    }

    public bool Equals(int x, int y)
    {
        return x == y;
    }

    public int GetHashCode(int obj)
    {
        return obj.GetHashCode();
    }

    /// <summary>
    /// Zero is the null key, so a column value that the getter maps to 0 looks like a missing key.
    /// </summary>
    public int NullKey => 0;

    public int GetNextKey()
    {
        throw TableModelKeyGeneratorHelper.ThrowGetNextKeyNotSupportedException<int>(this);
    }

    public int GetKey(object[] nodeValues)
    {
        // The raw value, which may be null, is passed to the getter unchecked, and there is no
        // bounds check.
        var val = nodeValues[(int)this.columnIndex];
        return this.getKeyFunc(val);
    }
}
}
