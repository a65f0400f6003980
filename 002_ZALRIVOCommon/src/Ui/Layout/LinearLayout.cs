using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALRIVO.Common.Ui.Layout {
	public static class LinearLayout {
		/// <summary>
		/// Shares totalSize among the sections through LayoutHelpers.GetAbsoluteSizes. When the
		/// fixed sections do not fit, each section keeps its own request, so sizes is never null.
		/// No size exceeds its section's MaximumSize. layoutContext is not used; callers pass null.
		/// </summary>
		public static bool GetAbsoluteSizes(uint totalSize, List<LinearLayoutSection> sections, object layoutContext, out uint[] sizes) {
			bool result = LayoutHelpers.GetAbsoluteSizes(totalSize, sections, out sizes);
			if (!result) {
				sizes = sections.Select(section => section.SizeRequest).ToArray();
			}
			for (var i = 0; i < sizes.Length; ++i) {
				sizes[i] = Math.Min(sizes[i], sections[i].MaximumSize);
			}
			return result;
		}
	}
}
