/*
 * Checks that clearing the selection of the product tree view does not ask its host to scroll.
 */
using System.Collections.Generic;
using UpdateManager.DataModel;
using Xunit;
using ZALRIVO.Common.Tables;

namespace UpdateManagerView_Forms.Tests
{
    public class ProductTableTreeViewTests
    {
        [Fact]
        public void UnselectingAProductRequestsNoScroll()
        {
            var tree = new TableTree(typeof(object));
            // The product node is added with the tree's null key as its parent.
            var product = tree.AddNode(tree.NullKey, new Product("file", "name", UpdateStatus.Update, "1.0", UpdateSeverity.Optional, "1"));
            using (var view = new ProductTableTreeView(null, nodeKey => false) { Model = tree })
            {
                view.Selection.Add(product);
                var requests = new List<System.Drawing.Rectangle>();
                // The handler is attached after the product is selected, so it records only the
                // requests raised by clearing the selection.
                view.ScrollToRectangleRequest += (rectangle, response) => requests.Add(rectangle);

                view.Selection.Clear();

                Assert.Empty(requests);
            }
        }
    }
}
