/*
 * Base for images that wrap a native image object and share it through a retain count. Retain and
 * Release track holders, and the subclass's DisposeImage frees the native image when the count
 * reaches zero, or on disposal while NativeImage is non-null.
 */
using ZALRIVO.Common.Math2D;

using System;

namespace ZALRIVO.Common.Ui.Images
{
    public abstract class AbstractImage : AbstractExtendedDisposable, IImage
    {
        protected abstract bool DisposeImage();

        public abstract object NativeImage { get; }
        public abstract uint Width { get; }
        public abstract uint Height { get; }

        /// <summary>
        /// Starts at 1 when the constructor is given retain = true, otherwise at 0.
        /// </summary>
        private uint retainCount;

        #region IImage implementation

        public event EventHandler Changed;

        /// <summary>
        /// Returns true only for the retain that moves the count from 0 to 1.
        /// </summary>
        public bool Retain()
        {
            retainCount++;
            return retainCount == 1;
        }

        /// <summary>
        /// Frees the native image on the release that brings the count to 0, for example a second
        /// Release after construction with retain = true and one Retain.
        /// </summary>
        public bool Release()
        {
            retainCount--;
            if (retainCount == 0)
            {
                DisposeImage();
                return true;
            }
            return false;
        }

        #endregion

        protected AbstractImage(bool retain)
        {
            if (retain)
            {
                retainCount = 1;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && NativeImage != null)
            {
                DisposeImage();
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected void EmitChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }
    }
}
