/*
 * Checks that a tuple holding two equal DateTime values shows in the reflection tree view as two
 * root items. Each item is expanded to the same nonzero number of child members, so equal values
 * are not merged into one.
 */
using System;
using System.Linq;
using Xunit;
using ZALRIVO.Common.Ui.WindowsForms.Controls;

namespace ZALRIVO.Common.Ui.WindowsForms.Tests
{
    public class DiagnosticsTests
    {
        [Fact]
        public void EqualValuesInTheInspectedObjectAreEachListedWithTheirMembers()
        {
            var date = new DateTime(2020, 1, 2, 3, 4, 5);
            using (var view = new ReflectedObjectContentsTreeView())
            {
                view.ReflectedObject = Tuple.Create(date, date);

                var model = view.Model;
                var items = model.EnumerateKeys(model.NullKey).ToList();
                Assert.Equal(2, items.Count);
                Assert.NotEqual(0u, model.GetChildCount(items[0]));
                Assert.Equal(model.GetChildCount(items[0]), model.GetChildCount(items[1]));
            }
        }
    }
}
