/*
 * Checks the rectangle, text placement and linear layout helpers against fixed inputs, each theory
 * row being one case traced by hand. Intersection and containment treat the right and bottom edges
 * as outside. The layout splits whatever the fixed sections leave among the flexible ones.
 */
using System.Collections.Generic;
using ZALRIVO.Common.Ui;
using ZALRIVO.Common.Ui.Layout;
using Xunit;

namespace ZALRIVO.Common.Tests
{
    public class GeometryTests
    {
        [Theory]
        [InlineData(5, 5, 10, 10, "5,5 5x5")]      // overlap in the corner
        [InlineData(2, 2, 3, 3, "2,2 3x3")]        // inside
        [InlineData(10, 0, 5, 5, null)]            // touches the right edge only
        [InlineData(-20, -20, 5, 5, null)]         // apart
        public void IntersectionIsTheOverlapOrNull(int x, int y, uint width, uint height, string expected)
        {
            var rectangle = new Rectangle(0, 0, 10, 10);

            // For the row 5,5 10x10 the overlap runs from 5 to the edges at 10, so it is 5x5 at
            // 5,5; at x=10 the second rectangle only touches the edge, which gives null.
            var intersection = rectangle.GetIntersection(new Rectangle(x, y, width, height));

            Assert.Equal(expected, intersection == null ? null : intersection.ToString());
            // The mutable type's IntersectsWith must agree with GetIntersection, so both types
            // treat touching edges the same way.
            Assert.Equal(expected != null, new MutableRectangle(x, y, width, height).IntersectsWith(rectangle));
        }

        [Theory]
        [InlineData(9, 9, true)]
        [InlineData(10, 5, false)]
        [InlineData(-1, 5, false)]
        public void ContainsExcludesTheRightAndBottomEdges(int x, int y, bool expected)
        {
            // The point 10,5 lies on the right edge of a rectangle 10 wide at 0 and counts as
            // outside; 9,9 is the last point inside.
            Assert.Equal(expected, new Rectangle(0, 0, 10, 10).Contains(x, y));
        }

        [Fact]
        public void RectanglesWithTheSameBoundsAreEqual()
        {
            // Equality compares bounds, not the type a rectangle was built from.
            Assert.Equal(new Rectangle(1, 2, 3, 4), new Rectangle(new MutableRectangle(1, 2, 3, 4)));
            Assert.NotEqual(Rectangle.Empty, new Rectangle(1, 1));
        }

        [Theory]
        [InlineData(HorizontalTextPosition.Left, VerticalTextPosition.Top, 0, 0, 10.0, 20.0)]
        [InlineData(HorizontalTextPosition.Left, VerticalTextPosition.Top, 2, 3, 12.0, 23.0)]
        [InlineData(HorizontalTextPosition.Center, VerticalTextPosition.Center, 2, 3, 50.0, 35.0)]
        [InlineData(HorizontalTextPosition.Right, VerticalTextPosition.Bottom, 2, 3, 88.0, 47.0)]
        public void TextPositionPlacesContentInsideTheDestination(HorizontalTextPosition horizontal, VerticalTextPosition vertical,
            double xPadding, double yPadding, double expectedX, double expectedY)
        {
            var destination = new Rectangle(10, 20, 100, 50);
            var content = new Rectangle(20, 20);
            double x, y;

            // The content is 20x20 and the destination is 100x50 at 10,20. Centred gives x = 10 +
            // (100-20)/2 = 50 and y = 20 + (50-20)/2 = 35, whatever the padding. Right and bottom
            // subtract the padding: 10+100-20-2 = 88 and 20+50-20-3 = 47. Left and top add it,
            // giving 12 and 23.
            new TextPosition(horizontal, vertical).GetPosition(destination, content, xPadding, yPadding, out x, out y);

            Assert.Equal(expectedX, x);
            Assert.Equal(expectedY, y);
        }

        [Theory]
        [InlineData(100u, new[] { 20, -1, 30 }, new uint[] { 20, 50, 30 })]   // the flexible section takes the rest
        [InlineData(101u, new[] { -1, -1 }, new uint[] { 50, 51 })]           // the last flexible one takes the remainder
        [InlineData(40u, new[] { 20, -1, 30 }, new uint[] { 20, 0, 30 })]     // too small: every section keeps its request
        public void LinearLayoutSharesTheSpaceLeftByFixedSections(uint total, int[] requests, uint[] expected)
        {
            var sections = new List<LinearLayoutSection>();
            foreach (var request in requests)
            {
                sections.Add(new LinearLayoutSection(request, 0, uint.MaxValue));
            }
            uint[] sizes;

            // A request of -1 marks a flexible section. With 100, the fixed 20 and 30 leave 50.
            // With 101 over two flexible sections, the split is 50 and, for the last, 51. With 40
            // the fixed sections already need 50, so the flexible one gets 0 and the sizes add up
            // to more than the total.
            LinearLayout.GetAbsoluteSizes(total, sections, null, out sizes);

            Assert.Equal(expected, sizes);
        }
    }
}
