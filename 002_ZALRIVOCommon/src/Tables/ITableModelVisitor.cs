namespace ZALRIVO.Common.Tables
{
  /// <summary>
  ///   Visitor for tables or trees.
  /// </summary>
  /// <typeparam name="TKey">
  ///   The node key type of the model.
  /// </typeparam>
  /// <remarks>
  ///   After <see cref="Visit"/> was called on the node,
  ///   only on of the following three alternatives happens:
  ///   
  ///   1) <see cref="Enter"/>, visit sub nodes (+ related events), <see cref="Leave"/>
  ///   2) No <see cref="Enter"/>/<see cref="Leave"/> at all
  ///   3) Sub nodes are skipped, but <see cref="Leave"/> is called anyways.
  /// </remarks>
  public interface ITableModelVisitor<TKey>
  {
    /// <summary>
    /// Return values of Visit and Enter decide which of the three alternatives follows.
    /// </summary>
    bool Visit(ITableModel<TKey> model, TKey nodeKey);
    bool Enter(ITableModel<TKey> model, TKey nodeKey);
    void Leave(ITableModel<TKey> model, TKey nodeKey);
  }
}
