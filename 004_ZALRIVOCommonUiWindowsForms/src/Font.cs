#region using
using System.Drawing;
#endregion

namespace ZALRIVO.Common.Ui.WindowsForms
{
  /// <summary>
  /// Windows Forms specific implementation of the 
  /// cross-plattform <see cref="AbstractFont"/> class.
  /// </summary>
  public class Font : AbstractFont
  {
    /// <summary>
    /// When true, the native font is disposed together with this wrapper.
    /// </summary>
    private readonly bool autoDispose;
    private System.Drawing.Font nativeFont;

    public override object NativeFont
    {
      get
      {
        return nativeFont;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Font"/> class.
    /// </summary>
    /// <param name="nativeFont">The native font.</param>
    /// <param name="autoDispose">if set to true then the native font is disposed together with
    /// this object.</param>
    public Font(System.Drawing.Font nativeFont, bool autoDispose = false, bool retain = true)
            : base(retain)
    {
      this.autoDispose = autoDispose;
      this.nativeFont = nativeFont;
    }

    protected override void Dispose(bool disposing)
    {
      // Only managed disposal releases the font; finalization leaves it untouched, and a borrowed
      // font is never disposed.
      if (disposing && autoDispose && nativeFont != null)
      {
        nativeFont.Dispose();
        nativeFont = null;
      }
    }
  }
}
