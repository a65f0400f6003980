/*
 * Immutable font request made of family name, size, and bold and italic flags, all set by a
 * constructor; the two-argument form makes both flags false.
 */
namespace ZALRIVO.Common.Ui
{
	public class FontDescription
	{
		public string FamilyName { get; private set; }
		public uint Size { get; private set; }
		public bool Bold { get; private set; }
		public bool Italic { get; private set; }

		public FontDescription( string familyName, uint size )
		{
			this.FamilyName = familyName;
			this.Size = size;
			
			this.Bold = this.Italic = false;
		}

		public FontDescription( string familyName, uint size, bool bold, bool italic )
		{
			this.FamilyName = familyName;
			this.Size = size;
			
			this.Bold = bold;
			this.Italic = italic;
		}
	}
}
