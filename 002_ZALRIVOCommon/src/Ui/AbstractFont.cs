/*
 * Reference-counted font base: each holder calls Retain and later Release, and the Release that
 * brings the count to zero disposes the font.
 */
using System;

namespace ZALRIVO.Common.Ui
{
	public abstract class AbstractFont : AbstractDisposable
	{
        private uint retainCount = 0;
		/// <summary>
		/// With retain true the creator already holds one reference.
		/// </summary>
		protected AbstractFont( bool retain )
		{
			if ( retain )
				++retainCount;
		}

		public AbstractFont Retain ()
		{
			++retainCount;
            return this;
		}

		public void Release ()
		{
			--retainCount;
			if ( retainCount == 0 )
				Dispose();
		}

        public static bool Equals(AbstractFont font1, AbstractFont font2)
        {
            return (font1 != null) ? ((font2 != null) && (font1.Equals(font2))) : (font2 == null);
        }

        public abstract object NativeFont { get; }
	}
}
