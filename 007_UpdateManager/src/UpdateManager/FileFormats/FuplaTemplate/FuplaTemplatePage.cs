/*
 * Holds one template page as FuplaTemplateDescriptorFileFormatReader reads it from a page section,
 * before the reader adds it to its named group.
 */
using System;
using SharedLibrary.Tool;

namespace UpdateManager.FileFormats.FuplaTemplate
{
	public class FuplaTemplatePage
	{
		public string Name { get; set; }
		public string GroupName { get; set; }

		public string Comment { get; set; }
		public string FileName { get; set; }
		public string Dialog { get; set; }
		public string Type { get; set; }

		public string VersionString { get; set; }
		public VersionEx Version { get; set; }
	}
}
