namespace ZALRIVO.Common.Tables
{
       /// <summary>
    /// Provides functionality common to all ITableModelVisitors.
    /// </summary>
    public abstract class AbstractTableModelVisitor<TKey,TModel> :ITableModelVisitor<TKey>
        where TModel : class, ITableModel<TKey>
    {
        /// <summary>
        /// Processes the node specified by the key <paramref name="nodeKey"/>. This function is called once when a node is enumerated in pre-order. If it returns false, the visitor will move on to the node's parent.
        /// If this method returns false, subsequent calls to <see cref="LeaveInternal"/> for this node will not be made.
        /// </summary>
        /// <param name="model">The model being visited.</param>
        /// <param name="nodeKey">The key of the node being visited.</param>
        protected abstract bool VisitInternal(TModel model, TKey nodeKey);

        /// <summary>
        /// Called before a node is visited to determine whether the node should be entered, and whether its child nodes should be enumerated in prefix order.
        /// </summary>
        /// <param name="model">The model being visited.</param>
        /// <param name="nodeKey">The key of the node about to be visited.</param>
        protected abstract bool EnterInternal(TModel model, TKey nodeKey);

        /// <summary>
        /// Called by the visitor after the node has been visited and after all child nodes are visited to confirm that the visitor should leave the node.
        /// </summary>
        protected abstract void LeaveInternal(TModel model, TKey nodeKey);
        #region ITableModelVisitor<TKey> Members

        /// <summary>
        /// Processes the node specified by the key <paramref name="nodeKey"/>. This function is called once when a node is enumerated in pre-order. If it returns false, the visitor will move on to the node's parent.
        /// If this method returns false, subsequent calls to <see cref="LeaveInternal"/> for this node will not be made.
        /// </summary>
        /// <param name="model">The model being visited.</param>
        /// <param name="nodeKey">The key of the node about to be visited.</param>
        public bool Visit(ITableModel<TKey> model, TKey nodeKey)
        {
            // If the model is not a TModel, the call returns false without calling VisitInternal,
            // so a mismatched model is treated as "do not visit".
            var tm = model as TModel;
            return tm != null && VisitInternal(tm, nodeKey);
        }

        /// <summary>
        /// Called before a node is visited to determine whether the node should be entered, and whether its child nodes should be enumerated in prefix order.
        /// </summary>
        /// <param name="model">The model being visited.</param>
        /// <param name="nodeKey">The key of the node about to be visited.</param>
        public bool Enter(ITableModel<TKey> model, TKey nodeKey)
        {
            // A mismatched model gives false, which means the node is neither entered nor are its
            // children enumerated.
            var tm = model as TModel;
            return tm != null && EnterInternal(tm, nodeKey);
        }

        /// <summary>
        /// Called by the visitor after the node has been visited and after all child nodes are visited to confirm that the visitor should leave the node.
        /// </summary>
        public void Leave(ITableModel<TKey> model, TKey nodeKey)
        {
            // For a mismatched model, Leave does nothing rather than throwing.
            var tm = model as TModel;
            if (tm != null)
                LeaveInternal(tm, nodeKey);
        }

        #endregion ITableModelVisitor<TKey> Members
    }
}
