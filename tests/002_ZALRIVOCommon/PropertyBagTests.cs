/*
 * Checks that a dotted path reaches a value nested in a child descriptor group, and that the value
 * set there reads back.
 */
using ZALRIVO.Common.PropertyBags;
using ZALRIVO.Common.PropertyBags.Handlers;
using Xunit;

namespace ZALRIVO.Common.Tests
{
    public class PropertyBagTests
    {
        [Fact]
        public void NestedValueWithAHandlerIsStoredInItsGroup()
        {
            var widthDescriptor = new PropertyDescriptor(typeof(int), PropertyFlags.None, 0) { ValueHandler = UncheckedPropertyValueHandler.Instance };
            var groupDescriptor = new PropertyBagDescriptor();
            groupDescriptor.Add("width", widthDescriptor);
            var rootDescriptor = new PropertyBagDescriptor();
            rootDescriptor.Add("ui", groupDescriptor);
            var bag = new PropertyBag(rootDescriptor);

            // "ui" names the group added to the root descriptor and "width" its member, so the
            // path walks one level down; the test expects SetValue to return null when the value
            // is stored.
            Assert.Null(bag.SetValue("ui.width", 5));

            Assert.Equal(5, bag.GetValue("ui.width", 0));
        }
    }
}
