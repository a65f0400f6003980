namespace ZALRIVO.Common.Ui.Layout {
	/// <summary>
	/// A section of a linear layout. A size request of -1 makes the section flexible: it grows into
	/// the space the fixed sections leave.
	/// </summary>
	public class LinearLayoutSection : ILayoutSection {
		private readonly int sizeRequest;

		public LinearLayoutSection(int sizeRequest, uint weight, uint maximumSize) {
			this.sizeRequest = sizeRequest;
			Weight = weight;
			MaximumSize = maximumSize;
		}

		public uint SizeRequest {
			get { return sizeRequest < 0 ? 0u : (uint)sizeRequest; }
		}

		public uint Weight { get; private set; }

		public uint MaximumSize { get; private set; }

		public LayoutFlags Flags {
			get { return sizeRequest < 0 ? LayoutFlags.Grow : LayoutFlags.None; }
		}
	}
}
