/*
 * Holds the metadata read for a PG5 project file: product ID, version data, languages, project
 * settings, dependencies and a private list of CPU entries. Other code fills the public properties
 * and sets the rest through SetProductId and AddCpuInfo. ParseDirectory passes the directory to
 * the base class's generic ParseDirectory and returns its array of infos. Validate accepts every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedLibrary.IO;
using SharedLibrary.Tool;
using UpdateManager.FileFormats.Common;
using UpdateManager.Logging;

namespace UpdateManager.FileFormats.Pg5Project
{
	public class Pg5ProjectFileInfo : AbstractFileInfo
	{
		// ------------------------------------------------------------------------

		private string productId;
		
		/// <summary>
		/// ProductId has no setter, so SetProductId is the only way to assign it. Until then it is
		/// null.
		/// </summary>
		public override string ProductId
		{
			get { return this.productId; }
		}

		public void SetProductId(string productId)
		{
			this.productId = productId;
		}

		// ------------------------------------------------------------------------

		public string VersionString { get; set; }
		public VersionEx Version { get; set; }
		public DevelopmentStatus DevelopmentStatus { get; set; }

		public string InstallationDirectory { get; set; }

		public Dictionary<string, LanguageEntry> Languages { get; set; }
		public LanguageEntry DefaultLanguageEntry
		{
			// Returns null when Languages is null. Otherwise it returns the first entry's value,
			// so an empty dictionary makes First throw InvalidOperationException.
			get { return this.Languages != null ? this.Languages.First().Value : null; }
		}

		// ------------------------------------------------------------------------

		public uint FileRevision { get; set; }
		public string Pg5VersionString { get; set; }
		
		public string UserName { get; set; }
		public string DownloadAllOptions { get; set; }
		public string LastActiveCpuPath { get; set; }
		public string BackupsDirectory { get; set; }
		public string BackupOptions { get; set; }
		public string RestoreDirectory { get; set; }

		// ------------------------------------------------------------------------

		public List<ApplicationDependency> ApplicationDependencies { get; set; }
		public List<LibraryDependency> LibraryDependencies { get; set; }

		// ------------------------------------------------------------------------

		private readonly List<Pg5ProjectFileCpuInfo> cpuInfos = new List<Pg5ProjectFileCpuInfo>();

		// ------------------------------------------------------------------------

		public Pg5ProjectFileInfo(UriInfo fileUriInfo)
			: base(fileUriInfo)
		{
		}

		public static Pg5ProjectFileInfo[] ParseDirectory(UriInfo directory)
		{
			return ParseDirectory<Pg5ProjectFileInfo>(directory);
		}

		// ------------------------------------------------------------------------

		public void AddCpuInfo(Pg5ProjectFileCpuInfo cpuInfo)
		{
			// Entries are appended in call order. The list is created once with the object and
			// never replaced.
			this.cpuInfos.Add(cpuInfo);
		}

		// ------------------------------------------------------------------------

		public override bool Validate(ILogger logger)
		{
			return true;
		}
	}
}
