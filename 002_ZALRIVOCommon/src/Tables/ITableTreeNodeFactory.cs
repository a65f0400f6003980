namespace ZALRIVO.Common.Tables
{
  /// <summary>
  ///   Specification interface for a table tree node factory.
  /// </summary>
  /// <typeparam name="TNode">
  ///   The type of the node created.
  /// </typeparam>
  /// <typeparam name="TKey">
  ///   The node key type of the hosting <see cref="ITableModel{TKey}"/>.
  /// </typeparam>
  /// <typeparam name="TData">
  ///   The input data type to the node factory methods.
  /// </typeparam>
  public interface ITableTreeNodeFactory<out TNode, in TKey, in TData>
  {
    /// <summary>
    ///   Creates a tree node based solely on a parent node key.
    /// </summary>
    /// <param name="parentNodeKey">
    ///   The node key of the parent node, meaning the node is created as a
    ///   (possibly indirect) sub node of the hosting tree model.
    ///   Is <see cref="ITableModel{TKey}.NullKey"/> if the node is a root node
    ///   (not necessarily the first one).
    /// </param>
    TNode Create(TKey parentNodeKey);

    /// <summary>
    ///   Creates a tree node based on a parent node key and additional construction data.
    /// </summary>
    /// <param name="parentNodeKey">
    ///   The node key of the parent node, meaning the node is created as a
    ///   (possibly indirect) sub node of the hosting tree model.
    ///   Is <see cref="ITableModel{TKey}.NullKey"/> if the node is a root node
    ///   (not necessarily the first one).
    /// </param>
    /// <param name="data">
    ///   Data required to construct the node, for example parameters
    ///   to the constructor of <typeparamref name="TNode"/>.
    /// </param>
    TNode Create(TKey parentNodeKey, TData data);
  }
}
