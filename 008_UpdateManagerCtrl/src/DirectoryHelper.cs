/*
 * Resolves and caches the folders the update manager works with: the toolset's installation
 * folder, the folders a library in that folder reports, and folders kept as entries in an XML
 * location store. The installation folder is found once, either from registry candidates or by
 * raising OnMessageInstallationDirectoryRequest so a handler can ask the user. Every other toolset
 * folder depends on it and yields null while it is unresolved. Those folders load a DLL from the
 * installation folder by reflection and call a named static method, falling back to a path under
 * Pg5CommonDirectory or a user folder when the method is absent. Store-backed folders go through
 * GetFileLocation, missing entries are inserted with defaults, and once a value is non-null it is
 * kept in its static field for the rest of the process.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using SharedLibrary.Tool;
using SharedLibrary.IO;

namespace UpdateManagerCtrl
{
	public static class DirectoryHelper
	{
		#region Directory	
		/// <summary>
		/// Shared location store, created lazily by GetFileLocation; several methods below read
		/// this field directly, so they rely on GetFileLocation having run first.
		/// </summary>
		public static FileLocation _fileLocation;

		/// <summary>
		/// Base folder and relative path of the store file, passed together to the FileLocation
		/// constructor; the path is relative to the current user's Documents folder.
		/// </summary>
		public static readonly FileLocation.Location DatabaseLocationBase = FileLocation.Location.CurrentUserDocuments;
		public static Uri DatabaseLocationUri = new Uri("ZALRIVO\\PG5 Update Manager\\Database\\FileLocation.xml", UriKind.Relative);

		/// <summary>
		/// Returns the single FileLocation instance, creating it on the first call. Throws a plain
		/// Exception once the controller reports the application has exited. The check runs on
		/// every call, even when the instance already exists, so nothing is handed out during
		/// shutdown.
		/// </summary>
		public static FileLocation GetFileLocation(MainCtrl mainController)
		{
			if (mainController.IsApplicationExited)
			{
				throw new Exception();
			}
			if (_fileLocation == null)
			{
				_fileLocation = new FileLocation(DatabaseLocationBase, DatabaseLocationUri);
			}
			return _fileLocation;
		}

		// Pg5 installation directory
		public static UriInfo _pg5InstallationDirectory;
		/// <summary>
		/// Set to true on the first read of Pg5InstallationDirectory, before resolution starts, so
		/// the registry lookup and any prompt happen at most once; a null outcome stays null for
		/// later reads.
		/// </summary>
		public static bool Pg5InstallationDirectoryIsDefine;

		/// <summary>
		/// Raised when the registry yields zero or several valid candidates; with no subscriber the
		/// installation folder stays null.
		/// </summary>
		public static event InstallationDirectoryRequestEventHandler OnMessageInstallationDirectoryRequest;

		/// <summary>
		/// Carries the request to the handler and its answer back: the handler sets DirectoryResult
		/// and DialogResult on this same object, and the getter reads them after the event returns.
		/// </summary>
		public class InstallationDirectoryRequestEventArgs : EventArgs
		{
			public string InitialDirectory;
			/// <summary>
			/// Registry candidates that already passed the validation check, with Distinct applied;
			/// the list may be empty.
			/// </summary>
			public readonly List<UriInfo> DirectoryCandidats;

			public UriInfo DirectoryResult;
			public DialogResult DialogResult;
			/// <summary>
			/// The same check the getter applies to the answer, given so a handler can verify a
			/// chosen folder before returning it.
			/// </summary>
			public Func<UriInfo, bool> DirectoryValidation;

			public InstallationDirectoryRequestEventArgs(string initialDirectory, List<UriInfo> directoryCandidats, Func<UriInfo, bool> directoryValidation)
			{
				DirectoryValidation = directoryValidation;
				InitialDirectory = initialDirectory;
				// Starts as None, so a handler that never sets it is not treated as a cancel; only
				// the validity of DirectoryResult then decides.
				DialogResult = DialogResult.None;
				DirectoryCandidats = directoryCandidats;
			}
		}
		public delegate void InstallationDirectoryRequestEventHandler(InstallationDirectoryRequestEventArgs args);


		/// <summary>
		/// Resolves the installation folder on first read. Example: if the registry lists one valid
		/// folder, it is taken without raising the event; with two, the event fires and the
		/// handler's DirectoryResult is used if it passes the check.
		/// </summary>
		public static UriInfo Pg5InstallationDirectory
		{
			get
			{
				if (!Pg5InstallationDirectoryIsDefine)
				{
					// Pg5 directory not define
					Pg5InstallationDirectoryIsDefine = true;


					// The process current directory is offered as the starting folder for a
					// chooser.
					var initDirectory = System.IO.Directory.GetCurrentDirectory();
					// The lazy registry iterator is enumerated here by ToList; only folders
					// holding both required DLLs survive the Where filter.
					var args = new InstallationDirectoryRequestEventArgs(initDirectory, GetPg5InstallationDirectoryFromRegitry().Distinct().Where(CheckPg5InstallationDirectoryFromRegitry).ToList(), CheckPg5InstallationDirectoryFromRegitry);

					if (args.DirectoryCandidats.Count == 1)
					{
						_pg5InstallationDirectory = args.DirectoryCandidats[0];
					}
					else
					{
						if (OnMessageInstallationDirectoryRequest == null)
						{
							return null;
						}
						OnMessageInstallationDirectoryRequest(args);
						// A cancelled dialog or a result failing the check ends in null, and
						// because the flag is already set, later reads also return null.
						if (args.DialogResult == DialogResult.Cancel || !CheckPg5InstallationDirectoryFromRegitry(args.DirectoryResult))
						{
							return null;
						}

						if (!CheckPg5InstallationDirectoryFromRegitry(args.DirectoryResult))
						{
							throw new ApplicationException("The PG5 Directory result has to be a directory");
						}
						
						_pg5InstallationDirectory = args.DirectoryResult;
					}
				}
				return _pg5InstallationDirectory;
			}
		}

        /// <summary>
        /// Lazily yields one folder for each version subkey under either registry key. A subkey is
        /// skipped when its name is not a dot-separated version, when it has no Global subkey, when
        /// AppsDir is absent, or when the value cannot be made into a directory UriInfo. The same
        /// folder can appear under both keys, and the caller removes duplicates with Distinct.
        /// </summary>
        private static IEnumerable<UriInfo> GetPg5InstallationDirectoryFromRegitry()
        {
            var registryPaths = new string[] {
                @"SOFTWARE\LANVEREX-Calvirel\PG5",
                @"SOFTWARE\ZALRIVO\PG5"
            };
            for (int i = 0; i < registryPaths.Length; i++)
            {
                // Opened read-only under HKEY_LOCAL_MACHINE; a missing key just moves on to the
                // next path.
                var hklm = Registry.LocalMachine.OpenSubKey(registryPaths[i]);
                if (hklm != null)
                {
                    var strVersion = hklm.GetSubKeyNames();
                    for (int j = 0; j < strVersion.Length; j++)
                    {
                        VersionEx versionEx;
                        var keyCurrentVersion = strVersion[j];
                        // Only subkey names that VersionEx parses with '.' as separator, such as
                        // 5.2.100, are used; the parsed value itself is not kept.
                        if (!VersionEx.TryParse(keyCurrentVersion, '.', out versionEx))
                        {
                            continue;
                        }

                        var globalKey = hklm.OpenSubKey(keyCurrentVersion).OpenSubKey("Global");

                        if (globalKey == null)
                        {
                            continue;
                        }
                        var pathNotValidated = (string)globalKey.GetValue("AppsDir");
                        if (pathNotValidated == null)
                        {
                            continue;
                        }
                        UriInfo directory;

                        try
                        {
                            // AppsDir is turned into a file-scheme directory UriInfo; any
                            // exception from a malformed value drops only this entry.
                            directory = new UriInfo(UriInfo.SetAsDirectory(pathNotValidated, UriInfo.Scheme.File));
                        }
                        catch
                        {
                            continue;
                        }

                        yield return directory;
                    }
                }
            }
        }

		/// <summary>
		/// A folder counts as valid only if it is non-null, exists, is a directory, and holds both
		/// marker DLLs. It filters the registry candidates and checks the handler's answer.
		/// </summary>
		private static bool CheckPg5InstallationDirectoryFromRegitry(UriInfo path)
		{
			return path != null && path.Exists && path.IsDirectory && (path + "LanverexLib52.dll").Exists && (path + "Spglib52.dll").Exists;
		}

		// Pg5 user common documents
		private static UriInfo _pg5CommonDirectory;

		/// <summary>
		/// Asks the library in the installation folder for its common documents folder. When that
		/// static method is absent, a fixed folder under the user's Documents is used instead. A
		/// load failure is rethrown with the DLL name and the original exception inside. Returns
		/// null, without caching, while the installation folder is unresolved.
		/// </summary>
		public static UriInfo Pg5CommonDirectory
		{
			get
			{
				if (_pg5CommonDirectory == null && Pg5InstallationDirectory != null)
				{
					Assembly assembly;
					try
					{
						assembly = Assembly.LoadFile((Pg5InstallationDirectory + "LanverexLib52.dll").FullName);
					}
					catch (Exception innerException)
					{
						throw new Exception("File LanverexLib52.dll not valid", innerException);
					}
					// Invoke with a null target and no arguments calls the method as a
					// parameterless static, and its string result becomes a directory UriInfo.
					var getCommonDocumentDirectory = assembly.GetType("ElveRo.PG5.LanverexLib").GetMethod("GetCommonDocumentsDir");
					if (getCommonDocumentDirectory == null)
					{
						_pg5CommonDirectory = FileLocation.GetAbsoluteUri(FileLocation.Location.CurrentUserDocuments, new Uri("Lanverex-Calvirel\\PG5_21\\", UriKind.Relative));
					}
					else
					{
						_pg5CommonDirectory = new UriInfo(UriInfo.SetAsDirectory((string)getCommonDocumentDirectory.Invoke(null, null), UriInfo.Scheme.File));
					}
				}
				return _pg5CommonDirectory;
			}
		}

		private static UriInfo _pg5CommonLocalDirectory;

		/// <summary>
		/// Same reflection pattern; the fallback appends LocalDir\ to Pg5CommonDirectory, which may
		/// load the DLL again if that property is not yet cached.
		/// </summary>
		public static UriInfo Pg5CommonLocalDirectory
		{
			get
			{
				if (_pg5CommonLocalDirectory == null && Pg5InstallationDirectory != null)
				{
					Assembly assembly;
					try
					{
						assembly = Assembly.LoadFile(System.IO.Path.Combine(Pg5InstallationDirectory.FullName, "LanverexLib52.dll"));
					}
					catch (Exception innerException)
					{
						throw new Exception("File LanverexLib52.dll not valid", innerException);
					}
					var getCommonDocumentDirectory = assembly.GetType("ElveRo.PG5.LanverexLib").GetMethod("GetLanverexPG5LocalDirectory");
					if (getCommonDocumentDirectory == null)
					{
						_pg5CommonLocalDirectory = Pg5CommonDirectory + "LocalDir\\";
					}
					else
					{
						_pg5CommonLocalDirectory = new UriInfo(UriInfo.SetAsDirectory((string)getCommonDocumentDirectory.Invoke(null, null), UriInfo.Scheme.File));
					}
				}
				return _pg5CommonLocalDirectory;
			}
		}


		private static UriInfo _libraryDirectory;

		/// <summary>
		/// Loads Saialib52.dll rather than the DLL the other getters use, then looks up the same
		/// type name and a library-folder method; the fallback is Libs\ under Pg5CommonDirectory.
		/// </summary>
		public static UriInfo LibraryDirectory
		{
			get
			{
				if (_libraryDirectory == null && Pg5InstallationDirectory != null)
				{
					Assembly assembly;
					try
					{
						assembly = Assembly.LoadFile(System.IO.Path.Combine(Pg5InstallationDirectory.FullName, "Saialib52.dll"));
					}
					catch (Exception innerException)
					{
						throw new Exception("File LanverexLib52.dll not valid", innerException);
					}
					var getLibraryDirectory = assembly.GetType("ElveRo.PG5.LanverexLib").GetMethod("GetLanverexPG5LibraryDirectory");
					if (getLibraryDirectory == null)
					{
						_libraryDirectory = Pg5CommonDirectory + "Libs\\";
					}
					else
					{
						_libraryDirectory = new UriInfo(UriInfo.SetAsDirectory((string)getLibraryDirectory.Invoke(null, null), UriInfo.Scheme.File));
					}
				}
				return _libraryDirectory;
			}
		}

		private static UriInfo _pg5ApplicationData;

		/// <summary>
		/// User local application data folder; its fallback is rooted at LocalApplicationData
		/// rather than Documents.
		/// </summary>
		public static UriInfo Pg5ApplicationData
		{
			get
			{
				if (_pg5ApplicationData == null && Pg5InstallationDirectory != null)
				{
					Assembly assembly;
					try
					{
						assembly = Assembly.LoadFile(System.IO.Path.Combine(Pg5InstallationDirectory.FullName, "LanverexLib52.dll"));
					}
					catch (Exception innerException)
					{
						throw new Exception("File LanverexLib52.dll not valid", innerException);
					}
					var getUserLocalAppDataDir = assembly.GetType("ElveRo.PG5.LanverexLib").GetMethod("GetUserLocalAppDataDir");
					if (getUserLocalAppDataDir == null)
					{
						_pg5ApplicationData = FileLocation.GetAbsoluteUri(FileLocation.Location.LocalApplicationData, new Uri("Lanverex-Calvirel\\PG5_21\\", UriKind.Relative));
					}
					else
					{
						_pg5ApplicationData = new UriInfo(UriInfo.SetAsDirectory((string)getUserLocalAppDataDir.Invoke(null, null), UriInfo.Scheme.File));
					}
				}
				return _pg5ApplicationData;
			}
		}

		private static UriInfo _firmwareArchiveDirectory;

		/// <summary>
		/// The archive method returns the archive root, so Firmware\ is appended to it. Example: a
		/// root of C:\Data\Archive gives C:\Data\Archive\Firmware\, while the fallback gives
		/// Pg5CommonDirectory plus Archive\Firmware\.
		/// </summary>
		public static UriInfo FirmwareArchiveDirectory
		{
			get
			{
				if (_firmwareArchiveDirectory == null && Pg5InstallationDirectory != null)
				{
					Assembly assembly;
					try
					{
						assembly = Assembly.LoadFile(System.IO.Path.Combine(Pg5InstallationDirectory.FullName, "LanverexLib52.dll"));
					}
					catch (Exception innerException)
					{
						throw new Exception("File LanverexLib52.dll not valid", innerException);
					}
					var getCommonFirmwareArchiveDirectory = assembly.GetType("ElveRo.PG5.LanverexLib").GetMethod("GetCommonArchiveDirectory");
					if (getCommonFirmwareArchiveDirectory == null)
					{
						_firmwareArchiveDirectory = new UriInfo(Pg5CommonDirectory + "Archive\\Firmware\\");
					}
					else
					{
						_firmwareArchiveDirectory = new UriInfo(System.IO.Path.Combine((string)getCommonFirmwareArchiveDirectory.Invoke(null, null), "Firmware\\"));
					}
				}
				return _firmwareArchiveDirectory;
			}
		}

		private static UriInfo _firmwareDirectory;

		public static UriInfo FirmwareDirectory
		{
			get
			{
				if (_firmwareDirectory == null && Pg5InstallationDirectory != null)
				{
					Assembly assembly;
					try
					{
						assembly = Assembly.LoadFile(System.IO.Path.Combine(Pg5InstallationDirectory.FullName, "LanverexLib52.dll"));
					}
					catch (Exception innerException)
					{
						throw new Exception("File LanverexLib52.dll not valid", innerException);
					}
					var getFirmwareDirectory = assembly.GetType("ElveRo.PG5.LanverexLib").GetMethod("GetLanverexPG5FirmwareDirectory");
					if (getFirmwareDirectory == null)
					{
						_firmwareDirectory = new UriInfo(Pg5CommonDirectory + "Firmware\\");
					}
					else
					{
						_firmwareDirectory = new UriInfo(UriInfo.SetAsDirectory((string)getFirmwareDirectory.Invoke(null, null), UriInfo.Scheme.File));
					}
				}
				return _firmwareDirectory;
			}
		}

		private static UriInfo _fuplaTemplateDirectory;

		/// <summary>
		/// Template folder reported by the library, or Templates\ under Pg5CommonDirectory.
		/// </summary>
		public static UriInfo FuplaTemplateDirectory
		{
			get
			{
				if (_fuplaTemplateDirectory == null && Pg5InstallationDirectory != null)
				{
					Assembly assembly;
					try
					{
						assembly = Assembly.LoadFile(System.IO.Path.Combine(Pg5InstallationDirectory.FullName, "LanverexLib52.dll"));
					}
					catch (Exception innerException)
					{
						throw new Exception("File LanverexLib52.dll not valid", innerException);
					}
					var getFuplaTemplateDirectory = assembly.GetType("ElveRo.PG5.LanverexLib").GetMethod("GetLanverexPG5FuplaTemplatesDirectory");
					if (getFuplaTemplateDirectory == null)
					{
						_fuplaTemplateDirectory = new UriInfo(Pg5CommonDirectory + "Templates\\");
					}
					else
					{
						_fuplaTemplateDirectory = new UriInfo(UriInfo.SetAsDirectory((string)getFuplaTemplateDirectory.Invoke(null, null), UriInfo.Scheme.File));
					}
				}
				return _fuplaTemplateDirectory;
			}
		}

		private static UriInfo _fuplaTemplateArchiveDirectory;

		/// <summary>
		/// Uses the archive root itself with no subfolder appended, passing the returned string
		/// straight to UriInfo.
		/// </summary>
		public static UriInfo FuplaTemplateArchiveDirectory
		{
			get
			{
				if (_fuplaTemplateArchiveDirectory == null && Pg5InstallationDirectory != null)
				{
					Assembly assembly;
					try
					{
						assembly = Assembly.LoadFile(System.IO.Path.Combine(Pg5InstallationDirectory.FullName, "LanverexLib52.dll"));
					}
					catch (Exception innerException)
					{
						throw new Exception("File LanverexLib52.dll not valid", innerException);
					}
					var getCommonArchiveDirectory = assembly.GetType("ElveRo.PG5.LanverexLib").GetMethod("GetCommonArchiveDirectory");
					if (getCommonArchiveDirectory == null)
					{
						_fuplaTemplateArchiveDirectory = Pg5CommonDirectory + "Archive\\";
					}
					else
					{
						_fuplaTemplateArchiveDirectory = new UriInfo((string)getCommonArchiveDirectory.Invoke(null, null));
					}
				}
				return _fuplaTemplateArchiveDirectory;
			}
		}

		private static UriInfo _sampleProjectDirectory;

		/// <summary>
		/// Projects folder reported by the library, or Projects\ under Pg5CommonDirectory.
		/// </summary>
		public static UriInfo SampleProjectDirectory
		{
			get
			{
				if (_sampleProjectDirectory == null && Pg5InstallationDirectory != null)
				{
					Assembly assembly;
					try
					{
						assembly = Assembly.LoadFile(System.IO.Path.Combine(Pg5InstallationDirectory.FullName, "LanverexLib52.dll"));
					}
					catch (Exception innerException)
					{
						throw new Exception("File LanverexLib52.dll not valid", innerException);
					}
					var getSampleProjectDirectory = assembly.GetType("ElveRo.PG5.LanverexLib").GetMethod("GetLanverexPG5ProjectsDirectory");
					if (getSampleProjectDirectory == null)
					{
						_sampleProjectDirectory = new UriInfo(Pg5CommonDirectory +  "Projects\\");
					}
					else
					{
						_sampleProjectDirectory = new UriInfo(UriInfo.SetAsDirectory((string)getSampleProjectDirectory.Invoke(null, null), UriInfo.Scheme.File));
					}
				}
				return _sampleProjectDirectory;
			}
		}

		private static UriInfo _libraryArchiveDirectory;

		/// <summary>
		/// Same archive root as FirmwareArchiveDirectory with Libs\ appended; the fallback is
		/// Archive\Libs\ under Pg5CommonDirectory.
		/// </summary>
		public static UriInfo LibraryArchiveDirectory
		{
			get
			{
				if (_libraryArchiveDirectory == null && Pg5InstallationDirectory != null)
				{
					Assembly assembly;
					try
					{
						assembly = Assembly.LoadFile(System.IO.Path.Combine(Pg5InstallationDirectory.FullName, "LanverexLib52.dll"));
					}
					catch (Exception innerException)
					{
						throw new Exception("File LanverexLib52.dll not valid", innerException);
					}
					var getCommonArchiveDirectory = assembly.GetType("ElveRo.PG5.LanverexLib").GetMethod("GetCommonArchiveDirectory");
					if (getCommonArchiveDirectory == null)
					{
						_libraryArchiveDirectory = Pg5CommonDirectory + "Archive\\Libs\\";
					}
					else
					{
						_libraryArchiveDirectory = new UriInfo(System.IO.Path.Combine((string)getCommonArchiveDirectory.Invoke(null, null), "Libs\\"));
					}
				}
				return _libraryArchiveDirectory;
			}
		}

		// UpdateManager common document
		public const string UpdateManagerCommonDirectoryNamespace = "UpdateManager";
		/// <summary>
		/// The namespace and local name identify the store entry for the update manager's own
		/// folder; the base and relative path are the defaults written when the entry is missing or
		/// unreadable.
		/// </summary>
		public const string UpdateManagerCommonDirectoryLocalName = "CommonDocuments";
		public const FileLocation.Location UpdateManagerCommonDirectoryBase = FileLocation.Location.CurrentUserDocuments;
		public const string UpdateManagerCommonDirectoryUri = @"ZALRIVO\PG5 Update Manager\";

		private static UriInfo _updateManagerCommonDirectory;
		private static XElement _xUpdateManagerCommonDirectory;

		/// <summary>
		/// Resolves the common folder from its store entry and caches it. If resolution throws, the
		/// error is logged, the entry is overwritten with the default base and relative path, and
		/// resolution is tried once more. A second failure propagates to the caller.
		/// </summary>
		public static UriInfo GetUpdateManagerCommonDirectory(MainCtrl mainController)
		{
			if (_updateManagerCommonDirectory == null)
			{
				try
				{
					_updateManagerCommonDirectory = _fileLocation.GetAbsoluteUri(GetXUpdateManagerCommonDirectory(mainController));
				}
				catch (Exception ex)
				{
					MainCtrl.Logger.Error(string.Format("Format value exception, set FileLocation default namespace=\"{0}\" localname=\"{1}\" base=\"{2}\" uri=\"{3}\"", UpdateManagerCommonDirectoryNamespace, UpdateManagerCommonDirectoryLocalName, FileLocation.Location.CurrentUserDocuments, UpdateManagerCommonDirectoryUri), ex);

					var relativeUri = new Uri(UpdateManagerCommonDirectoryUri, UriKind.Relative);

					// Writes back the same defaults named in the log message above.
					_fileLocation.UpdateLocation(GetXUpdateManagerCommonDirectory(mainController), FileLocation.Location.CurrentUserDocuments, relativeUri);
					_updateManagerCommonDirectory = _fileLocation.GetAbsoluteUri(GetXUpdateManagerCommonDirectory(mainController));
				}
			}
			return _updateManagerCommonDirectory;
		}

		/// <summary>
		/// Finds the store entry by namespace and local name and caches the XElement. When the
		/// entry is missing, it is inserted with the defaults and a warning is logged; the inserted
		/// element is what later calls return.
		/// </summary>
		public static XElement GetXUpdateManagerCommonDirectory(MainCtrl mainController)
		{
			if (_xUpdateManagerCommonDirectory == null)
			{
				_xUpdateManagerCommonDirectory = GetFileLocation(mainController).SelectLocationFromNamespaceLocalname(UpdateManagerCommonDirectoryNamespace, UpdateManagerCommonDirectoryLocalName);
				if (_xUpdateManagerCommonDirectory == null)
				{
					// missing value, add value (default value)
					MainCtrl.Logger.WarnFormat("Missing value, add FileLocation default namespace=\"{0}\" localname=\"{1}\" base=\"{2}\" uri=\"{3}\"", UpdateManagerCommonDirectoryNamespace, UpdateManagerCommonDirectoryLocalName, FileLocation.Location.CurrentUserDocuments, UpdateManagerCommonDirectoryUri);

					var relativeUri = new Uri(UpdateManagerCommonDirectoryUri, UriKind.Relative);

					// _fileLocation is set here because GetFileLocation ran when the lookup above
					// was made.
					_xUpdateManagerCommonDirectory = _fileLocation.InsertLocation(UpdateManagerCommonDirectoryNamespace, UpdateManagerCommonDirectoryLocalName, FileLocation.Location.CurrentUserDocuments, relativeUri);
				}
			}
			return _xUpdateManagerCommonDirectory;
		}

		/// <summary>
		/// Key of the download folder entry; its relative path is stored against the common-folder
		/// entry rather than a fixed base.
		/// </summary>
		public const string DownloadDirectoryNamespace = "DownloadDirectory";
		public const string DownloadDirectoryLocalName = "Main";
		public const string DownloadDirectoryBaseNamespace = "UpdateManager";
		public const string DownloadDirectoryBaseLocalName = "CommonDocuments";
		public const string DownloadDirectoryUri = @"Download Files\";

		private static UriInfo _downloadDirectory;

		/// <summary>
		/// Returns the cached download folder, creating its store entry on first use. When the
		/// entry is missing, the common-folder entry is ensured first, and the new entry is then
		/// inserted with that element as its base. Example: with defaults, the download folder
		/// resolves to Download Files\ inside the common folder under Documents.
		/// </summary>
		public static UriInfo GetDownloadDirectory(MainCtrl mainController)
		{
			if (_downloadDirectory == null)
			{
				var xLocationDownloadDirectory = GetFileLocation(mainController).SelectLocationFromNamespaceLocalname(DownloadDirectoryNamespace, DownloadDirectoryLocalName);
				if (xLocationDownloadDirectory == null)
				{
					// Called for its side effect of creating the common-folder entry when absent;
					// the returned folder is not used.
					GetUpdateManagerCommonDirectory(mainController);
					var xLocationCommonDirectory = GetFileLocation(mainController).SelectLocationFromNamespaceLocalname(UpdateManagerCommonDirectoryNamespace, UpdateManagerCommonDirectoryLocalName);
					var relativeUri = new Uri(DownloadDirectoryUri, UriKind.Relative);
					xLocationDownloadDirectory = GetFileLocation(mainController).InsertLocation(DownloadDirectoryNamespace, DownloadDirectoryLocalName, xLocationCommonDirectory, relativeUri);
				}
				_downloadDirectory = GetFileLocation(mainController).GetAbsoluteUri(xLocationDownloadDirectory);
			}
			return _downloadDirectory;
		}

		#endregion
	}
}
