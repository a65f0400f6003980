namespace ZALRIVO.Common.Tables
{
    /// <summary>
    /// Abstract implementation of a list, keyed by tree node keys.
    /// </summary>
    public abstract class AbstractListTree<TKey> : AbstractTableTree<TKey, object>
    {
        /// <summary>
        /// Creates a new instance of <see cref="AbstractListTree{TKey}"/>.
        /// </summary>
        protected AbstractListTree()
            : base((ITableTreeNodeFactory<Node, TKey, object>)null)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="AbstractListTree{TKey}"/>.
        /// </summary>
        /// <param name="keyGenerator"></param>
        protected AbstractListTree(ITableModelKeyGenerator<TKey> keyGenerator) : base(keyGenerator, (ITableTreeNodeFactory<Node, TKey, object>)null)
        {

        }

        /// <summary>
        /// Performs faster retrieval of a node value because a list only needs to return a single value for each node.
        /// </summary>
        /// <param name="nodeKey"><see cref="ITableModel{TKey}.TryGetValue(TKey,uint,out object)"/></param>
        /// <param name="columnIndex"><see cref="ITableModel{TKey}.TryGetValue(TKey,uint,out object)"/></param>
        /// <param name="value"><see cref="ITableModel{TKey}.TryGetValue(TKey,uint,out object)"/></param>
        /// <returns><see cref="ITableModel{TKey}.TryGetValue(TKey,uint,out object)"/></returns>
        public override bool TryGetValue(TKey nodeKey, uint columnIndex, out object value)
        {
            // A list holds one value per node, so column 0 is the only valid index. Any other
            // index throws before the lock is taken.
            if (columnIndex != 0)
                throw new System.ArgumentOutOfRangeException("columnIndex");
            LockRead();
            try
            {
                Node node;
                if (TryGetNode(nodeKey, out node) && node.Values != null)
                {
                    // The node's single value is returned directly. A node with a null value is
                    // reported as not found.
                    value = node.Values;
                    return true;
                }
                value = null;
                return false;
            }
            finally
            {
                UnlockRead();
            }
        }

        /// <summary>
        /// Performs faster retrieval of a node value because a list only needs to return a single value for each node.
        /// </summary>
        /// <param name="nodeKey"><see cref="ITableModel{TKey}.TryGetValue{TValue}(TKey,uint,out TValue)"/></param>
        /// <param name="columnIndex"><see cref="ITableModel{TKey}.TryGetValue{TValue}(TKey,uint,out TValue)"/></param>
        /// <param name="value"><see cref="ITableModel{TKey}.TryGetValue{TValue}(TKey,uint,out TValue)"/></param>
        /// <returns><see cref="ITableModel{TKey}.TryGetValue{TValue}(TKey,uint,out TValue)"/></returns>
        public override bool TryGetValue<TValue>(TKey nodeKey, uint columnIndex, out TValue value)
        {
            if (columnIndex != 0)
                throw new System.ArgumentOutOfRangeException("columnIndex");
            LockRead();
            try
            {
                Node node;
                // Type-test failure covers both a missing node and a value of the wrong type,
                // including null. Either way the result is false with default(TValue).
                if (TryGetNode(nodeKey, out node) && node.Values is TValue)
                {
                    value = (TValue)node.Values;
                    return true;
                }
                value = default(TValue);
                return false;
            }
            finally
            {
                UnlockRead();
            }
        }

        /// <summary>
        /// Performs faster retrieval of a node value because a list only needs to return a single value for each node.
        /// </summary>
        /// <param name="nodeKey"><see cref="ITableModel{TKey}.TryGetValues(TKey,out object[])"/></param>
        /// <param name="values"><see cref="ITableModel{TKey}.TryGetValues(TKey,out object[])"/></param>
        /// <returns><see cref="ITableModel{TKey}.TryGetValues(TKey,out object[])"/></returns>
        public override bool TryGetValues(TKey nodeKey, out object[] values)
        {
            LockRead();
            try
            {
                Node node;
                if (TryGetNode(nodeKey, out node) && node.Values != null)
                {
                    // The single value is wrapped in a new one-element array on each call, so
                    // changes to the returned array do not reach the node.
                    values = new[] { node.Values };
                    return true;
                }
                values = null;
                return false;
            }
            finally
            {
                UnlockRead();
            }
        }

        /// <summary>
        /// Performs faster value retrieval because a list can only return a single value for each node.
        /// </summary>
        /// <param name="nodeKey">The key of the desired node.</param>
        /// <param name="columnIndex">Index of the value to get. This table is a list, so this argument must be zero.</param>
        /// <returns></returns>
        public override object GetValue(TKey nodeKey, uint columnIndex)
        {
            if (columnIndex != 0)
                throw new System.ArgumentOutOfRangeException("columnIndex");
            LockRead();
            try
            {
                // GetNode is called for an unknown key; it has no null check here, so its failure
                // behaviour passes straight to the caller.
                Node node = GetNode(nodeKey);
                return node.Values;
            }
            finally
            {
                UnlockRead();
            }
        }

        /// <summary>
        /// Performs faster values retrieval because a list can only return a single value for each node.
        /// </summary>
        /// <param name="nodeKey">The key of the desired node.</param>
        public override object[] GetValues(TKey nodeKey)
        {
            LockRead();
            try
            {
                Node node = GetNode(nodeKey);
                // This always returns a one-element array, even when the node's value is null.
                return new object[] { node.Values };
            }
            finally
            {
                UnlockRead();
            }
        }

    }

    /// <summary>
    /// Provides an abstract base for trees whose node values are object arrays (one element per column), with faster element access methods.
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    public abstract class AbstractTableTree<TKey> : AbstractTableTree<TKey, object[]>
    {
        /// <summary>
        /// Creates a new instance of <see cref="AbstractTableTree{TKey}"/>.
        /// </summary>
        /// <param name="nodeFactory"></param>
        protected AbstractTableTree(ITableTreeNodeFactory<Node, TKey, object[]> nodeFactory = null)
            : base(nodeFactory)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="AbstractTableTree{TKey}"/>.
        /// </summary>
        protected AbstractTableTree(ITableModelKeyGenerator<TKey> keyGenerator, ITableTreeNodeFactory<Node, TKey, object[]> nodeFactory = null)
            : base(keyGenerator, nodeFactory)
        {
        }

        /// <summary>
        /// Performs faster value retrieval because values are specified as object arrays.
        /// </summary>
        /// <param name="nodeKey">The key of the desired node.</param>
        /// <param name="columnIndex">Index of the value to get.</param>
        /// <param name="value">(out) Retrieved value or null if the node does not exist or does not contain an item at the specified column index.</param>
        public override bool TryGetValue(TKey nodeKey, uint columnIndex, out object value)
        {
            LockRead();
            try
            {
                // The range check runs inside the read lock, so ColumnCount is read while the lock
                // is held. The lock is still released when the check throws.
                if (this.ColumnCount <= columnIndex)
                    throw new System.ArgumentOutOfRangeException("columnIndex");
                Node node;
                if (TryGetNode(nodeKey, out node) && node.Values != null)
                {
                    // The node's array is indexed directly. An array shorter than ColumnCount
                    // throws IndexOutOfRangeException instead of returning false.
                    value = node.Values[(int)columnIndex];
                    return true;
                }
                value = null;
                return false;
            }
            finally
            {
                UnlockRead();
            }
        }

        /// <summary>
        /// Performs faster value retrieval because values are specified as object arrays.
        /// </summary>
        /// <param name="nodeKey">The key of the desired node.</param>
        /// <param name="columnIndex">Index of the value to get.</param>
        /// <param name="value">(out) Retrieved value or null if the node does not exist, does not contain an item at the specified column index, or the value was not of the required type <typeparamref name="TValue"/>.</param>
        public override bool TryGetValue<TValue>(TKey nodeKey, uint columnIndex, out TValue value)
        {
            LockRead();
            try
            {
                if (this.ColumnCount <= columnIndex)
                    throw new System.ArgumentOutOfRangeException("columnIndex");
                Node node;
                if (TryGetNode(nodeKey, out node) && node.Values != null)
                {
                    object o = node.Values[(int)columnIndex];
                    if (o is TValue)
                    {
                        value = (TValue)o;
                        return true;
                    }
                }
                value = default(TValue);
                return false;
            }
            finally
            {
                UnlockRead();
            }
        }

        /// <summary>
        /// Performs faster row value retrieval because values are specified as object arrays.
        /// </summary>
        /// <param name="nodeKey">The key of the node in question.</param>
        /// <param name="values">(out) An array of values for the specified node or null if the specified node does not exist or does not contain any values.</param>
        public override bool TryGetValues(TKey nodeKey, out object[] values)
        {
            LockRead();
            try
            {
                Node node;
                if (TryGetNode(nodeKey, out node) && node.Values != null)
                {
                    // The node's own array is returned, not a copy, so a caller that writes into
                    // it changes the stored row without raising any event.
                    values = node.Values;
                    return true;
                }
                values = null;
                return false;
            }
            finally
            {
                UnlockRead();
            }
        }

        /// <summary>
        /// Performs faster element retrieval because a assumes that node values are specified as an object array.
        /// </summary>
        /// <param name="nodeKey">The key of the node to query.</param>
        /// <param name="columnIndex">Column index of the value to return.</param>
        /// <returns></returns>
        public override object GetValue(TKey nodeKey, uint columnIndex)
        {
            LockRead();
            try
            {
                if (this.ColumnCount <= columnIndex)
                    throw new System.ArgumentOutOfRangeException("columnIndex");
                Node node = GetNode(nodeKey);
                // A node whose values are null gives null for every valid column instead of
                // throwing.
                return node.Values == null ? null : node.Values[(int)columnIndex];
            }
            finally
            {
                UnlockRead();
            }
        }

        /// <summary>
        /// Performs faster row value retrieval because values are specified as object arrays.
        /// </summary>
        /// <param name="nodeKey">The key of the desired node.</param>
        public override object[] GetValues(TKey nodeKey)
        {
            LockRead();
            try
            {
                Node node = GetNode(nodeKey);
                // This is the stored array itself, possibly null. Callers must not modify it.
                return node.Values;
            }
            finally
            {
                UnlockRead();
            }
        }


    }
}
