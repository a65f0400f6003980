/*
 * Wraps a System.Drawing image as AbstractImage and exposes its size and native object. The native
 * image is disposed on release only when the wrapper was created with autoDispose. Width and
 * Height read 0 after release.
 */
#region using
using System.Drawing;
using ZALRIVO.Common.Ui.Images;
#endregion
namespace ZALRIVO.Common.Ui.WindowsForms
{
  public class WindowsFormsImage : AbstractImage
  {
    private readonly bool autoDisposeNativeImage;

    private Image nativeImage;

    /// <summary>
    /// Returns true only on the call that releases the image; later calls find null and return
    /// false.
    /// </summary>
    protected override bool DisposeImage()
    {
      if(nativeImage != null)
      {
        if(this.autoDisposeNativeImage)
        {
          nativeImage.Dispose();
        }
        // The reference is cleared even for an image that is not owned, so NativeImage stops
        // exposing it.
        nativeImage = null;

        return true;
      }
      return false;
    }

    public override object NativeImage
    {
      get
      {
        return nativeImage;
      }
    }

    public override uint Width
    {
      get
      {
        if(nativeImage != null)
          return (uint)nativeImage.Width;
        return 0;
      }
    }

    public override uint Height
    {
      get
      {
        if(nativeImage != null)
          return (uint)nativeImage.Height;
        return 0;
      }
    }

    public WindowsFormsImage(Image image, bool autoDispose, bool retain = true)
            : base(retain)
    {
      this.autoDisposeNativeImage = autoDispose;
      this.nativeImage = image;
    }
  }
}
