/*
 * Exception that records a data type name in DataTypeName, either alone or with a message that is
 * handed to the base Exception.
 */
using System;

namespace DbEmbedded
{
  public class MissingDataTypeException : Exception
  {
    public string DataTypeName { get; private set; }

    public MissingDataTypeException(string dataTypeName)
    {
      DataTypeName = dataTypeName;
    }

    public MissingDataTypeException(string dataTypeName, string message)
      : base(message)
    {
      DataTypeName = dataTypeName;
    }
  }
}
