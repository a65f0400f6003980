/*
 * Produces uint keys for a table model by passing the value of one fixed column of a row to a
 * supplied delegate, and compares those keys by plain equality. Zero is the null key, and the
 * generator cannot create new keys itself.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Tables.KeyGenerators
{
  public class UnsignedIntegerKeyGenerator : ITableModelKeyGenerator<uint>, IEqualityComparer<uint>
  {
    private readonly uint columnIndex;
    private readonly Func<object, uint> getKeyFunc;

    public UnsignedIntegerKeyGenerator(uint columnIndex, Func<object, uint> getKeyFunc)
    {
      this.columnIndex = columnIndex;
      this.getKeyFunc = getKeyFunc;
    }

# region IEqualityComparer<uint> Members

    public bool Equals(uint x, uint y)
    {
      return x == y;
    }

    public int GetHashCode(uint obj)
    {
      return obj.GetHashCode();
    }

#endregion

#region IModelKeyGenerator<uint> Members

    public uint NullKey
    {
      get { return 0; }
    }

    public uint GetNextKey()
    {
      // Keys come only from row values, so requesting a fresh key throws the exception the helper
      // builds.
      throw TableModelKeyGeneratorHelper.ThrowGetNextKeyNotSupportedException(this);
    }

    public uint GetKey(object[] nodeValues)
    {
      // The column index must fall within the row's value array, otherwise the array access
      // throws.
      var value = nodeValues[columnIndex];
      return getKeyFunc(value);
    }

#endregion
  }
}
