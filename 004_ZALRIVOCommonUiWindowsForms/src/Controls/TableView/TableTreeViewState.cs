/*
 * Holds a snapshot of a tree view's selection, its expanded nodes, its scroll position and its
 * content size. The key collections are copied into arrays at construction, so later changes to
 * the source collections don't reach the snapshot. The scroll and size values can be set
 * afterwards. ExpandedNodeKeysInverted is stored alongside ExpandedNodeKeys unchanged.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
  public class TableTreeViewState<TKey>
  {
    public readonly TKey[] SelectedNodeKeys;

    public TKey PrimarySelectedNodeKey { get; private set; }

    public readonly bool ExpandedNodeKeysInverted;

    public readonly TKey[] ExpandedNodeKeys;

    public int ScrollPositionX { get; set; }

    public int ScrollPositionY { get; set; }

    public uint ContentWidth { get; set; }

    public uint ContentHeight { get; set; }

    public TableTreeViewState(IEnumerable<TKey> selectedNodeKeys, TKey primarySelectedNodeKey, IEnumerable<TKey> expandedNodeKeys, bool expandedNodeKeysInverted)
    {
      this.SelectedNodeKeys = selectedNodeKeys.ToArray();
      this.PrimarySelectedNodeKey = primarySelectedNodeKey;
      this.ExpandedNodeKeys = expandedNodeKeys.ToArray();
      this.ExpandedNodeKeysInverted = expandedNodeKeysInverted;
    }
  }
}
