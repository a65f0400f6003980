/*
 * Represents a table collection path of at most one level. It is built from an index or parsed
 * from text split on the element separator or ':'. ToString joins the indices back with the
 * separator, and GetParent always returns null.
 */
#region

using System;

#endregion

namespace ZALRIVO.Common.Tables
{
    public class TableCollectionPath : ICollectionPath
    {
        #region ICollectionPath Members

        public uint[] Indices
        {
            get { return indices; }
        }

        public uint Index
        {
            // Reads element 0, so on a path parsed from null or empty text, whose array is empty,
            // this throws IndexOutOfRangeException.
            get { return indices[0]; }
        }

        public uint Depth
        {
            get { return (uint) indices.Length; }
        }

        private readonly uint[] indices = new uint[1];
        #endregion

        public TableCollectionPath(uint index)
        {
            indices[0] = index;
        }

        public TableCollectionPath(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
            	string[] indexStrs = path.Split(new[] { TableModelConstants.ElementPathSeparator, ':' });
				// For example, "3:4" splits into two parts and is rejected, while "7" yields
				// Indices {7}. uint.Parse throws on negative or non-numeric text.
				if(indexStrs.Length > 1)
				{
					throw new ArgumentException("Collection path depth cannot be > 1");
				}
                indices = new uint[indexStrs.Length];
				uint i = 0;
				foreach(string indexStr in indexStrs)
				{
					Indices[i] = uint.Parse(indexStr);
					i++;
				}
                
            }
            else
            {
                // An empty array gives Depth 0.
                indices = new uint[0];
            }
        }

        public override string ToString()
        {
            return String.Join(TableModelConstants.ElementPathSeparatorString, indices);
        }

    	public ICollectionPath GetParent()
    	{
			// A path has at most one level, so there is no parent to return.
			return null;
		}
    }
}
