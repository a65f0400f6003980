/*
 * Draws with a RenderContext on an off-screen 100×100 bitmap. The tests check that text is
 * measured in the font last set, and that clip rectangles, whether set, pushed or restored by a
 * pop, are shifted by the current offset.
 */
using System.Drawing;
using Xunit;

namespace ZALRIVO.Common.Ui.WindowsForms.Tests
{
    public class RenderContextTests
    {
        [Fact]
        public void TextIsMeasuredInTheFontSetOnTheContext()
        {
            using (var bitmap = new Bitmap(100, 100))
            using (var context = new RenderContext(Graphics.FromImage(bitmap), new ZALRIVO.Common.Ui.Rectangle(100, 100), true))
            using (var smallFont = new System.Drawing.Font(FontFamily.GenericSansSerif, 8))
            using (var largeFont = new System.Drawing.Font(FontFamily.GenericSansSerif, 24))
            {
                context.SetFont(new Font(smallFont));
                var smallSize = context.MeasureText("WWWW");
                context.SetFont(new Font(largeFont));
                var largeSize = context.MeasureText("WWWW");

                // The large font is three times the small one (24 against 8), so requiring more
                // than twice the width and height leaves room for rounding.
                Assert.True(largeSize.Width > 2 * smallSize.Width);
                Assert.True(largeSize.Height > 2 * smallSize.Height);
            }
        }

        [Fact]
        public void AClipSetOrRestoredByPopIsShiftedByTheOffsetLikeAPushedOne()
        {
            using (var bitmap = new Bitmap(100, 100))
            using (var context = new RenderContext(Graphics.FromImage(bitmap), new ZALRIVO.Common.Ui.Rectangle(100, 100), true))
            {
                // With offset (10, 20), a clip at (30, 40) lands at (30 − 10, 40 − 20) = (20, 20)
                // in Graphics coordinates, while its size stays 50×50.
                context.SetOffset(10, 20);
                context.SetClipRectangle(new ZALRIVO.Common.Ui.Rectangle(30, 40, 50, 50));
                Assert.Equal(new RectangleF(20, 20, 50, 50), context.Graphics.ClipBounds);

                context.PushClipRectangle(new ZALRIVO.Common.Ui.Rectangle(30, 40, 10, 10));
                Assert.Equal(new RectangleF(20, 20, 10, 10), context.Graphics.ClipBounds);
                // The pop must restore the earlier 50×50 clip, and the restored clip must keep the
                // same offset shift.
                context.PopClipRectangle();

                Assert.Equal(new RectangleF(20, 20, 50, 50), context.Graphics.ClipBounds);
            }
        }
    }
}
