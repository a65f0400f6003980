/*
 * Builds the NotSupportedException for key generators that cannot produce a next key; the caller
 * throws the returned value.
 */
using System;

namespace ZALRIVO.Common.Tables
{
  public static class TableModelKeyGeneratorHelper
  {
    public static Exception ThrowGetNextKeyNotSupportedException<TKey>(this ITableModelKeyGenerator<TKey> keyGeneratorInstance)
    {
	  return new NotSupportedException(string.Format("{0} doesn't support generation of a 'next' key",keyGeneratorInstance.GetType().Name));	      
	}
  }
}
