/*
 * Displays an object's members as an expandable tree with name, type and value columns. Setting
 * ReflectedObject walks the object with ReflectObjectTraversal, and a ReflectObjectVisitor turns
 * each member node into an Entry row of a table tree. That tree becomes the Model, and the
 * previous model is disposed. Changing BindingFlags rebuilds the tree by resetting
 * ReflectedObject. The three cell callbacks read the Entry stored in column 0 of each node and
 * print "<null>" for any missing part.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using ZALRIVO.Common.Traversal;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers;
using ZALRIVO.Common.Ui.WindowsForms.Diagnostics;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls
{
	public class ReflectedObjectContentsTreeView : TableTreeView<uint>
	{
		private object reflectedObject;

		public ReflectedObjectContentsTreeView()
		{
			// A single column set with id 0. All three columns read model column 0, where the
			// whole Entry is stored.
			TableTreeViewColumnSet<uint> columns = ColumnSets.CreateSet(0);
			TableTreeViewColumn<uint> column = columns.AddColumn("name", "Name", 0, new CellRendererText(), UpdateMemberNameCell);
			column.Weight = 1;
			column.Flags = column.Flags | TreeListViewColumnFlags.Resizeable;

			column = columns.AddColumn("type", "Type", 0, new CellRendererText(), UpdateMemberTypeCell);
			column.Weight = 1;
			column.Flags = column.Flags | TreeListViewColumnFlags.Resizeable;

			columns.AddColumn("value", "Value", 0, new CellRendererText(), UpdateMemberValueCell).Weight = 3;

			ShowGroupExpanders = true;
			NodesCanBeCollapsed = true;

			// Only one row can be selected, and individual cells cannot be selected.
			Selection.Mode = TableView.SelectionMode.Single;
			ColumnSelection.Mode = TableTreeViewCellSelectionMode.None;
		}

		public System.Reflection.BindingFlags BindingFlags
		{
			get { return bindingFlags; }
			set
			{
				if (value != bindingFlags)
				{
					bindingFlags = value;

					// Setting null first makes the setter's change check pass for the same object,
					// so it is traversed again with the new flags; the null step also disposes the
					// old model.
					object objectToInspect = ReflectedObject;
					ReflectedObject = null;
					ReflectedObject = objectToInspect;
				}
			}
		}
		private System.Reflection.BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance;

		public object ReflectedObject
		{
			get { return reflectedObject; }
			set
			{
				// For object operands, != compares references, so assigning the same instance
				// again rebuilds nothing.
				if (value != reflectedObject)
				{
					// The old model is kept so it is disposed only after Model points at its
					// replacement.
					Tables.ITableTree<uint> oldModel = Model;

					reflectedObject = value;
					if (reflectedObject != null)
					{
						// The type comes from the runtime value, so a null member has no type and
						// its Type column shows "<null>".
						var visitor = new ReflectObjectVisitor<Entry>((name, nodeValue) => new Entry(name, nodeValue != null ? nodeValue.GetType() : null, nodeValue));

						var traversal = new ReflectObjectTraversal
							{
								BindingFlags = bindingFlags
							};
						// The traversal uses the view's current bindingFlags, so members outside
						// those flags are not listed.
						traversal.Traverse(reflectedObject, visitor);

						Model = visitor.ReflectionTree;
					}
					else
					{
						Model = null;
					}

					if (oldModel != null)
						oldModel.Dispose();
				}
			}
		}

		private void UpdateMemberNameCell(TableTreeViewColumn<uint> column, ICellRenderer cellRenderer, TableTreeViewNodeInfo<uint> nodeInfo, Tables.ITableModel<uint> model, uint nodeKey)
		{
			var cell = (CellRendererText) cellRenderer;
			var value = (Entry) model.GetValue(nodeKey, 0);
			cell.Text = value.Name ?? "<null>";
		}

		private void UpdateMemberTypeCell(TableTreeViewColumn<uint> column, ICellRenderer cellRenderer, TableTreeViewNodeInfo<uint> nodeInfo, Tables.ITableModel<uint> model, uint nodeKey)
		{
			var cell = (CellRendererText) cellRenderer;
			var value = (Entry) model.GetValue(nodeKey, 0);
			// Shows the short type name, for example "String" rather than "System.String".
			cell.Text = value.Type != null ? value.Type.Name : "<null>";
		}

		private void UpdateMemberValueCell(TableTreeViewColumn<uint> column, ICellRenderer cellRenderer, TableTreeViewNodeInfo<uint> nodeInfo, Tables.ITableModel<uint> model, uint nodeKey)
		{
			var cell = (CellRendererText) cellRenderer;
			var value = (Entry) model.GetValue(nodeKey, 0);
			// Values are shown through ToString, so the text depends on each type's override.
			cell.Text = value.Value != null ? value.Value.ToString() : "<null>";
		}


		/// <summary>
		/// Immutable row data stored whole in model column 0.
		/// </summary>
		private class Entry
		{
			public readonly string Name;
			public readonly System.Type Type;
			public readonly object Value;

			public Entry(string name, System.Type type, object value)
			{
				Name = name;
				Type = type;
				Value = value;
			}
		}
	}
}
