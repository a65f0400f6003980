/*
 * Locates a node by a depth and an index array, and gives access to the parent path.
 */
namespace ZALRIVO.Common.Tables
{
  public interface ICollectionPath
  {
    uint Depth { get; }
    uint[] Indices { get; }

    ICollectionPath GetParent();
  }
}
