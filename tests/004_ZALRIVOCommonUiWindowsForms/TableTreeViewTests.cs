/*
 * Builds a four-node tree (a with child a1, then b and c) and shows it in a TestTreeView.
 * TestTreeView records which rows its name column updates during a paint. Paint output and clicks
 * made with synthetic mouse events are checked for row order, expanding, checkbox toggles,
 * selection and reselection after a removal. A few tests use renderers and a selection on their
 * own, with no view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZALRIVO.Common.Tables;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers;

namespace ZALRIVO.Common.Ui.WindowsForms.Tests
{
    /// <summary>
    /// A TableTreeView in a shown form (run under Xvfb), driven through painting and mouse events.
    /// Rows are 20 pixels high; the name column holds a checkbox at its left edge.
    /// </summary>
    public class TableTreeViewTests : IDisposable
    {
        /// <summary>
        /// Every Name cell goes through UpdateNameCell, so the keys it records show which rows a
        /// paint drew and in what order.
        /// </summary>
        private class TestTreeView : TableTreeView<uint>
        {
            public readonly List<uint> PaintedKeys = new List<uint>();
            /// <summary>
            /// One renderer instance serves every row of the Name column. Its Checked and Toggled
            /// therefore reflect whichever cell it last handled.
            /// </summary>
            public readonly CellRendererCheckableText<uint> NameRenderer = new CellRendererCheckableText<uint> { CheckBoxVisible = true, Xpad = 2 };

            public TestTreeView()
            {
                DrawStyle.FixedNodeHeight = 20;
                ColumnSets.CreateSet(0).AddColumn("Name", 200, NameRenderer, UpdateNameCell);
            }

            /// <summary>
            /// Runs for each cell before it is drawn. It copies column 0 of the model into the
            /// renderer's text and logs the row key.
            /// </summary>
            private void UpdateNameCell(TableTreeViewColumn<uint> column, ICellRenderer cellRenderer, TableTreeViewNodeInfo<uint> nodeInfo, ITableModel<uint> model, uint nodeKey)
            {
                ((CellRendererCheckableText<uint>)cellRenderer).Text = (string)model.GetValue(nodeKey, 0);
                PaintedKeys.Add(nodeKey);
            }

            public List<uint> PaintRows()
            {
                PaintedKeys.Clear();
                using (var bitmap = new Bitmap(Width, Height))
                {
                    // DrawToBitmap forces a full paint without a screen update, which drives
                    // UpdateNameCell for the visible rows. Distinct keeps only the first
                    // occurrence of a key, so a row updated twice still appears once, at its first
                    // position.
                    DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, Width, Height));
                }
                Application.DoEvents();
                return PaintedKeys.Distinct().ToList();
            }

            /// <summary>
            /// Calls the protected mouse handlers directly with one left click. DoEvents then lets
            /// any messages the click posted run before the test asserts.
            /// </summary>
            public void ClickAt(int x, int y)
            {
                var args = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
                OnMouseDown(args);
                OnMouseUp(args);
                Application.DoEvents();
            }
        }

        private readonly TableTree tree = new TableTree(typeof(string));
        private readonly uint a, a1, b, c;
        private readonly Form form = new Form { Size = new System.Drawing.Size(400, 300) };
        private readonly TestTreeView view = new TestTreeView { Dock = DockStyle.Fill };

        public TableTreeViewTests()
        {
            // NullKey as parent makes a root node. Fully expanded, the rows are a, a1, b and c at
            // y = 0, 20, 40 and 60.
            a = tree.AddNode(tree.NullKey, "a");
            a1 = tree.AddNode(a, "a1");
            b = tree.AddNode(tree.NullKey, "b");
            c = tree.AddNode(tree.NullKey, "c");

            form.Controls.Add(view);
            view.Model = tree;
            // Showing the form gives the view a handle and a size before any paint or click.
            form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        [Fact]
        public void PaintsTheRowsOfTheModelInTreeOrder()
        {
            Assert.Equal(new[] { a, a1, b, c }, view.PaintRows());
            // A 20-pixel gap means b's row directly follows a1's.
            Assert.Equal(20, view.GetNodeRectangle(b).Y - view.GetNodeRectangle(a1).Y);
        }

        [Fact]
        public void ClickingTheExpanderOfACollapsedNodeShowsItsChildren()
        {
            // With collapsing allowed, a starts collapsed here, so a1 is not painted.
            view.NodesCanBeCollapsed = true;
            view.ShowGroupExpanders = true;
            Assert.Equal(new[] { a, b, c }, view.PaintRows());

            // Point (10, 10) is inside a's row, near the left edge, and the test expects it to
            // expand a.
            view.ClickAt(10, 10);

            Assert.True(view.IsNodeExpanded(a));
            Assert.Equal(new[] { a, a1, b, c }, view.PaintRows());
        }

        [Fact]
        public void ClickingTheCheckboxReportsTheToggleWithTheNodePath()
        {
            // As in the program's product tree: the click that selects a row also reaches its cell.
            view.ResetUserActionForUnselectedItems = false;
            view.PaintRows();
            var toggledKeys = new List<uint>();
            view.NameRenderer.Toggled += (sender, e) =>
            {
                uint nodeKey;
                // The renderer reports a node path. It is mapped back through the tree to check
                // that the toggle belongs to the clicked row.
                Assert.True(tree.GetNodeKey(new TableTreePath(e.NodePath), out nodeKey));
                toggledKeys.Add(nodeKey);
            };
            bool checkedBefore = view.NameRenderer.Checked;

            // With everything expanded, y = 50 falls in the third row (40 to 60), which is b. x =
            // 8 is inside the checkbox at the left.
            view.ClickAt(8, 50);

            Assert.Equal(new[] { b }, toggledKeys);
            Assert.NotEqual(checkedBefore, view.NameRenderer.Checked);
        }

        [Fact]
        public void ClickingARowSelectsItAndReportsTheChange()
        {
            view.PaintRows();
            var added = new List<uint>();
            // Added keys may arrive as null, which is treated as an empty list.
            view.Selection.Modified += (addedKeys, updatedKeys, removedKeys) => added.AddRange(addedKeys ?? Enumerable.Empty<uint>());

            // x = 100 is inside the 200-pixel Name column but clear of the checkbox, and y = 50 is
            // row b.
            view.ClickAt(100, 50);

            uint selected;
            Assert.True(view.Selection.GetPrimarySelection(out selected));
            Assert.Equal(b, selected);
            Assert.Equal(new[] { b }, added);
        }

        [Fact]
        public void ASelectionWithoutAModelTakesAKey()
        {
            using (var selection = new TableTreeViewSelection<uint>())
            {
                selection.Set(b);

                uint selected;
                Assert.True(selection.GetPrimarySelection(out selected));
                Assert.Equal(b, selected);
            }
        }

        [Fact]
        public void FindingInATextCellWithoutTextMatchesNothing()
        {
            var renderer = new CellRendererText();

            Assert.False(renderer.Find("a"));
        }

        [Fact]
        public void ADropdownEditorOpensWhenAnOptionIsNull()
        {
            // A null among the options must not stop the editor from opening.
            var renderer = new CellRendererDropdownText<string> { Mode = CellRendererMode.Editable, Options = new List<string> { "x", null } };

            using (var editor = renderer.StartEditing(new ZALRIVO.Common.Ui.Rectangle(100, 20)))
            {
                Assert.NotNull(editor);
            }
        }

        [Fact]
        public void AnEditingFinishedHandlerCanUnsubscribeItselfWhileTheOthersAreStillNotified()
        {
            var renderer = new CellRendererText();
            var notified = new List<string>();
            EventHandler<CellRendererEditingFinishedEventArgs> once = null;
            once = (sender, e) =>
            {
                notified.Add("once");
                // Removes itself while the event is being raised. The test expects the second
                // handler to run too, in subscription order.
                renderer.EditingFinished -= once;
            };
            renderer.EditingFinished += once;
            renderer.EditingFinished += (sender, e) => notified.Add("always");

            // The test expects ClearContent to raise EditingFinished.
            renderer.ClearContent();

            Assert.Equal(new[] { "once", "always" }, notified);
        }

        /// <summary>
        /// Removing b (index 2) selects the row after it, c. Removing c (index 3), the last row,
        /// selects the row before it, b.
        /// </summary>
        [Theory]
        [InlineData(2, 3)]
        [InlineData(3, 2)]
        public void RemovingTheSelectedRowSelectsItsNeighbour(int removedIndex, int expectedIndex)
        {
            var keys = new[] { a, a1, b, c };
            view.PaintRows();
            view.Selection.Set(keys[removedIndex]);

            tree.RemoveNode(keys[removedIndex]);
            // Lets the view process the removal before the selection is read.
            Application.DoEvents();

            uint selected;
            Assert.True(view.Selection.GetPrimarySelection(out selected));
            Assert.Equal(keys[expectedIndex], selected);
        }
    }
}
