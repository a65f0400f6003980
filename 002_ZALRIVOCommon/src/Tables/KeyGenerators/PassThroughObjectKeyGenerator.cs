namespace ZALRIVO.Common.Tables.KeyGenerators
{
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The PassThroughObjectKeyGenerator simply reads the key value from the node values. It assumes that the key column of the row contains a reference type instance.
/// </summary>
/// <typeparam name="TObject">The type of the object to use as key.</typeparam>
public class PassThroughObjectKeyGenerator<TObject> : ITableModelKeyGenerator<TObject>, IEqualityComparer<TObject>
    where TObject : class
{
    /// <summary>
    /// One shared instance per column index for each TObject. The lock keeps concurrent GetInstance
    /// calls from adding the same index twice.
    /// </summary>
    private static readonly Dictionary<uint, PassThroughObjectKeyGenerator<TObject>> Instances
        = new Dictionary<uint, PassThroughObjectKeyGenerator<TObject>>();

    public static PassThroughObjectKeyGenerator<TObject> GetInstance(uint columnIndex)
    {
        lock (Instances)
        {
            PassThroughObjectKeyGenerator<TObject> result;
            if (!Instances.TryGetValue(columnIndex, out result))
            {
                result = new PassThroughObjectKeyGenerator<TObject>(columnIndex);
                Instances.Add(columnIndex, result);
            }

            return result;
        }
    }

    private readonly uint columnIndex;

    public PassThroughObjectKeyGenerator(uint columIndex)
    {
        this.columnIndex = columIndex;
    }

    #region IEqualityComparer Members

    public bool Equals(TObject x, TObject y)
    {
        // Compares references only, because TObject is constrained to class and has no == overload
        // here.
        return x == y;
    }

    public int GetHashCode(TObject obj)
    {
        // Throws when obj is null.
        return obj.GetHashCode();
    }
    #endregion // IEqualityComparer Members

    #region IKeyGenerator Members

    public TObject NullKey => null;

    public TObject GetNextKey()
    {
        throw TableModelKeyGeneratorHelper.ThrowGetNextKeyNotSupportedException<TObject>(this);
    }

    public TObject GetKey(object[] nodeValues)
    {
        // There is no bounds check. A short array throws IndexOutOfRangeException, and a value of
        // another type throws InvalidCastException.
        return (TObject)nodeValues[(int)this.columnIndex];
    }

    #endregion // IKeyGenerator Members
}
}
