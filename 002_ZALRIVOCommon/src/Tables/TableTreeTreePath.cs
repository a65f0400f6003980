/*
 * Represents a location in a table tree as an array of unsigned indices, one per level from the
 * root. Parent and next-sibling paths are new paths built from copies of that array. Paths are
 * parsed from separator-joined strings and printed back the same way. The comparer orders paths
 * index by index, with separate sign factors for a differing index and for a prefix match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALRIVO.Common.Tables
{
    public class TableTreePath : ICollectionPath
    {
        public uint[] Indices { get; private set; }
        public uint Depth
        {
            get
            {
                // Indices is null when the array constructor receives null, so depth falls back to
                // 0 rather than throwing.
                if (Indices != null)
                    return (uint)Indices.Length;
                return 0;
            }
        }

        public TableTreePath()
        {
            Indices = new uint[0];
        }
        public TableTreePath(uint[] indices)
        {
            Indices = indices;
        }
        public TableTreePath(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                // Splits on either the element separator or a colon, and every part must parse as
                // a uint, so an empty segment or non-numeric text makes uint.Parse throw.
                var indexStrings = path.Split(new char[] { TableModelConstants.ElementPathSeparator, ':' });
                Indices = new uint[indexStrings.Length];
                int i = 0;
                foreach (var indexString in indexStrings)
                    Indices[i++] = uint.Parse(indexString);
            }
            else
                Indices = new uint[0];
        }

        public ICollectionPath GetParent()
        {
            // A path of depth 0 has no parent and yields null; otherwise the last index is
            // dropped, e.g. [2,5,1] gives [2,5].
            if (Depth > 0)
            {
                var parentIndices = new uint[Indices.Length - 1];
                Array.Copy(Indices, parentIndices, Indices.Length - 1);
                return new TableTreePath(parentIndices);
            }

            return null;
        }
        public ICollectionPath GetNext()
        {
            if (Depth > 0)
            {
                var myIndices = new uint[Indices.Length];
                // Copies all but the last index, then stores the last index plus one, so [2,5]
                // becomes the next sibling [2,6].
                Array.Copy(Indices, myIndices, Indices.Length - 1);
                myIndices[myIndices.Length - 1] = Indices[Indices.Length - 1] + 1;
                return new TableTreePath(myIndices);
            }

            return null;
        }

        public override string ToString()
        {
            return String.Join(TableModelConstants.ElementPathSeparatorString, Indices);
        }
    }

    /// <summary>
    /// This Comparer class can be used as a Descending Ordering helper class for any dynamic object that implements ICollectionPath or ICollectionPath derivations.
    /// </summary>
    public class TableTreePathComparer : IComparer<ICollectionPath>
    {
        readonly int leafDirectionFactor;
        readonly int nodeDirectionFactor;
        public TableTreePathComparer()
            : this(1)
        { }
        public TableTreePathComparer(int directionFactor)
        {
            leafDirectionFactor = directionFactor;
            nodeDirectionFactor = directionFactor;
        }
        public TableTreePathComparer(int leafDirectionFactor, int nodeDirectionFactor)
        {
            this.leafDirectionFactor = leafDirectionFactor;
            this.nodeDirectionFactor = nodeDirectionFactor;
        }
        public int Compare(ICollectionPath x, ICollectionPath y)
        {
            int lengthX = x.Indices.Length;
            int lengthY = y.Indices.Length;
            int minLength = Math.Min(lengthX, lengthY);

            // The first differing index decides, scaled by leafDirectionFactor; e.g. [1,2] against
            // [1,3] returns -leafDirectionFactor.
            for (int i = 0; i < minLength; i++)
            {
                uint valueX = x.Indices[i];
                uint valueY = y.Indices[i];

                if (valueX < valueY)
                    return -1 * leafDirectionFactor;
                else if (valueX > valueY)
                    return 1 * leafDirectionFactor;
            }

            // When one path is a prefix of the other, the shorter ancestor path is lower before
            // scaling, so [1] against [1,0] returns -nodeDirectionFactor.
            if (lengthX < lengthY)
                return -1 * nodeDirectionFactor;
            else if (lengthX > lengthY)
                return 1 * nodeDirectionFactor;

            return 0;
        }
    }
}
