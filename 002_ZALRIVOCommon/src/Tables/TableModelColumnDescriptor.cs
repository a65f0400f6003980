/*
 * Describes a table's columns as one Type per column, in order, fixed at construction. Callers
 * read the column count, look up a column's type by zero-based index, or walk all the types in
 * order.
 */
namespace ZALRIVO.Common.Tables
{
    using System;
    using System.Collections.Generic;

    public class TableModelColumnDescriptor
    {
        /// <summary>
        /// Stored as passed rather than copied, so the caller's array and this descriptor share
        /// their entries.
        /// </summary>
        readonly Type[] columnTypes;

        public UInt32 Count 
        {
            get
            {
                return (UInt32)this.columnTypes.Length;
            }
        }

        public TableModelColumnDescriptor(params Type[] columnTypes)
        {
            if (columnTypes == null)
            {
                throw new ArgumentNullException("columnTypes");
            }
            else
            {
                this.columnTypes = columnTypes;
            }
        }

        /// <summary>
        /// Overloads Object.GetType by its parameter. With three columns, index 2 returns the last
        /// type and index 3 throws.
        /// </summary>
        public Type GetType(UInt32 columnIndex)
        {
            if (columnIndex < (UInt32)this.columnTypes.Length)
            {
                return this.columnTypes[columnIndex];
            }
            else
            {
                throw new ArgumentOutOfRangeException("columnIndex");
            }
        }

        /// <summary>
        /// Yields lazily, so callers get the types in column order without reaching the backing
        /// array.
        /// </summary>
        public IEnumerable<Type> EnumerateColumnTypes()
        {
            foreach (Type columnType in this.columnTypes)
            {
                yield return columnType;
            }
        }

    } // TableModelColumnDescriptor
}
