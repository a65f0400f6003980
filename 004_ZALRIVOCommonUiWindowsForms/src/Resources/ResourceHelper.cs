using System;
using System.Drawing;
using System.IO;

namespace ZALRIVO.Common.Ui.WindowsForms.Resources
{
  public static class ResourceHelper
  {
    /// <summary>
    /// Loads an image embedded in the type's assembly, found as in
    /// ZALRIVO.Common.Resources.ResourceHelper.OpenStream; null when there is no such resource.
    /// The image is copied, so it does not depend on the resource stream.
    /// </summary>
    public static Image LoadImageResource(Type type, string resourceName)
    {
      using (Stream stream = ZALRIVO.Common.Resources.ResourceHelper.OpenStream(type, resourceName))
      {
        if (stream == null)
        {
          return null;
        }

        using (Image image = Image.FromStream(stream))
        {
          return new Bitmap(image);
        }
      }
    }
  }
}
