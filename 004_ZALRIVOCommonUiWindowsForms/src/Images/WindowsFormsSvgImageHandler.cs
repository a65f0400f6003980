using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using ZALRIVO.Common.Logging;
using ZALRIVO.Common.Ui.Images;

namespace ZALRIVO.Common.Ui.WindowsForms.Images
{
    internal partial class WindowsFormsSvgImageHandler : IImageHandler
    {

        #region IImageHandler Members

        /// <summary>
        /// This handler can only load images, never create blank ones.
        /// </summary>
        public bool CanCreate { get { return false; } }
        public bool CanLoad { get { return true; } }

	    #endregion
    }
}
