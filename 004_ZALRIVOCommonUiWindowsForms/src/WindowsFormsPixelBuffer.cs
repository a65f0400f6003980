#region using
using System.Drawing;
using System.Drawing.Imaging;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Ui;

#endregion

namespace ZALRIVO.Common.Ui.WindowsForms
{
  /// <summary>
  /// Pixel buffer for Windows Forms.
  /// </summary>
  internal class WindowsFormsPixelBuffer : AbstractDisposable, IPixelBuffer
  {
    /// <summary>
    /// Gets the bitmap.
    /// </summary>
    /// <value>
    /// The bitmap.
    /// </value>
    public Bitmap Bitmap { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="WindowsFormsPixelBuffer"/> class.
    /// </summary>
    /// <param name="width">The width.</param>
    /// <param name="height">The height.</param>
    public WindowsFormsPixelBuffer(uint width, uint height)
    {
      // Throws when a size cast to int is zero or too large for the bitmap.
      Bitmap = new Bitmap((int)width, (int)height);
    }

    protected override void Dispose(bool disposing)
    {
      // Guarded so a second Dispose does nothing.
      if (Bitmap != null)
      {
        Bitmap.Dispose();
        Bitmap = null;
      }
    }

    /// <summary>
    /// Reads Bitmap directly, so it throws after Dispose.
    /// </summary>
    public uint Width
    {
      get { return (uint) Bitmap.Width; }
    }

    public uint Height
    {
      get { return (uint) Bitmap.Height; }
    }

    public IRenderContext BeginRendering()
    {
      // Passing true makes the context own the Graphics, which is disposed when EndRendering
      // disposes the context.
      return new RenderContext(Graphics.FromImage(Bitmap), new Rectangle(0, 0, (uint) Bitmap.Width, (uint) Bitmap.Height), true);
    }

    public void EndRendering(IRenderContext context)
    {
      // Accepts null so callers can end rendering unconditionally.
      if(context != null)
      {
        context.Dispose();
      }
    }
  }
}
