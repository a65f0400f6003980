/*
 * Reads, validates and cross-checks library descriptor files written as INI text, either plain or
 * packed inside a zip archive. LoadToIniFile decides between the two by the file content: for a
 * zip it extracts the first entry ending in the first supported extension, decodes it with the
 * class Encoding and parses it, and otherwise it loads the file directly. The constructor turns
 * the parsed sections into typed properties through Initialize and then disposes the archive and
 * the INI. The Check overloads all lead to one core overload that walks every section and returns
 * the problems as a list of exceptions instead of throwing. The multi-file Check groups files by
 * library ID sorted by version, links each dependency to the files whose version fits, and pushes
 * application version ranges through that graph with CheckAppDependency, reporting cycles on the
 * way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;

using SharedLibrary;
using SharedLibrary.IO;
using SharedLibrary.Tool;

using UpdateManager.FileFormats.Common;
using System.Text.RegularExpressions;
using System.Data;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace FileInformation
{
	public class LanverexLin : FileInformation
	{
		/// <summary>
		/// The ANSI code page of the English culture. It decodes zipped descriptor text and turns
		/// names and values into bytes for ProcessLanverexLinCrc, so changing it changes every
		/// computed checksum and how non-ASCII text is read.
		/// </summary>
		public static readonly Encoding Encoding = Encoding.GetEncoding(CultureInfo.GetCultureInfo("en").TextInfo.ANSICodePage);

		/// <summary>
		/// Upper bound on the whole symbol length, groups and dots included, used by IsSymbolValid;
		/// the lower bound there is 2 characters.
		/// </summary>
		private const int PcdMaxSymbolLength = 80;

		/// <summary>
		/// A new array is built on each read, so callers cannot alter the list. Index 0 is the
		/// plain descriptor extension that LoadToIniFile and the multi-file Check search for among
		/// zip entries.
		/// </summary>
		public static string[] FileExtensionSupported { get { return new string[] { ".saialin", ".saiazip" }; } }

		/// <summary>
		/// Every file of the tree, subdirectories included, with a supported extension that reads
		/// as a LanverexLin; a file that does not read is skipped.
		/// </summary>
		public static LanverexLin[] ParseDirectory(UriInfo directory)
		{
			// Extensions are matched case-insensitively, so ".SAIAZIP" is accepted;
			// GetFileInformation may yield other types or null, and OfType keeps only LanverexLin
			// results.
			return directory.EnumerateFileUriInfos(true, false).Where(f => FileExtensionSupported.Contains(f.Extension, StringComparer.OrdinalIgnoreCase)).Select(GetFileInformation).OfType<LanverexLin>().ToArray();
		}

		/// <summary>
		/// Starts a comment in the INI text; every IniFileEx.Load and Parse call in this class
		/// passes it so that files and plain text parse the same way.
		/// </summary>
		public const char CommentSeparator = '#';
		public string HeadComment { get; set; }
		public uint FileVersion { get; private set; }
		/// <summary>
		/// Bytes decoded little-endian from the hex text of '[Main] Info'. Initialize does not
		/// check the length; Check requires 4 bytes and compares them with ProcessLanverexLinCrc.
		/// </summary>
		public byte[] CheckSum { get; private set; }
		public Library Library { get; private set; }
		public Distributor Distributor { get; private set; }
		public LibraryDependency[] RequiredLibraries { get; private set; }
		/// <summary>
		/// One '[AppVersions] AppN' entry written as 'name;min[,max];text'. The string members keep
		/// the raw text and the VersionEx members the parsed and rounded values; with no upper
		/// bound both max members are null.
		/// </summary>
		public struct AppVersionStruct
		{
			public string AppName { get; internal set; }
			public string MinVersionString { get; internal set; }
			public VersionEx MinVersion { get; internal set; }
			public string MaxVersionString { get; internal set; }
			public VersionEx MaxVersion { get; internal set; }
			public string Text { get; internal set; }
		}
		public AppVersionStruct[] RequiredApplications { get; private set; }
		public string[] LibFamilies { get; private set; }

		/// <summary>
		/// One '[Languages] LangN' code joined with the section named by that code; LibLicense
		/// comes from 'License' or, when absent, 'Licence'.
		/// </summary>
		public struct LanguageStruct
		{
			public string LangCode { get; internal set; }
			public string LangName { get; internal set; }
			public string LibName { get; internal set; }
			public string LibDescription { get; internal set; }
			public string LibLicense { get; internal set; }
			public string HelpFile { get; internal set; }
		}
		public LanguageStruct[] Languages { get; private set; }

		/// <summary>
		/// One external file from '[Files]'. FileInfo holds the expected CRC32 from the InfoN that
		/// shares the index of FileN, and FileInfoValide compares it with the real file.
		/// </summary>
		public struct ExtFileStruct
		{
			/// <summary>
			/// Path of the file beside the descriptor on disk; set to null when the descriptor came
			/// from a zip, because the archive CRC is used instead.
			/// </summary>
			internal UriInfo UriFile;

			private string _fileName;
			private byte[] _fileInfo;
			/// <summary>
			/// Once true the getter returns the cached result; while false it tries the comparison
			/// again on every read.
			/// </summary>
			internal bool FileInfoValideDone;
			private bool? _fileInfoValide;

			public string FileName { get { return _fileName; } internal set { _fileName = value; } }
			public byte[] FileInfo { get { return _fileInfo; } internal set { _fileInfo = value; } }

			/// <summary>
			/// Null means not yet checked or not checkable. On a read with no cached result it
			/// hashes the file on disk with CRC32 and compares the bytes with FileInfo. A missing
			/// file or a hashing error returns the current value without marking the result done,
			/// so a later read retries. Being a struct member, the cache persists only when read
			/// through the array element and not through a copy.
			/// </summary>
			public bool? FileInfoValide
			{
				get
				{
					if (!FileInfoValideDone)
					{
						if (!UriFile.Exists)
						{
							return _fileInfoValide;
						}
						try
						{
							byte[] crc = UriFile.ComputeHach(new CRC32());
							_fileInfoValide = SharedLibrary.Tool.BitConverter.Equals(crc, FileInfo);
							FileInfoValideDone = true;
						}
						catch
						{
							return _fileInfoValide;
						}
					}
					return _fileInfoValide;
				}
				internal set
				{
					_fileInfoValide = value;
				}
			}
		}
		public ExtFileStruct[] ExtFiles { get; private set; }
		/// <summary>
		/// Fills every property from the parsed INI in a fixed section order and reads values
		/// without the TryGetValue guards that Check uses. Any parse or lookup failure, such as a
		/// bad number, an unknown enum text or a short field list, is wrapped into one
		/// 'LanverexLin. Format exception' with the cause as inner exception. A non-null zipFile
		/// settles external file CRCs at once from the archive; null defers them to disk reads
		/// through UriFile.
		/// </summary>
		void Initialize(Ionic.Zip.ZipFile zipFile, IniFileEx lanverexLin)
		{
			try
			{
				#region Comment

				HeadComment = lanverexLin.Comment;

				#endregion

				#region Main

				IniFileEx.Section mainSection = lanverexLin["Main"];
				// FileVersion only has to parse as an unsigned integer here; the rule that it
				// equals 1 lives in Check alone.
				FileVersion = uint.Parse(mainSection["FileVersion"].GetValue().Text);
				// The hex text becomes bytes in little-endian order; no length rule is applied
				// here.
				CheckSum = mainSection["Info"].GetValue().Text.ToHex(ByteEndianess.LittleEndian);

				#endregion

				#region Library

				IniFileEx.Section librarySection = lanverexLin["Library"];
				// DevStatus starts at Na and is set from the first characters of the version text
				// below, so the numeric version and the development status both come from the same
				// string.
				Library = new Library
				{
					Id = librarySection["ID"].GetValue().Text,
					Type = (LibraryTypeOption)Enum.Parse(typeof(LibraryTypeOption), librarySection["Type"].GetValue().Text, true),
					VersionString = librarySection["Version"].GetValue().Text,
					DevStatus = DevelopmentStatus.Na,
					InstallDirectory = librarySection["InstallDir"].GetValue().Text,
					Author = librarySection["Author"].GetValue().Text,
					Copyright = librarySection["Copyright"].GetValue().Text
				};
				Library.Version = VersionEx.SearchParse(Library.VersionString).Round();
				// The status prefix is read only when the text is longer than 2 characters, and
				// the first character must not be lower case. '$' gives Alpha, 'B' Beta, 'V' and
				// 'SP' Release. For example 'V1.02.003' gives Release, 'b1.0' throws the
				// lower-case error, and '1.2.3' matches no case and throws 'Version format
				// unknown' below.
				if (Library.VersionString.Length > 2)
				{
					if (char.IsLower(Library.VersionString[0]))
					{
						throw new Exception(string.Format("Saialin: Version default format don't accept lower case char in '{0}'", Library.VersionString));
					}
					switch (char.ToUpperInvariant(Library.VersionString[0]))
					{
						case '$':
							Library.DevStatus = DevelopmentStatus.Alpha;
							break;
						case 'B':
							Library.DevStatus = DevelopmentStatus.Beta;
							break;
						case 'S':
							// Only 'S' followed by 'P' (any case) counts; any other second
							// character leaves DevStatus at Na, which throws below.
							if (char.ToUpperInvariant(Library.VersionString[1]) != 'P')
							{
								break;
							}
							else
							{
								Library.DevStatus = DevelopmentStatus.Release;
								break;
							}
						case 'V':
							Library.DevStatus = DevelopmentStatus.Release;
							break;
					}
				}
				if (Library.DevStatus == DevelopmentStatus.Na)
				{
					throw new Exception(string.Format("Saialin: Version format unknown '{0}'", Library.VersionString));
				}

				// Empty text or "0" means no license, "1" encrypted, "2" license required; any
				// other text throws OverflowException, which the outer catch wraps.
				string prot = librarySection["Protection"].GetValue().Text;
				switch (prot)
				{
					case "":
					case "0":
						Library.Protection = LibraryProtectionOption.NoLicense;
						break;
					case "1":
						Library.Protection = LibraryProtectionOption.Encrypted;
						break;
					case "2":
						Library.Protection = LibraryProtectionOption.LicenseRequiered;
						break;
					default:
						throw new OverflowException();
				}
				#endregion

				#region Distributor

				IniFileEx.Section distributorSection = lanverexLin["Distributor"];
				// Distributor texts are copied as they stand; Check only rejects control
				// characters in them.
				Distributor = new Distributor
				{
					Name = distributorSection["Name"].GetValue().Text,
					Address = distributorSection["Address"].GetValue().Text,
					EMail = distributorSection["Email"].GetValue().Text,
					Website = distributorSection["Website"].GetValue().Text,
					Phone = distributorSection["Phone"].GetValue().Text
				};

				#endregion

				#region Dependencies

				IniFileEx.Section dependSection = lanverexLin["Dependencies"];
				// Keys Dep0 to Dep{Count-1} are read in that order; keys numbered at or above
				// Count are not read.
				int count = int.Parse(dependSection["Count"].GetValue().Text);
				RequiredLibraries = new LibraryDependency[count];
				for (int iDep = 0; iDep < count; iDep++)
				{
					RequiredLibraries[iDep] = LibraryDependency.Parse(dependSection["Dep" + iDep].GetValue().Text);
				}

				#endregion

				#region AppVersions

				IniFileEx.Section appVersionsSection = lanverexLin["AppVersions"];
				count = int.Parse(appVersionsSection["Count"].GetValue().Text);
				RequiredApplications = new AppVersionStruct[count];
				for (int iApp = 0; iApp < count; iApp++)
				{
					// The value must have at least three ';' fields, or reading app[2] throws
					// IndexOutOfRangeException, which the outer catch wraps. For
					// 'Tool;1.0.0,2.0.0;Editor' the name is 'Tool', min '1.0.0', max '2.0.0' and
					// text 'Editor'; any fields after the third are ignored.
					string[] app = appVersionsSection["App" + iApp].GetValue().Text.Split(';');
					RequiredApplications[iApp].AppName = app[0];
					RequiredApplications[iApp].Text = app[2];
					app = app[1].Split(',');
					RequiredApplications[iApp].MinVersionString = app[0];
					RequiredApplications[iApp].MinVersion = VersionEx.SearchParse(app[0]).Round();
					// Both a missing comma ('1.0') and an empty part after it ('1.0,') mean the
					// range has no upper bound.
					if (app.Length < 2 || string.IsNullOrEmpty(app[1]))
					{
						RequiredApplications[iApp].MaxVersionString = null;
						RequiredApplications[iApp].MaxVersion = null;
					}
					else
					{
						RequiredApplications[iApp].MaxVersionString = app[1];
						RequiredApplications[iApp].MaxVersion = VersionEx.SearchParse(app[1]).Round();
					}
					// A max below min is rejected; equal bounds are accepted.
					if (RequiredApplications[iApp].MaxVersion != null && RequiredApplications[iApp].MaxVersion < RequiredApplications[iApp].MinVersion)
					{
						throw new OverflowException("App Min/Max version error");
					}
				}

				#endregion

				#region Families
				// The section is optional and gives an empty array when absent. Numbering starts
				// at Fam0 if that key exists, otherwise at Fam1; for example Count=2 without Fam0
				// reads Fam1 and Fam2.
				if (lanverexLin.ContainsKey("Families"))
				{
					IniFileEx.Section FamilySection = lanverexLin["Families"];
					count = int.Parse(FamilySection["Count"].GetValue().Text);

					LibFamilies = new string[count];

					if (count > 0)
					{
						int o;
						if (FamilySection.ContainsKey("Fam0"))
						{
							o = 0;
						}
						else
						{
							o = 1;
						}
						for (int iFam = 0; iFam < count; iFam++)
						{
							LibFamilies[iFam] = FamilySection["Fam" + (iFam + o)].GetValue().Text;
						}
					}
				}
				else
				{
					LibFamilies = new string[0];
				}
				#endregion

				#region Languages

				IniFileEx.Section languagesSection = lanverexLin["Languages"];
				count = int.Parse(languagesSection["Count"].GetValue().Text);
				Languages = new LanguageStruct[count];
				for (int iLang = 0; iLang < count; iLang++)
				{
					// The code text also names a section with that language's texts, so Lang0=fr
					// reads the section [fr].
					Languages[iLang].LangCode = languagesSection["Lang" + iLang].GetValue().Text;

					IniFileEx.Section langSection = lanverexLin[Languages[iLang].LangCode];
					Languages[iLang].LangName = langSection["Lang"].GetValue().Text;
					Languages[iLang].LibName = langSection["Name"].GetValue().Text;
					Languages[iLang].LibDescription = langSection["Description"].GetValue().Text;
					// 'License' wins when present; 'Licence' is the fallback spelling.
					if (langSection.ContainsKey("License"))
					{
						Languages[iLang].LibLicense = langSection["License"].GetValue().Text;
					}
					else
					{
						Languages[iLang].LibLicense = langSection["Licence"].GetValue().Text;
					}
					Languages[iLang].HelpFile = langSection["HelpFile"].GetValue().Text;
				}

				#endregion

				#region Files

				IniFileEx.Section filesSection = lanverexLin["Files"];
				count = int.Parse(filesSection["Count"].GetValue().Text);
				ExtFiles = new ExtFileStruct[count];
				for (int iFile = 0; iFile < count; iFile++)
				{
					ExtFiles[iFile].FileName = filesSection["File" + iFile].GetValue().Text;
					// InfoN is the hex CRC32 of FileN with the same index, decoded little-endian.
					ExtFiles[iFile].FileInfo = filesSection["Info" + iFile].GetValue().Text.ToHex(ByteEndianess.LittleEndian);

					try
					{
						// With an archive the result is settled now and FileInfoValideDone is set
						// first, so the getter never reads the disk. The entry is matched by name
						// case-insensitively and its stored CRC is turned into bytes by
						// System.BitConverter; when no entry matches, First throws and the result
						// stays null, meaning unknown.
						if (zipFile != null)
						{
							ExtFiles[iFile].FileInfoValideDone = true;

							try
							{
								ExtFiles[iFile].UriFile = null;

								string fileName = ExtFiles[iFile].FileName;
								byte[] crc = System.BitConverter.GetBytes(zipFile.First(z => z.FileName.Equals(fileName, StringComparison.OrdinalIgnoreCase)).Crc);
								ExtFiles[iFile].FileInfoValide = SharedLibrary.Tool.BitConverter.Equals(crc, ExtFiles[iFile].FileInfo);
							}
							catch
							{
								ExtFiles[iFile].FileInfoValide = null;
							}
						}
						else
						{
							// Without an archive the file is expected beside the descriptor; the
							// comparison is deferred to the first read of FileInfoValide.
							ExtFiles[iFile].UriFile = UriFile.Parent + ExtFiles[iFile].FileName;
							ExtFiles[iFile].FileInfoValide = null;
							ExtFiles[iFile].FileInfoValideDone = false;
						}
					}
					catch
					{
						ExtFiles[iFile].FileInfoValide = null;
					}
				}

				#endregion
			}
			catch (Exception ex)
			{
				// The cause stays available as the inner exception.
				throw new Exception("LanverexLin. Format exception", ex);
			}
		}

		/// <summary>
		/// Loads the descriptor, fills the properties, then disposes the archive and the INI in
		/// finally whether or not Initialize throws, so a constructed object keeps no open archive
		/// or INI.
		/// </summary>
		public LanverexLin(UriInfo file)
			: base(file)
		{
			Ionic.Zip.ZipFile zipFile = null;
			IniFileEx iniFile = null;
			try
			{
				LoadToIniFile(file, out zipFile, out iniFile);

				Initialize(zipFile, iniFile);
			}
			finally
			{
				if (zipFile != null)
				{
					zipFile.Dispose();
				}
				if (iniFile != null)
				{
					iniFile.Dispose();
				}
			}
		}

		/// <summary>
		/// Throws FileNotFoundException for a missing path or a directory. The file content decides
		/// whether it is read as a zip. On success a zip stays open in zipFile and the caller owns
		/// both outputs; when reading the archive fails it is disposed and nulled before
		/// FormatException is thrown.
		/// </summary>
		public static void LoadToIniFile(UriInfo file, out Ionic.Zip.ZipFile zipFile, out IniFileEx iniFile)
		{
			if (!file.Exists || file.IsDirectory)
			{
				throw new FileNotFoundException("File not found", file.FullName);
			}
			zipFile = null;
			iniFile = null;
			if (Ionic.Zip.ZipFile.IsZipFile(file.FullName, false))
			{
				byte[] fileData;
				try
				{
					zipFile = Ionic.Zip.ZipFile.Read(file.FullName);
					// Only the first entry ending with the first supported extension is read as
					// the descriptor; other entries stay for the CRC checks of external files.
					Ionic.Zip.ZipEntry saialinEntry = zipFile.FirstOrDefault(z => z.FileName.EndsWith(FileExtensionSupported[0], StringComparison.InvariantCultureIgnoreCase));
					if (saialinEntry == null)
					{
						throw new Exception("LanverexLin. Try to load from zip file but zip file dont' contain any saialin file");
					}
					// The buffer is sized from UncompressedSize so the fixed-size MemoryStream
					// receives the whole extracted entry, which is then decoded with the class
					// Encoding.
					fileData = new byte[saialinEntry.UncompressedSize];
					using (MemoryStream ms = new MemoryStream(fileData))
					{
						saialinEntry.Extract(ms);
						ms.Close();
					}
				}
				catch (Exception ex)
				{
					if (zipFile != null)
					{
						zipFile.Dispose();
					}
					zipFile = null;
					throw new FormatException("LanverexLin. Zip file Format exception", ex);
				}
				// The extracted text goes through the string overload, so zipped and plain
				// descriptors share the same parse options.
				LoadToIniFile(Encoding.GetString(fileData), out iniFile);
			}
			else
			{
				try
				{
					// MultiValue keeps duplicate property names as multiple values instead of
					// failing; the same options and encoding apply as for zipped text.
					iniFile = IniFileEx.Load(file, Encoding, IniFileEx.OptionDuplicateName.MultiValue, false, false, false, false, CommentSeparator);
				}
				catch (Exception ex)
				{
					if (iniFile != null)
					{
						iniFile.Dispose();
					}
					iniFile = null;
					throw new FormatException("LanverexLin. Ini file Format exception", ex);
				}
			}
		}

		/// <summary>
		/// Parses descriptor text with the options used for files. On failure any partial INI is
		/// disposed, the output is null, and a FormatException carries the cause.
		/// </summary>
		public static void LoadToIniFile(string text, out IniFileEx iniFile)
		{
			iniFile = null;
			try
			{
				iniFile = IniFileEx.Parse(text, IniFileEx.OptionDuplicateName.MultiValue, false, false, false, false, CommentSeparator);
			}
			catch (Exception ex)
			{
				if (iniFile != null)
				{
					iniFile.Dispose();
				}
				iniFile = null;
				throw new FormatException("LanverexLin. Ini file Format exception", ex);
			}
		}

		/// <summary>
		/// Extract the version text, search the 3 first number separated by char. max version is 999.999.999.
		/// </summary>
		/// <param name="text">The version text</param>
		public static System.Exception TryParseVersion(string text, out VersionEx version)
		{
			// The error is returned, not thrown, so Check can wrap it with the offending property;
			// a null return means the version was set.
			version = null;

			if (string.IsNullOrEmpty(text))
			{
				return new FormatException("Version string null or empty");
			}
			// First attempt: after Round, a result with 4 or more components is rejected and each
			// component must be below 1000. For example components 1, 1000, 0 fail on the second
			// one.
			if (VersionEx.TryParse(text, 3, CultureInfo.InvariantCulture, out version))
			{
				if (version.Length >= 4)
				{
					return new FormatException(string.Format("Version string format error. In this format, must be 9 char length. '{0}'", text));
				}
				version = version.Round();

				for (int i = version.Length - 1; i >= 0; i--)
				{
					if (version[i] >= 1000)
					{
						return new FormatException(string.Format("Version string format error. Each component must be lower than 1000. '{0}'", text));
					}
				}
				return null;
			}

			// Fallback: leading non-digits are skipped and the rest is parsed with '.' as
			// separator. For 'V1.2' the first digit is at index 1, so '1.2' is parsed. This path
			// keeps the limit of 3 components but applies no per-component bound.
			int idx = 0;
			for (; idx < text.Length && !char.IsDigit(text, idx); idx++) ;
			if (idx >= text.Length)
			{
				return new FormatException(string.Format("Version string don't contain any number"));
			}
			if (VersionEx.TryParse(text.Substring(idx), '.', out version))
			{
				if (version.Length >= 4)
				{
					return new FormatException(string.Format("Version string format error. In this format, must be less or equal to 3 component length. '{0}'", text));
				}
				version = version.Round();
				return null;
			}
			return new FormatException(string.Format("Version string format error. '{0}'", text));
		}

		/// <summary>
		/// Plain symbols must start with a letter.
		/// </summary>
		public static bool PcdIsSymbolValid(string symbol, bool acceptGroups)
		{
			return IsSymbolValid(symbol, acceptGroups, false);
		}

		/// <summary>
		/// Internal symbols may also start with '_'.
		/// </summary>
		public static bool PcdIsInternalSymbolValid(string symbol, bool acceptGroups)
		{
			return IsSymbolValid(symbol, acceptGroups, true);
		}

		/// <summary>
		/// Symbol name : "[_.*?]LetterLetterStar[[Group].*?1LetterStar]Letter or DigitStar" where star mean none or many
		/// 1...PcdMaxSymbolLength. can't be a extension assembly instruction.
		/// </summary>
		/// <param name="symbol">Text symbol</param>
		/// <param name="acceptGroups">true: accept "Group.SubGroup.Name". false: accept "Name" only</param>
		public static bool IsSymbolValid(string symbol, bool acceptGroups, bool internalSymbol)
		{
			// Null throws, while every other invalid input returns false.
			if (symbol == null)
			{
				throw new ArgumentNullException();
			}
			// min len
			if (symbol.Length < 2)
			{
				return false;
			}
			// max len
			if (symbol.Length > PcdMaxSymbolLength)
			{
				return false;
			}
			// The first character must be a letter, or '_' for internal symbols only; for example
			// '_LIB' is valid as internal and invalid as plain.
			char c = symbol[0];

			// first char is letter or '_' if internal symbol
			if (!char.IsLetter(c))
			{
				if (internalSymbol)
				{
					if (c != '_')
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			// Each '.' closes a group. A group may not be empty, and every character after its
			// first must be a letter or '_'. A trailing dot is rejected, so 'A..B' and 'A.' fail
			// while 'Grp.Sub.Name' passes with groups 'Grp' and 'Sub'.
			int lastGroupIdx = 0;
			int nextGroupIdx;
			while ((nextGroupIdx = symbol.IndexOf('.', lastGroupIdx)) >= 0)
			{
				// if group is not accepted
				if (!acceptGroups)
				{
					return false;
				}
				// empty group
				if (nextGroupIdx == lastGroupIdx)
				{
					return false;
				}
				// group is letter
				for (int i = lastGroupIdx + 1; i < nextGroupIdx; i++)
				{
					c = symbol[i];
					// authorized char only letter and underscore
					if (!char.IsLetter(c) && c != '_')
					{
						return false;
					}
				}
				lastGroupIdx = nextGroupIdx + 1;
				if (lastGroupIdx == symbol.Length)
				{
					return false;
				}
			}

			// pass the last group, the rest is the symbol name, check done
			if (IsReservedWord(symbol.Substring(lastGroupIdx)))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Values are codes from HashCodeAscii.GetHashCode; a name is reserved when its code
		/// appears here or in InstructionWord. IsReservedWord hashes only names of up to 7
		/// characters.
		/// </summary>
		private static readonly ulong[] ReservedWord = new ulong[]
		{
			78UL, 74UL, 80UL, 71UL, 85UL, 68UL, 83UL, 76UL, 79UL, 82UL, 67UL, 88UL, 77UL, 69UL, 73UL, 77UL, 81UL, 79UL, 91UL, 70UL, 68UL,
			1419590UL, 1172293UL, 162589521UL, 167079110UL, 179725141UL, 89UL, 21650022734UL, 164718534UL, 21117447366UL, 139699028UL,
			84UL, 8645UL, 1271895UL, 1286483UL, 1466821UL, 8650UL, 1124421UL, 181707597UL, 150053581UL, 181707601UL, 1106630UL,
			23004818118UL, 22956746439UL, 147956554UL,
		};

		/// <summary>
		/// A second code table, searched by IsReservedWord in the same way as ReservedWord.
		/// </summary>
		private static readonly ulong[] InstructionWord = new ulong[]
		{
			1122882UL, 1139394UL, 187785922UL, 156378818UL, 24047134402UL, 168961730UL, 24059717314UL, 1140674UL, 187787202UL, 1206210UL,
			187852738UL, 1271746UL, 187918274UL, 156591427UL, 22436734275UL, 3080453449027UL, 24047347011UL, 169174339UL, 22449317187UL, 3080466031939UL,
			24059929923UL, 1973431787844UL, 156574020UL, 141828676UL, 1106884UL, 1337156UL, 187983684UL, 1108036UL, 1288260UL, 187934788UL,
			190081092UL, 24080836676UL, 1108164UL, 156297412UL, 1141188UL, 1108548UL, 1174084UL, 1371204UL, 1123141UL, 187769669UL,
			18164605765UL, 18433041221UL, 2804256203589UL, 22459573061UL, 21121590085UL, 2530189894469UL, 2873787278149UL, 1221445UL, 22690177989UL, 3080706892741UL,
			18667840453UL, 3076684555205UL, 2732315419589UL, 394158454907845UL, 21907973061UL, 3079924687813UL, 22717473733UL, 3080734188485UL, 23510213573UL, 3081526928325UL,
			21931074501UL, 3079947789253UL, 166945733UL, 24057701317UL, 20851172293UL, 3078867887045UL, 148136901UL, 24038892485UL, 156525509UL, 24047281093UL,
			21362975685UL, 3079379690437UL, 22453494725UL, 3080470209477UL, 18166916037UL, 3076183630789UL, 152085829UL, 171042117UL, 24061797701UL, 156378437UL,
			22436521285UL, 3080453236037UL, 24047134021UL, 168961349UL, 22449104197UL, 3080465818949UL, 24059716933UL, 1434949UL, 188081477UL, 1337925UL,
			1305925UL, 187952453UL, 141828678UL, 22690177990UL, 3080706892742UL, 18667840454UL, 3076684555206UL, 2732315419590UL, 394158454907846UL, 1106886UL,
			21907973062UL, 3079924687814UL, 22717473734UL, 3080734188486UL, 23510213574UL, 3081526928326UL, 21931074502UL, 3079947789254UL, 166945734UL, 24057701318UL,
			20851172294UL, 3078867887046UL, 146039750UL, 24036795334UL, 156525510UL, 24047281094UL, 21362975686UL, 3079379690438UL, 22453494726UL, 3080470209478UL,
			18166916038UL, 3076183630790UL, 171042118UL, 24061797702UL, 1108166UL, 1108550UL, 1403462UL, 1370822UL, 141831366UL, 175385798UL,
			24066141382UL, 141913286UL, 185953478UL, 24032668870UL, 24076709062UL, 177267015UL, 24068022599UL, 145842503UL, 24036598087UL, 21346214215UL,
			3079362928967UL, 8647UL, 171156039UL, 24061911623UL, 177480263UL, 24068235847UL, 183673543UL, 24074429127UL, 171336519UL, 24062092103UL,
			1304263UL, 187950791UL, 162899783UL, 24053655367UL, 1222855UL, 187869383UL, 166898247UL, 24057653831UL, 175417927UL, 24066173511UL,
			141929031UL, 24032684615UL, 1401672UL, 188048200UL, 179528009UL, 1336266UL, 187982794UL, 1124298UL, 187770826UL, 1222602UL,
			1403466UL, 1140939UL, 1222859UL, 10699UL, 8909UL, 1204941UL, 187851469UL, 1270477UL, 187917005UL, 1467085UL,
			160507981UL, 146172365UL, 24036927949UL, 177629645UL, 24068385229UL, 146172621UL, 24036928205UL, 177629901UL, 24068385485UL, 1435726UL,
			188082254UL, 1272654UL, 187919182UL, 141828687UL, 1337423UL, 1402959UL, 188049487UL, 10704UL, 1206736UL, 187853264UL,
			1272272UL, 187918800UL, 1468880UL, 1403728UL, 146107216UL, 24036862800UL, 162884432UL, 24053640016UL, 177564496UL, 24068320080UL,
			188050256UL, 8657UL, 1140049UL, 1403729UL, 188050257UL, 141828691UL, 1336019UL, 141845203UL, 185885395UL, 156525267UL,
			20006068947UL, 20050109139UL, 1385299UL, 146088787UL, 24036844371UL, 188031827UL, 146106451UL, 162883667UL, 24053639251UL, 175466579UL,
			24066222163UL, 181758035UL, 1108563UL, 1223251UL, 18955283155UL, 156574036UL, 20020797780UL, 8660UL, 141828692UL, 166994516UL,
			20031218260UL, 1221460UL, 1401684UL, 146105172UL, 24036860756UL, 188048212UL, 145925332UL, 162702548UL, 24053458132UL, 175285460UL,
			24066041044UL, 181576916UL, 162604372UL, 162605140UL, 1370452UL, 188016980UL, 146172372UL, 24036927956UL, 165046740UL, 20029270484UL,
			24055802324UL, 10964UL, 1206996UL, 177367764UL, 24068123348UL, 187853524UL, 1223380UL, 1272532UL, 187919060UL, 146172628UL,
			24036928212UL, 165046996UL, 20029270740UL, 24055802580UL, 179727060UL, 24070482644UL, 1108820UL, 187755348UL, 2804220767572UL, 18697497940UL,
			22466080084UL, 179643221UL, 1369045UL, 156558293UL, 188015573UL, 10709UL, 2629762770902UL, 183673558UL, 24074429142UL, 162899798UL,
			24053655382UL, 1337816UL, 141847000UL, 185887192UL, 156527064UL, 20006070744UL, 20050110936UL, 18955283160UL, 1091289UL, 1140441UL,
			141649625UL, 185689817UL, 1108057UL, 1370201UL, 188016729UL, 1403481UL, 141912665UL, 185952857UL,
		};

		/// <param name="iniFile">the main file</param>
		/// <param name="externalDirPath">the dir containing all external file for crc and all compare</param>
		/// <param name="zipFile">the saiazip file opened</param>
		public static List<Exception> Check(IniFileEx iniFile, UriInfo externalDirPath, Ionic.Zip.ZipFile zipFile, CheckMask mask)
		{
			// The external directory is optional; when given, it must be a directory that exists,
			// and the directory test comes first.
			if (externalDirPath != null)
			{
				if (!externalDirPath.IsDirectory)
				{
					throw new ArgumentException();
				}
				if (!externalDirPath.Exists)
				{
					throw new DirectoryNotFoundException("Root directory containing all external file not found");
				}
			}
			// Content problems are appended and the scan continues, so one call reports every
			// problem in section order; only bad arguments throw.
			List<Exception> exceptions = new List<Exception>();

			#region Section [Main]

			IniFileEx.Section mainSection;
			if (!iniFile.TryGetValue("Main", out mainSection))
			{
				exceptions.Add(new MissingFieldException("Missing section '[Main]'"));
			}
			else
			{
				// Version
				IniFileEx.Property version;
				// FileVersion must be the integer 1: text that is not an integer gives
				// FormatException, any other integer gives ConstraintException.
				if (!mainSection.TryGetValue("FileVersion", out version))
				{
					exceptions.Add(new MissingFieldException("Missing property '[Main] FileVersion=1'"));
				}
				else
				{
					int ver;
					if (!int.TryParse(version.GetText(), out ver))
					{
						exceptions.Add(new FormatException(string.Format("Format error. Saialin version must be 1 '[Main] FileVersion={0}'", version.GetText())));
					}
					else if (ver != 1)
					{
						exceptions.Add(new ConstraintException(string.Format("Format error. Saialin version must be 1 '[Main] FileVersion={0}'", version.GetText())));
					}
				}

				// CRC
				IniFileEx.Property info;
				if (!mainSection.TryGetValue("Info", out info))
				{
					exceptions.Add(new MissingFieldException("Missing property '[Main] Info='"));
				}
				else
				{
					try
					{
						// Info must decode to exactly 4 bytes and equal the CRC32 computed over
						// the whole INI without Info itself; a hex decoding failure is caught and
						// reported.
						byte[] crc = info.GetText().ToHex(ByteEndianess.LittleEndian);
						if (crc.Length != 4)
						{
							exceptions.Add(new FormatException(string.Format("Format CRC32 error '[Main] Info={0}'", info.GetText())));
						}
						else
						{
							byte[] libIniCrc = ProcessLanverexLinCrc(iniFile);
							if (!SharedLibrary.Tool.BitConverter.Equals(libIniCrc, crc))
							{
								exceptions.Add(new ConstraintException(
									string.Format("CRC32 error '[Main] Info={0}' but CRC32={1}", info.GetText(), libIniCrc.HexToString(true, ByteEndianess.LittleEndian))));
							}
						}
					}
					catch (Exception ex)
					{
						exceptions.Add(new FormatException(string.Format("Format CRC32 error '[Main] Info={0}'", info.GetText()), ex));
					}
				}
			}

			#endregion

			#region Section [Library]

			// Stays null when Type is missing or unknown; the type-dependent rules in AppVersions,
			// Languages and Families are then skipped.
			LibraryTypeOption? libType = null;

			IniFileEx.Section libSection;
			string libId = null;
			if (!iniFile.TryGetValue("Library", out libSection))
			{
				exceptions.Add(new MissingFieldException("Missing section '[Library]'"));
			}
			else
			{
				IniFileEx.Property libId_;
				if (!libSection.TryGetValue("ID", out libId_))
				{
					exceptions.Add(new MissingFieldException("Missing property '[Library] ID='"));
				}
				else if (string.IsNullOrEmpty(libId_.GetText()))
				{
					exceptions.Add(new FormatException("Format error. Must be not empty '[Library] ID='"));
				}
				else
				{
					libId = libId_.GetText();
					if (!PcdIsInternalSymbolValid(libId, true))
					{
						exceptions.Add(new FormatException(string.Format("Format ID error, must be a valid internal symbol name '[Library] ID={0}'", libId)));
					}
					// '_LIB' is reported only when the mask asks for it: DefaultLibIdException
					// makes it an error, WarningException alone makes it a WarningException
					// wrapping it, and with neither flag nothing is added.
					if (libId == "_LIB")
					{
						Exception ex = new ConstraintException("Default ID '_LIB' is not allowed '[Library] ID=_LIB'");
						if ((mask & (CheckMask.WarningException | CheckMask.DefaultLibIdException)) != 0)
						{
							if ((mask & CheckMask.DefaultLibIdException) != 0)
							{
								exceptions.Add(ex);
							}
							else
							{
								exceptions.Add(new WarningException(ex.Message, ex));
							}
						}
					}
				}
				IniFileEx.Property libType_;
				LibraryTypeOption parsedLibType;
				if (!libSection.TryGetValue("Type", out libType_))
				{
					exceptions.Add(new MissingFieldException("Missing property '[Library] Type='"));
				}
				else if (Enum.TryParse(libType_.GetText(), true, out parsedLibType))
				{
					libType = parsedLibType;
				}
				else
				{
					exceptions.Add(new FormatException(string.Format("Format error. Must be one of {{Sf;Fbox;Program;Fb}} '[Library] Type={0}'", libType_.GetText())));
				}
				IniFileEx.Property libVer;
				if (!libSection.TryGetValue("Version", out libVer))
				{
					exceptions.Add(new MissingFieldException("Missing property '[Library] Version='"));
				}
				else
				{
					VersionEx ver;
					Exception ex = TryParseVersion(libVer.GetText(), out ver);
					if (ex != null)
					{
						exceptions.Add(new FormatException(string.Format("Format error on version string. '[Library] Version={0}'", libVer.GetText()), ex));
					}
				}
				IniFileEx.Property libDir;
				if (!libSection.TryGetValue("InstallDir", out libDir))
				{
					exceptions.Add(new MissingFieldException("Missing property '[Library] InstallDir='"));
				}
				else
				{
					string dir = libDir.GetText();
					// InstallDir must be non-empty, have no leading or trailing spaces, contain no
					// invalid file name characters and not end with a dot; for example ' MyLib'
					// and 'MyLib.' fail.
					if (string.IsNullOrEmpty(dir) || dir != dir.Trim() || dir.LastIndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || dir.EndsWith("."))
					{
						exceptions.Add(new FormatException(string.Format("Format error. Must be not empty, trimed, contain only valide file name chars, and ends with other char than dot '[Library] InstallDir={0}'", dir)));
					}
				}
				IniFileEx.Property prot;
				if (!libSection.TryGetValue("Protection", out prot))
				{
					exceptions.Add(new MissingFieldException("Missing property '[Library] Protection='"));
				}
				else
				{
					string val = prot.GetText();
					// An empty value is accepted, as Initialize reads it as no license. Text that
					// is not a number gives a FormatException; num is then 0, so no range error is
					// added on top.
					if (!string.IsNullOrEmpty(val))
					{
						int num;
						if (!int.TryParse(val, out num))
						{
							exceptions.Add(new FormatException(string.Format("Format error. Must be a number from 0 to 2 '[Library] Protection={0}'", val)));
						}
						if (num < 0 || num > 2)
						{
							exceptions.Add(new ArgumentOutOfRangeException(string.Format("Format error. Must be a number from 0 to 2 '[Library] Protection={0}'", val)));
						}
					}
				}
				if (libSection.TryGetValue("Author", out prot))
				{
					if (prot.GetText().Any(c => char.IsControl(c) && c != '\t'))
					{
						exceptions.Add(new FormatException(string.Format("Inifile Format error. Contain an control char (except tab) '[Library] Author={0}'", prot.GetText())));
					}
				}
				if (libSection.TryGetValue("Copyright", out prot))
				{
					if (prot.GetText().Any(c => char.IsControl(c) && c != '\t'))
					{
						exceptions.Add(new FormatException(string.Format("Inifile Format error. Contain an control char (except tab) '[Library] Copyright={0}'", prot.GetText())));
					}
				}
			}

			#endregion

			#region Section [Distributor]

			IniFileEx.Section distributorSection;
			// The section is optional, and each property present is checked only for control
			// characters other than tab.
			if (iniFile.TryGetValue("Distributor", out distributorSection))
			{
				IniFileEx.Property name_;
				if (distributorSection.TryGetValue("Name", out name_))
				{
					if (name_.GetText().Any(c => char.IsControl(c) && c != '\t'))
					{
						exceptions.Add(new FormatException(string.Format("Inifile Format error. Contain an control char (except tab) '[Distributor] Name={0}'", name_.GetText())));
					}
				}
				IniFileEx.Property address;
				if (distributorSection.TryGetValue("Address", out address))
				{
					if (address.GetText().Any(c => char.IsControl(c) && c != '\t'))
					{
						exceptions.Add(new FormatException(string.Format("Inifile Format error. Contain an control char (except tab) '[Distributor] Address={0}'", address.GetText())));
					}
				}
				IniFileEx.Property mail;
				if (distributorSection.TryGetValue("Email", out mail))
				{
					if (mail.GetText().Any(c => char.IsControl(c) && c != '\t'))
					{
						exceptions.Add(new FormatException(string.Format("Inifile Format error. Contain an control char (except tab) '[Distributor] Email={0}'", mail.GetText())));
					}
				}
				IniFileEx.Property web;
				if (distributorSection.TryGetValue("Website", out web))
				{
					if (web.GetText().Any(c => char.IsControl(c) && c != '\t'))
					{
						exceptions.Add(new FormatException(string.Format("Inifile Format error. Contain an control char (except tab) '[Distributor] Website={0}'", web.GetText())));
					}
				}
				IniFileEx.Property phone;
				if (distributorSection.TryGetValue("Phone", out phone))
				{
					if (phone.GetText().Any(c => char.IsControl(c) && c != '\t'))
					{
						exceptions.Add(new FormatException(string.Format("Inifile Format error. Contain an control char (except tab) '[Distributor] Phone={0}'", phone.GetText())));
					}
				}
			}
			#endregion

			#region Section [Dependencies]

			IniFileEx.Section dependSection;
			// Properties are ordered with StringComparerWithNumber and i counts the DepN entries
			// seen, malformed ones included. The first index that does not match i is reported
			// once as missing: with Dep0 and Dep2, Dep1 is reported and no later gap is.
			if (iniFile.TryGetValue("Dependencies", out dependSection))
			{
				uint i = 0;
				bool missFirstIDep = true;
				List<string> names = new List<string>();
				foreach (IniFileEx.Property dep in dependSection.Values.OrderBy(d => d.Name, StringExtensions.StringComparerWithNumber.InvariantCultureIgnoreCase))
				{
					if (dep.Name.Equals("Count", StringComparison.InvariantCultureIgnoreCase))
					{
						continue;
					}
					uint num;
					if (!dep.Name.StartsWith("Dep", true, CultureInfo.InvariantCulture) ||
						!uint.TryParse(dep.Name.Substring(3), out num))
					{
						exceptions.Add(new ConstraintException(string.Format("Unknow dependency property '[Dependencies] {0}={1}'", dep.Name, dep.GetText())));
						continue;
					}
					if (missFirstIDep && i != num)
					{
						exceptions.Add(new MissingFieldException(string.Format("Missing property '[Dependencies] Dep{0}='", i)));
						missFirstIDep = false;
					}
					const int maxIndex = 3;
					// At most 4 fields are split, so any ';' in the text field stays in it. The
					// fields are name, library ID, version range and text, for example
					// 'Math;_MATH;1.0.0,2.0.0;desc'.
					string[] depVal = dep.GetText().Split(new char[] { ';' }, maxIndex + 1);
					if (depVal.Length != (maxIndex + 1))
					{
						exceptions.Add(new FormatException(string.Format("Format dependency error. Need " + (maxIndex + 1) + " fields separated with semicolon '[Dependencies] Dep{0}={1}'", num, dep.GetText())));
						i++;
						continue;
					}
					// The ID must be a valid internal symbol other than this library's ID. A
					// duplicate is reported only when exactly one earlier copy exists, so a third
					// copy adds no further error.
					if (!PcdIsInternalSymbolValid(depVal[1], true))
					{
						exceptions.Add(new FormatException(string.Format("Format dependency error, 2nd field must be a valid symbol name '[Dependencies] Dep{0}={1}'", num, dep.GetText())));
					}
					else if (depVal[1] == libId)
					{
						exceptions.Add(new ConstraintException(string.Format("One dependency refers to the this library '[Library] ID={2}' '[Dependencies] Dep{0}={1}'", num, dep.GetText(), libId)));
					}
					else
					{
						if (names.Count(d => d == depVal[1]) == 1)
						{
							exceptions.Add(new DuplicateNameException(string.Format("Same dependencies library define more than ones '[Dependencies] Dep{0}={1}'", num, dep.GetText())));
						}
						names.Add(depVal[1]);
					}

					// The range is 'min' or 'min,max'; more than one comma stops further checks of
					// this entry. min > max is reported only when max parses.
					string[] depolyRange = depVal[2].Split(',');
					if (depolyRange.Length > 2)
					{
						exceptions.Add(new FormatException(string.Format("Format dependency error. The 3th field hase max 2 version separated with comma '[Dependencies] Dep{0}={1}'", num, dep.GetText())));
						i++;
						continue;
					}
					VersionEx min;
					Exception ex = TryParseVersion(depolyRange[0], out min);
					if (ex != null)
					{
						exceptions.Add(new FormatException(string.Format("Format dependency error on min version string '[Dependencies] Dep{0}={1}'", num, dep.GetText()), ex));
					}
					if (depolyRange.Length == 2)
					{
						VersionEx max;
						ex = TryParseVersion(depolyRange[1], out max);
						if (ex != null)
						{
							exceptions.Add(new FormatException(string.Format("Format dependency error on max version string '[Dependencies] Dep{0}={1}'", num, dep.GetText()), ex));
						}
						else if (min > max)
						{
							exceptions.Add(new ConstraintException(string.Format("Dependency error. MinVersion is greater to MaxVersion '[Dependencies] Dep{0}={1}'", num, dep.GetText()), ex));
						}
					}
					// The text field may hold no control character other than tab.
					if (depVal[3].Any(c => char.IsControl(c) && c != '\t'))
					{
						exceptions.Add(new FormatException(string.Format("Inifile Format error. 3th field contain an control char (except tab) '[Dependencies] Dep{0}={1}'", num, dep.GetText())));
					}
					i++;
				}
				IniFileEx.Property count;
				// Count must equal i, which counts every DepN entry reached, malformed ones
				// included; unknown property names are not counted.
				if (!dependSection.TryGetValue("Count", out count))
				{
					exceptions.Add(new MissingFieldException("Missing property '[Dependencies] Count='"));
				}
				else
				{
					uint num;
					if (!uint.TryParse(count.GetText(), out num))
					{
						exceptions.Add(new FormatException(string.Format("Format unsigned integer error '[Dependencies] Count={0}'", count.GetText())));
					}
					else if (num != i)
					{
						exceptions.Add(new ConstraintException(string.Format("Dependency counter error '[Dependencies] Count={0}' but there is {1} dependency", count.GetText(), i)));
					}
				}
			}

			#endregion

			#region Section [AppVersions]

			IniFileEx.Section appSection;
			// Same scheme as Dependencies with three fields, 'app;min[,max];text'. App names are
			// compared case-insensitively for duplicates. When the library type is Fbox, an entry
			// named 'Sfup52' in any case must exist; that rule is checked only within this
			// section.
			if (iniFile.TryGetValue("AppVersions", out appSection))
			{
				uint i = 0;
				bool missFirstIDep = true;
				List<string> names = new List<string>();
				bool bFbpfup52 = false;
				foreach (IniFileEx.Property app in appSection.Values.OrderBy(d => d.Name, StringExtensions.StringComparerWithNumber.InvariantCultureIgnoreCase))
				{
					if (app.Name.Equals("Count", StringComparison.InvariantCultureIgnoreCase))
					{
						continue;
					}
					if (!app.Name.StartsWith("App", true, CultureInfo.InvariantCulture))
					{
						exceptions.Add(new ConstraintException(string.Format("Unknow dependency property '[AppVersions] {0}={1}'", app.Name, app.GetText())));
						continue;
					}
					uint num;
					if (!uint.TryParse(app.Name.Substring(3), out num))
					{
						exceptions.Add(new ConstraintException(string.Format("Unknow dependency property '[AppVersions] {0}={1}'", app.Name, app.GetText())));
						continue;
					}
					if (missFirstIDep && i != num)
					{
						exceptions.Add(new MissingFieldException(string.Format("Missing property '[AppVersions] App{0}='", i)));
						missFirstIDep = false;
					}
					// Splitting into at most 3 fields keeps any ';' inside the text field.
					string[] appVal = app.GetText().Split(new char[] { ';' }, 3);
					if (appVal.Length != 3)
					{
						exceptions.Add(new FormatException(string.Format("Format application dependency error. Need 3 fields separated with semicolon '[AppVersions] App{0}={1}'", num, app.GetText())));
						i++;
						continue;
					}
					if (string.IsNullOrEmpty(appVal[0]))
					{
						exceptions.Add(new FormatException(string.Format("Format application dependency error. 1st field must be not empty '[AppVersions] App{0}={1}'", num, app.GetText())));
					}
					else
					{
						if (names.Count(a => a.Equals(appVal[0], StringComparison.InvariantCultureIgnoreCase)) == 1)
						{
							exceptions.Add(new DuplicateNameException(string.Format("Same application dependencies define more than ones '[AppVersions] App{0}={1}'", num, app.GetText())));
						}
						names.Add(appVal[0]);
					}
					if (libType == LibraryTypeOption.Fbox && appVal[0].Equals("Sfup52", StringComparison.InvariantCultureIgnoreCase))
					{
						bFbpfup52 = true;
					}
					string[] appolyRange = appVal[1].Split(',');
					if (appolyRange.Length > 2)
					{
						exceptions.Add(new FormatException(string.Format("Format application dependency error. The 2nd field hase max 2 version separated with comma '[AppVersions] App{0}={1}'", num, app.GetText())));
						i++;
						continue;
					}
					VersionEx min;
					Exception ex = TryParseVersion(appolyRange[0], out min);
					if (ex != null)
					{
						exceptions.Add(new FormatException(string.Format("Format application dependency error on min version string '[AppVersions] App{0}={1}'", num, app.GetText()), ex));
					}
					if (appolyRange.Length == 2)
					{
						VersionEx max;
						ex = TryParseVersion(appolyRange[1], out max);
						if (ex != null)
						{
							exceptions.Add(new FormatException(string.Format("Format application dependency error on max version string '[AppVersions] App{0}={1}'", num, app.GetText()), ex));
						}
						else if (min > max)
						{
							exceptions.Add(new ConstraintException(string.Format("Application dependency error. MinVersion is greater to MaxVersion '[AppVersions] App{0}={1}'", num, app.GetText()), ex));
						}
					}
					if (appVal[2].Any(c => char.IsControl(c) && c != '\t'))
					{
						exceptions.Add(new FormatException(string.Format("Inifile Format error. 2nd field contain an control char (except tab) '[AppVersions] App{0}={1}'", num, app.GetText())));
					}
					i++;
				}
				IniFileEx.Property count;
				if (!appSection.TryGetValue("Count", out count))
				{
					exceptions.Add(new MissingFieldException("Missing property '[AppVersions] Count='"));
				}
				else
				{
					uint num;
					if (!uint.TryParse(count.GetText(), out num))
					{
						exceptions.Add(new FormatException(string.Format("Format unsigned integer error '[AppVersions] Count={0}'", count.GetText())));
					}
					else if (num != i)
					{
						exceptions.Add(new ConstraintException(string.Format("Application dependency counter error '[AppVersions] Count={0}' but there is {1} dependency", count.GetText(), i)));
					}
				}
				if (libType == LibraryTypeOption.Fbox && !bFbpfup52)
				{
					exceptions.Add(new ConstraintException("Missing dependencies to application Sfup52 '[AppVersions] App?=Sfup52;?,?;Lanverex Fupla Editor'"));
				}
			}

			#endregion

			#region Section [Files]

			// Maps each FileN index to its name. Invalid names are stored as empty strings, so the
			// index stays taken but CRC checks skip it. Languages and Families later use this map
			// to require help, .def, .lib and .idx files to be listed.
			Dictionary<uint, string> externalFiles = new Dictionary<uint, string>();

			IniFileEx.Section filesSection;
			if (!iniFile.TryGetValue("Files", out filesSection))
			{
				exceptions.Add(new MissingFieldException("Missing section '[Files]'"));
			}
			else
			{
				// i counts FileN and iInfo counts InfoN entries, each with its own once-only gap
				// report; infos maps an index to its CRC bytes, or to an empty array when decoding
				// failed.
				uint i = 0;
				uint iInfo = 0;
				bool faileMiss = true;
				bool infoMiss = true;
				Dictionary<uint, byte[]> infos = new Dictionary<uint, byte[]>();
				foreach (IniFileEx.Property file in filesSection.Values.OrderBy(d => d.Name, StringExtensions.StringComparerWithNumber.InvariantCultureIgnoreCase))
				{
					if (file.Name.Equals("Count", StringComparison.InvariantCultureIgnoreCase))
					{
						continue;
					}
					if (file.Name.StartsWith("File", true, CultureInfo.InvariantCulture))
					{
						uint num;
						if (!uint.TryParse(file.Name.Substring(4), out num))
						{
							exceptions.Add(new ConstraintException(string.Format("Unknow external file property '[Files] {0}={1}'", file.Name, file.GetText())));
							continue;
						}
						if (faileMiss && i != num)
						{
							exceptions.Add(new MissingFieldException(string.Format("Missing property '[Files] File{0}='", i)));
							faileMiss = false;
						}
						string fileName = file.GetText();
						// Same name rules as InstallDir, plus the name may not end in '.saialin',
						// so a descriptor cannot list another descriptor.
						if (string.IsNullOrEmpty(fileName) || fileName != fileName.Trim() || fileName.LastIndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || fileName.EndsWith(".") || fileName.EndsWith(".saialin", StringComparison.InvariantCultureIgnoreCase))
						{
							exceptions.Add(new FormatException(string.Format("Format file name error. Must be not empty, trimed, contain only valide file name chars, ends with other char than dot, and extention can't be '.saialin' at '[Files] File{0}={1}'", num, fileName)));
							externalFiles.Add(num, string.Empty);
						}
						else
						{
							// Case-insensitive; reported only when exactly one earlier copy
							// exists.
							if (externalFiles.Count(f => f.Value.Equals(fileName, StringComparison.InvariantCultureIgnoreCase)) == 1)
							{
								exceptions.Add(new DuplicateNameException(string.Format("Same external file define more than ones '[Files] File{0}={1}'", num, fileName)));
							}
							externalFiles.Add(num, fileName);
						}
						i++;
					}
					else if (file.Name.StartsWith("Info", true, CultureInfo.InvariantCulture))
					{
						uint num;
						if (!uint.TryParse(file.Name.Substring(4), out num))
						{
							exceptions.Add(new ConstraintException(string.Format("Unknow external file property '[Files] {0}={1}'", file.Name, file.GetText())));
							continue;
						}
						if (infoMiss && iInfo != num)
						{
							exceptions.Add(new MissingFieldException(string.Format("Missing property '[Files] Info{0}='", iInfo)));
							infoMiss = false;
						}
						try
						{
							byte[] crc = file.GetText().ToHex(ByteEndianess.LittleEndian);
							// A wrong length is reported but the bytes are still stored, so this
							// index is not also reported as having no CRC info.
							if (crc.Length != 4)
							{
								exceptions.Add(new FormatException(string.Format("Format CRC32 error '[Files] Info{0}={1}'", num, file.GetText())));
							}
							infos.Add(num, crc);
						}
						catch (Exception ex)
						{
							exceptions.Add(new FormatException(string.Format("Format CRC32 error '[Files] Info{0}={1}'", num, file.GetText()), ex));
							infos.Add(num, new byte[0]);
						}
						iInfo++;
					}
					else
					{
						exceptions.Add(new ConstraintException(string.Format("Unknow external file property '[Files] {0}={1}'", file.Name, file.GetText())));
						continue;
					}
				}
				// For each valid name with CRC info, the archive entry is used first, then the
				// file in externalDirPath. If a source was given but neither holds the file,
				// FileNotFoundException is added; with no source at all, the CRC is not compared.
				foreach (var pair in externalFiles)
				{
					if (string.IsNullOrEmpty(pair.Value))
					{
						continue;
					}
					byte[] info;
					if (!infos.TryGetValue(pair.Key, out info))
					{
						exceptions.Add(new ConstraintException(string.Format("External file property has no CRC info '[Files] File{0}={1}'", pair.Key, pair.Value)));
						continue;
					}
					byte[] eCrc = null;
					if (zipFile != null && zipFile.ContainsEntry(pair.Value))
					{
						// The archive's stored CRC is used, so the entry is not extracted.
						eCrc = ProcessCrc(zipFile[pair.Value]);
					}
					else if (externalDirPath != null && (externalDirPath + pair.Value).Exists)
					{
						eCrc = ProcessCrc(externalDirPath + pair.Value);
					}
					else if (zipFile != null || externalDirPath != null)
					{
						exceptions.Add(new FileNotFoundException(string.Format("External file not found. CRC not checked '[Files] File{0}={1}'", pair.Key, pair.Value)));
						continue;
					}
					if (eCrc != null && !SharedLibrary.Tool.BitConverter.Equals(info, eCrc))
					{
						exceptions.Add(new ConstraintException(string.Format("External file info CRC error '[Files] File{0}={1}' '[Files] Info{0}={2}' but CRC32={3}", pair.Key, pair.Value, info.HexToString(true, ByteEndianess.LittleEndian), eCrc.HexToString(true, ByteEndianess.LittleEndian))));
					}
				}
				// Each InfoN needs a FileN with the same index.
				foreach (var pair in infos)
				{
					string fileName;
					if (!externalFiles.TryGetValue(pair.Key, out fileName))
					{
						exceptions.Add(new ConstraintException(string.Format("External file CRC info property has no file name '[Files] File{0}={1}'", pair.Key, fileName)));
					}
				}

				IniFileEx.Property count;
				if (!filesSection.TryGetValue("Count", out count))
				{
					exceptions.Add(new MissingFieldException("Missing property '[Files] Count='"));
				}
				else
				{
					uint num;
					if (!uint.TryParse(count.GetText(), out num))
					{
						exceptions.Add(new FormatException(string.Format("Format unsigned integer error '[Files] Count={0}'", count.GetText())));
					}
					else if (num != i)
					{
						exceptions.Add(new ConstraintException(string.Format("External files counter error '[Files] Count={0}' but there is {1} files", count.GetText(), i)));
					}
				}
				// Counts of FileN and InfoN must match; count is null when the Count property is
				// missing, which the guard covers.
				if (i != iInfo)
				{
					exceptions.Add(new ConstraintException(string.Format("External files count different to info CRC count. '[Files] Count={0}' but there is {1} files and {2} info CRC", count != null ? count.GetText() : string.Empty, i, iInfo)));
				}
			}

			#endregion

			#region Section [Languages]

			// LCIDs of every listed code, duplicates included. They are used for the
			// unreferenced-section check and for the per-language .idx files of Families.
			List<int> languagesId = new List<int>();
			IniFileEx.Section languagesSection;
			if (!iniFile.TryGetValue("Languages", out languagesSection))
			{
				exceptions.Add(new MissingFieldException("Missing section '[Languages]'"));
			}
			else
			{
				uint i = 0;
				bool faileMiss = true;
				// Index of the first code whose culture name is 'en'. Each branch after i is
				// incremented adds one HelpFiles entry, empty when missing or invalid, so
				// HelpFiles[iEnglishLang] is that language's help file.
				uint? iEnglishLang = null;
				List<string> HelpFiles = new List<string>();
				foreach (IniFileEx.Property lang in languagesSection.Values.OrderBy(d => d.Name, StringExtensions.StringComparerWithNumber.InvariantCultureIgnoreCase))
				{
					if (lang.Name.Equals("Count", StringComparison.InvariantCultureIgnoreCase))
					{
						continue;
					}
					if (!lang.Name.StartsWith("Lang", true, CultureInfo.InvariantCulture))
					{
						exceptions.Add(new ConstraintException(string.Format("Unknow language property '[Languages] {0}={1}'", lang.Name, lang.GetText())));
						continue;
					}
					uint num;
					if (!uint.TryParse(lang.Name.Substring(4), out num))
					{
						exceptions.Add(new ConstraintException(string.Format("Unknow language property '[Languages] {0}={1}'", lang.Name, lang.GetText())));
						continue;
					}
					if (faileMiss && i != num)
					{
						exceptions.Add(new MissingFieldException(string.Format("Missing property '[Languages] Lang{0}='", i)));
						faileMiss = false;
					}
					string lLang = lang.GetText();
					try
					{
						// An unknown code makes GetCultureInfo throw; the catch below reports it
						// and the entry is not counted in i.
						var sLang = CultureInfo.GetCultureInfo(lLang);
						if (!iEnglishLang.HasValue && sLang.Name == "en")
						{
							iEnglishLang = i;
						}
						// Duplicates are found by LCID, so two codes that map to the same LCID
						// also clash; the duplicate is still counted but its section is not
						// checked.
						if (languagesId.Count(l => l == sLang.LCID) == 1)
						{
							exceptions.Add(new DuplicateNameException(string.Format("Same language code define more than ones '[Languages] Lang{0}={1}'", num, lLang)));
							languagesId.Add(sLang.LCID);
							HelpFiles.Add(string.Empty);
							i++;
							continue;
						}
						languagesId.Add(sLang.LCID);
						i++;

						IniFileEx.Section lSection;
						// The section is looked up by the code text exactly as written, for
						// example Lang0=fr needs [fr].
						if (!iniFile.TryGetValue(lLang, out lSection))
						{
							exceptions.Add(new MissingFieldException(string.Format("Missing section '[{0}]'", lLang)));
							HelpFiles.Add(string.Empty);
							continue;
						}
						IniFileEx.Property langLang;
						if (!lSection.TryGetValue("Lang", out langLang))
						{
							exceptions.Add(new MissingFieldException(string.Format("Missing property '[{0}] Lang='", lLang)));
						}
						else if (string.IsNullOrEmpty(langLang.GetText()))
						{
							exceptions.Add(new FormatException(string.Format("Format error. Must be not empty '[{0}] Lang='", lLang)));
						}
						else if ((mask & (CheckMask.WarningException | CheckMask.NativeLangNameCheck)) != 0)
						{
							string nativeName = sLang.NativeName.FirstLetterToUpperCase(sLang);
							string trans = Encoding.GetString(Encoding.GetEncoding(sLang.TextInfo.ANSICodePage).GetBytes(nativeName));
							if (Encoding.GetEncoding(sLang.TextInfo.ANSICodePage).GetString(Encoding.GetBytes(trans)) != trans)
							{
								nativeName = sLang.EnglishName.FirstLetterToUpperCase(CultureInfo.GetCultureInfo("en"));
							}
							else
							{
								nativeName = trans;
							}
							if (!string.Equals(langLang.GetText(), nativeName, StringComparison.InvariantCultureIgnoreCase) &&
							   !string.Equals(langLang.GetText(), sLang.EnglishName, StringComparison.InvariantCultureIgnoreCase))
							{
								exceptions.Add(new WarningException(string.Format("Property error '[{0}] Lang={1}' have to be ={2}", lLang, langLang.GetText(), nativeName)));
							}
						}
						if (!lSection.TryGetValue("Name", out langLang))
						{
							exceptions.Add(new MissingFieldException(string.Format("Missing property '[{0}] Name='", lLang)));
						}
						else if (langLang.GetText().Any(c => char.IsControl(c) && c != '\t'))
						{
							exceptions.Add(new FormatException(string.Format("Inifile Format error. Contain an control char (except tab) '[{0}] Name={1}'", lLang, langLang.GetText())));
						}
						if (!lSection.TryGetValue("Description", out langLang))
						{
							exceptions.Add(new MissingFieldException(string.Format("Missing property '[{0}] Description='", lLang)));
						}
						else if (langLang.GetText().Any(c => char.IsControl(c) && c != '\t'))
						{
							exceptions.Add(new FormatException(string.Format("Inifile Format error. Contain an control char (except tab) '[{0}] Description={1}'", lLang, langLang.GetText())));
						}
						if (!lSection.TryGetValue("License", out langLang))
						{
							exceptions.Add(new MissingFieldException(string.Format("Missing property '[{0}] License='", lLang)));
						}
						else if (langLang.GetText().Any(c => char.IsControl(c) && c != '\t'))
						{
							exceptions.Add(new FormatException(string.Format("Inifile Format error. Contain an control char (except tab) '[{0}] License={1}'", lLang, langLang.GetText())));
						}
						if (!lSection.TryGetValue("HelpFile", out langLang))
						{
							exceptions.Add(new MissingFieldException(string.Format("Missing property '[{0}] HelpFile='", lLang)));
							HelpFiles.Add(string.Empty);
						}
						else
						{
							// An empty help file is allowed. Otherwise the name must be valid, not
							// used by an earlier language (reported when exactly one earlier copy
							// exists), and listed in [Files].
							string helpFile = langLang.GetText();
							if (helpFile.LastIndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
							{
								exceptions.Add(new FormatException(string.Format("Format error. Must contain only valide file name chars '[{0}] HelpFile={1}'", lLang, helpFile)));
								HelpFiles.Add(string.Empty);
							}
							else if (!string.IsNullOrEmpty(helpFile) && HelpFiles.Count(h => h.Equals(helpFile, StringComparison.InvariantCultureIgnoreCase)) == 1)
							{
								exceptions.Add(new DuplicateNameException(string.Format("Same help file define more than ones '[{0}] HelpFile={1}'", lLang, helpFile)));
								HelpFiles.Add(helpFile);
							}
							else
							{
								if (!string.IsNullOrEmpty(helpFile))
								{
									if (helpFile != helpFile.Trim() || helpFile.LastIndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || helpFile.EndsWith(".") || helpFile.EndsWith(".saialin", StringComparison.InvariantCultureIgnoreCase))
									{
										exceptions.Add(new FormatException(string.Format("Format file name error. Must be not empty, trimed, contain only valide file name chars, ends with other char than dot, and extention can't be '.saialin'  '[{0}] HelpFile={1}'", lLang, helpFile)));
									}
									if (externalFiles.All(f => !f.Value.Equals(helpFile, StringComparison.InvariantCultureIgnoreCase)))
									{
										exceptions.Add(new ConstraintException(string.Format("Help file missing into external file list '[{0}] HelpFile={1}', '[Files] File?={1}'", lLang, helpFile)));
									}
								}
								HelpFiles.Add(helpFile);
							}
						}
					}
					catch (Exception ex)
					{
						exceptions.Add(new ConstraintException(string.Format("Format language code error '[Languages] Lang{0}={1}'", num, lLang), ex));
					}
				}
				// Any section whose name is a known culture name must be referenced by a LangN
				// entry, compared by LCID.
				foreach (string sectionName in iniFile.Keys.Intersect(CultureInfo.GetCultures(CultureTypes.AllCultures).Select(c => c.Name)))
				{
					CultureInfo sLang = CultureInfo.GetCultureInfo(sectionName);
					if (!languagesId.Contains(sLang.LCID))
					{
						exceptions.Add(new ConstraintException(string.Format("A language section '[{0}]' is not referenced into setcion '[Languages]'", sectionName)));
					}
				}

				IniFileEx.Property count;
				if (!languagesSection.TryGetValue("Count", out count))
				{
					exceptions.Add(new MissingFieldException("Missing property '[Languages] Count='"));
				}
				else
				{
					uint num;
					if (!uint.TryParse(count.GetText(), out num))
					{
						exceptions.Add(new FormatException(string.Format("Format unsigned integer error '[Languages] Count={0}'", count.GetText())));
					}
					else if (num != i)
					{
						exceptions.Add(new ConstraintException(string.Format("Languages counter error '[Languages] Count={0}' but there is {1} Language", count.GetText(), i)));
					}
				}
				// A known type other than Program needs at least one language, and a help file on
				// the English entry if one exists, else on the first entry. Lang0=de without help
				// and Lang1=en with 'x.chm' passes; Lang0=de with help and Lang1=en without it
				// fails.
				if (libType != null && libType != LibraryTypeOption.Program)
				{
					if (i == 0)
					{
						exceptions.Add(new ConstraintException(string.Format("One language needed when library type other than program '[Library] Type={0}' '[Languages] Count=0'", libType.ToString())));
					}
					else if ((!iEnglishLang.HasValue && (HelpFiles.Count == 0 || string.IsNullOrEmpty(HelpFiles[0]))) ||
						iEnglishLang.HasValue && string.IsNullOrEmpty(HelpFiles[(int)iEnglishLang.Value]))
					{
						exceptions.Add(new MissingFieldException("First language definition need a help file, or an english language definition with help file hase to be define"));
					}
				}
			}

			#endregion

			#region Section [Families]

			// Runs only when Type is known; a missing section is an error only for Fbox.
			if (libType != null)
			{
				IniFileEx.Section familiesSection;
				if (!iniFile.TryGetValue("Families", out familiesSection))
				{
					if (libType == LibraryTypeOption.Fbox)
					{
						exceptions.Add(new MissingFieldException("Missing section '[Families]'"));
					}
				}
				else
				{
					// i becomes an offset of 1 when the first family key is Fam1, so numbering
					// from 1 passes as in Initialize, and ie counts entries. With Fam1 and Fam2:
					// at Fam1, ie=0, i=0, num=1, so i becomes 1; at Fam2, ie+i=2 matches.
					uint i = 0;
					uint ie = 0;
					bool missFirstIDep = true;
					List<string> names = new List<string>();
					foreach (IniFileEx.Property fam in familiesSection.Values.OrderBy(d => d.Name, StringExtensions.StringComparerWithNumber.InvariantCultureIgnoreCase))
					{
						if (fam.Name.Equals("Count", StringComparison.InvariantCultureIgnoreCase))
						{
							continue;
						}
						if (!fam.Name.StartsWith("Fam", true, CultureInfo.InvariantCulture))
						{
							exceptions.Add(new ConstraintException(string.Format("Unknow property '[Families] {0}={1}'", fam.Name, fam.GetText())));
							continue;
						}
						uint num;
						if (!uint.TryParse(fam.Name.Substring(3), out num))
						{
							exceptions.Add(new ConstraintException(string.Format("Unknow property '[Families] {0}={1}'", fam.Name, fam.GetText())));
							continue;
						}
						if (missFirstIDep && (ie + i) != num)
						{
							if (ie == 0 && num == 1 && i == 0)
							{
								i = 1;
							}
							else
							{
								exceptions.Add(new MissingFieldException(string.Format("Missing property '[Families] Fam{0}='", ie + i)));
								missFirstIDep = false;
							}
						}
						string lFam = fam.GetText();
						// Family names must be non-empty, have no leading or trailing spaces, and
						// hold only valid file name characters, because they become file names
						// below.
						if (string.IsNullOrEmpty(lFam) || lFam != lFam.Trim() || lFam.LastIndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
						{
							exceptions.Add(new FormatException(string.Format("Format error. Must be not empty, trimed and contain only valide file name char '[Families] Fam{0}={1}'", num, lFam)));
						}
						else
						{
							int nbName = names.Count(f => f == lFam);
							if (nbName == 1)
							{
								exceptions.Add(new DuplicateNameException(string.Format("Same family name define more than ones '[Families] Fam{0}={1}'", num, lFam)));
							}
							// For Fbox, each new family name needs '<name>.def', '<name>.lib' and
							// '<name>_<lang>.idx' per listed language in [Files]. Family 'Logic'
							// with languages en and fr needs Logic.def, Logic.lib, Logic_en.idx
							// and Logic_fr.idx.
							if (nbName == 0 && libType != null && libType == LibraryTypeOption.Fbox)
							{
								string fileName = lFam + ".def";
								if (externalFiles.All(f => !f.Value.Equals(fileName, StringComparison.InvariantCultureIgnoreCase)))
								{
									exceptions.Add(new ConstraintException(string.Format(".def file missing into external file list '[Families] Fam{0}={1}', '[Files] File?={2}.def'", num, lFam, lFam)));
								}
								fileName = lFam + ".lib";
								if (externalFiles.All(f => !f.Value.Equals(fileName, StringComparison.InvariantCultureIgnoreCase)))
								{
									exceptions.Add(new ConstraintException(string.Format(".lib file missing into external file list '[Families] Fam{0}={1}', '[Files] File?={2}.lib'", num, lFam, lFam)));
								}
								foreach (int lang in languagesId)
								{
									string lLang = CultureInfo.GetCultureInfo(lang).Name;
									fileName = string.Format("{0}_{1}.idx", lFam, lLang);
									if (externalFiles.All(f => !f.Value.Equals(fileName, StringComparison.InvariantCultureIgnoreCase)))
									{
										exceptions.Add(new ConstraintException(string.Format(".idx related to lang '{3}' file missing into external file list '[Families] Fam{0}={1}', '[Files] File?={2}'", num, lFam, fileName, lLang)));
									}
								}
							}
							names.Add(lFam);
						}
						ie++;
					}
					IniFileEx.Property count;
					if (!familiesSection.TryGetValue("Count", out count))
					{
						exceptions.Add(new MissingFieldException("Missing property '[Families] Count='"));
					}
					else
					{
						uint num;
						if (!uint.TryParse(count.GetText(), out num))
						{
							exceptions.Add(new FormatException(string.Format("Format unsigned integer error '[Families] Count={0}'", count.GetText())));
						}
						else if (num != ie)
						{
							exceptions.Add(new ConstraintException(string.Format("Families counter error '[Families] Count={0}' but there is {1} families", num, ie)));
						}
					}
					// Fbox needs at least one family; any other type must declare none.
					if (libType == LibraryTypeOption.Fbox && ie == 0)
					{
						exceptions.Add(new ConstraintException("Families should have minimum one name for Fbox type library '[Families] Count=0' '[Library] Type=Fbox'"));
					}
					else if (libType != LibraryTypeOption.Fbox && ie != 0)
					{
						exceptions.Add(new ConstraintException(string.Format("Families should be empty or removed for none Fbox type library '[Families] Count={0}' '[Library] Type={1}'", ie, libType)));
					}
				}
			}

			#endregion

			return exceptions;
		}

		public static LibraryTypeOption GetLibType(IniFileEx iniFile)
		{
			// Case-insensitive; Enum.Parse throws for text that names no member.
			return (LibraryTypeOption)Enum.Parse(typeof(LibraryTypeOption), iniFile.GetProperty("Library", "Type"), true);
		}

		/// <summary>
		/// Working record of the multi-file Check. It holds the open archive and INI until that
		/// method's finally block. DependencyVersionsFiles runs parallel to DependencyVersions,
		/// each inner list holding the fitting files in ascending version. CheckAppVersions,
		/// MinCheckPreference, MaxCheckPreference and Cycle are reset for every application ID.
		/// </summary>
		internal class LanverexFile
		{
			public UriInfo UriFile;
			public Ionic.Zip.ZipFile ZipFile;
			public IniFileEx IniFile;

			public List<Exception> Exceptions;

			/// <summary>
			/// Path relative to the common parent of all checked files, used in messages.
			/// </summary>
			public string Path;

			public string FileName;
			public string LibraryId;
			public VersionEx LibraryVersion;
			public LibraryTypeOption LibraryType;

			public List<DependencyStruct> DependencyVersions;
			public List<List<LanverexFile>> DependencyVersionsFiles;
			public List<AppVersionStruct2> AppVersions;
			/// <summary>
			/// Null when this file declares nothing for the application ID being checked.
			/// </summary>
			public AppVersionStruct2 CheckAppVersions;
			/// <summary>
			/// Also marks a file as visited in CheckAppDependency: non-null means already processed
			/// for the current application ID.
			/// </summary>
			public VersionEx MinCheckPreference;
			public VersionEx MaxCheckPreference;
			public bool Cycle;

			public List<ExtFileStruct2> ExtFiles;
		}

		/// <summary>
		/// Lets ProcessLanverexLinCrc rewrite a byte buffer in place.
		/// </summary>
		private delegate void BufferProcess(ref byte[] buffer);

		/// <summary>
		/// Lenient reader: returns null when the section is absent and silently skips any malformed
		/// entry, including any exception from the DependencyStruct constructor. It splits without
		/// a limit, so an entry needs exactly 4 fields.
		/// </summary>
		public static List<DependencyStruct> GetDependencies(IniFileEx iniFile)
		{
			IniFileEx.Section dependSection;
			if (!iniFile.TryGetValue("Dependencies", out dependSection))
			{
				return null;
			}
			List<DependencyStruct> deps = new List<DependencyStruct>();
			foreach (IniFileEx.Property dep in dependSection.Values.OrderBy(d => d.Name, StringExtensions.StringComparerWithNumber.InvariantCultureIgnoreCase))
			{
				uint num;
				if (!dep.Name.StartsWith("Dep", true, CultureInfo.InvariantCulture) ||
					!uint.TryParse(dep.Name.Substring(3), out num))
				{
					continue;
				}
				string[] depVal = dep.GetText().Split(';');
				if (depVal.Length != 4)
				{
					continue;
				}
				string[] depolyRange = depVal[2].Split(',');
				if (depolyRange.Length > 2)
				{
					continue;
				}
				string min = depolyRange[0];
				string max;
				if (depolyRange.Length == 2)
				{
					max = depolyRange[1];
				}
				else
				{
					max = null;
				}
				try
				{
					deps.Add(new DependencyStruct(depVal[0], depVal[1], min, max, depVal[3]));
				}
				catch { }
			}
			return deps;
		}

		/// <summary>
		/// Same lenient scheme as GetDependencies with exactly 3 fields; returns null when the
		/// section is absent.
		/// </summary>
		public static List<AppVersionStruct2> GetAppVersions(IniFileEx iniFile)
		{
			IniFileEx.Section appSection;
			if (!iniFile.TryGetValue("AppVersions", out appSection))
			{
				return null;
			}
			List<AppVersionStruct2> apps = new List<AppVersionStruct2>();
			foreach (IniFileEx.Property app in appSection.Values.OrderBy(d => d.Name, StringExtensions.StringComparerWithNumber.InvariantCultureIgnoreCase))
			{
				uint num;
				if (!app.Name.StartsWith("App", true, CultureInfo.InvariantCulture) ||
					!uint.TryParse(app.Name.Substring(3), out num))
				{
					continue;
				}
				string[] appVal = app.GetText().Split(';');
				if (appVal.Length != 3)
				{
					continue;
				}
				string[] appolyRange = appVal[1].Split(',');
				if (appolyRange.Length > 2)
				{
					continue;
				}
				string min = appolyRange[0];
				string max;
				if (appolyRange.Length == 2)
				{
					max = appolyRange[1];
				}
				else
				{
					max = null;
				}
				try
				{
					apps.Add(new AppVersionStruct2(appVal[0], min, max, appVal[2]));
				}
				catch { }
			}
			return apps;
		}

		[Obsolete("Use IniFileHelper.CreateChecksumCrc32")]
		public static byte[] ProcessLanverexLinCrc(IniFileEx iniFile)
		{
			// Every byte above 127 becomes '?', so all non-ASCII characters count the same in the
			// checksum.
			BufferProcess BufferToOnlyEncodableBuffer = (ref byte[] buffer) =>
			{
				for (int i = 0; i < buffer.Length; i++)
				{
					if (buffer[i] > 127)
					{
						buffer[i] = (byte)'?';
					}
				}
			};
			try
			{
				CRC32 CRC32 = new CRC32();
				// Starts empty so TransformFinalBlock has a valid array even when the INI has no
				// sections; the final zero-length block completes the hash.
				byte[] Data = new byte[0];
				foreach (KeyValuePair<string, IniFileEx.Section> secPair in iniFile)
				{
					IniFileEx.Section sec = secPair.Value;
					Data = Encoding.GetBytes(sec.Name);
					BufferToOnlyEncodableBuffer(ref Data);
					CRC32.TransformBlock(Data, 0, Data.Length, Data, 0);
					foreach (KeyValuePair<string, IniFileEx.Property> propPair in sec)
					{
						IniFileEx.Property prop = propPair.Value;
						// The comparison is case-sensitive, so only exactly 'Main' and 'Info' are
						// skipped.
						if (sec.Name == "Main" && prop.Name == "Info")
						{
							continue;
						}
						Data = Encoding.GetBytes(prop.Name);
						BufferToOnlyEncodableBuffer(ref Data);
						CRC32.TransformBlock(Data, 0, Data.Length, Data, 0);
						Data = Encoding.GetBytes(prop.GetValue().Text);
						BufferToOnlyEncodableBuffer(ref Data);
						CRC32.TransformBlock(Data, 0, Data.Length, Data, 0);
					}
				}
				CRC32.TransformFinalBlock(Data, 0, 0);
				return CRC32.Hash;
			}
			catch (Exception ex)
			{
				throw new Exception("LanverexLin. Format exception", ex);
			}
		}

		/// <summary>
		/// Returns an empty list, not null, when the section is absent. A FileN needs a valid name
		/// and an InfoN with the same suffix decoding to 4 bytes, so 'File01' pairs with 'Info01'.
		/// </summary>
		public static List<ExtFileStruct2> GetExtFiles(IniFileEx iniFile)
		{
			List<ExtFileStruct2> extFiles = new List<ExtFileStruct2>();
			IniFileEx.Section filesSection;
			if (!iniFile.TryGetValue("Files", out filesSection))
			{
				return extFiles;
			}
			foreach (IniFileEx.Property file in filesSection.Values.OrderBy(d => d.Name, StringExtensions.StringComparerWithNumber.InvariantCultureIgnoreCase))
			{
				uint num;
				if (!file.Name.StartsWith("File", true, CultureInfo.InvariantCulture) ||
					!uint.TryParse(file.Name.Substring(4), out num))
				{
					continue;
				}
				string fileName = file.GetText();
				IniFileEx.Property fileInfo;
				if (string.IsNullOrEmpty(fileName) || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ||
					!filesSection.TryGetValue("Info" + file.Name.Substring(4), out fileInfo))
				{
					continue;
				}
				try
				{
					byte[] crc = fileInfo.GetText().ToHex(ByteEndianess.LittleEndian);
					if (crc.Length != 4)
					{
						continue;
					}
					extFiles.Add(new ExtFileStruct2(fileName, crc));
				}
				catch { }
			}
			return extFiles;
		}

		/// <summary>
		/// CRC32 of the file content on disk; null, a directory or a missing file throws.
		/// </summary>
		public static byte[] ProcessCrc(UriInfo file)
		{
			if (file == null)
			{
				throw new ArgumentNullException();
			}
			if (file.IsDirectory)
			{
				throw new ArgumentException();
			}
			if (!file.Exists)
			{
				throw new FileNotFoundException();
			}
			return file.ComputeHach(new CRC32());
		}

		/// <summary>
		/// The CRC stored in the archive, in the host's byte order from System.BitConverter,
		/// compared with InfoN values decoded little-endian.
		/// </summary>
		public static byte[] ProcessCrc(Ionic.Zip.ZipEntry file)
		{
			if (file == null)
			{
				throw new ArgumentNullException();
			}
			return System.BitConverter.GetBytes(file.Crc);
		}

		/// <summary>
		/// Names longer than 7 characters are never reserved; shorter ones are hashed and searched
		/// in both tables.
		/// </summary>
		public static bool IsReservedWord(string symbol)
		{
			if (symbol.Length > 7)
			{
				return false;
			}
			ulong code = HashCodeAscii.GetHashCode(symbol);
			return ReservedWord.Any(r => r == code) || InstructionWord.Any(i => i == code);
		}

		/// <summary>
		/// Every exception is swallowed and the archive is disposed; the result is whatever INI was
		/// produced, or null, and the caller owns it.
		/// </summary>
		public static IniFileEx Load(UriInfo file)
		{
			Ionic.Zip.ZipFile zipFile = null;
			IniFileEx iniFile = null;
			try
			{
				Load(file, out zipFile, out iniFile);
				return iniFile;
			}
			catch (Exception)
			{ }
			finally
			{
				if (zipFile != null)
				{
					zipFile.Dispose();
				}
			}
			return iniFile;
		}

		/// <summary>
		/// Same as LoadToIniFile; the caller owns and disposes both outputs.
		/// </summary>
		public static void Load(UriInfo file, out Ionic.Zip.ZipFile zipFile, out IniFileEx iniFile)
		{
			LoadToIniFile(file, out zipFile, out iniFile);
		}

		public static IniFileEx Parse(string text)
		{
			IniFileEx iniFile;
			LoadToIniFile(text, out iniFile);
			return iniFile;
		}

		/// <summary>
		/// Disposes the archive and the INI after checking, even if the check throws.
		/// </summary>
		public static List<Exception> Check(UriInfo file, CheckMask mask)
		{
			Ionic.Zip.ZipFile zipFile = null;
			IniFileEx iniFile = null;
			try
			{
				return Check(file, out zipFile, out iniFile, mask);
			}
			finally
			{
				if (zipFile != null)
				{
					zipFile.Dispose();
				}
				if (iniFile != null)
				{
					iniFile.Dispose();
				}
			}
		}
		/// <summary>
		/// A load failure becomes a one-item list. External files are looked up in the archive and
		/// in the descriptor's parent directory. The caller owns both outputs.
		/// </summary>
		public static List<Exception> Check(UriInfo file, out Ionic.Zip.ZipFile zipFile, out IniFileEx iniFile, CheckMask mask)
		{
			zipFile = null;
			iniFile = null;
			try
			{
				Load(file, out zipFile, out iniFile);
			}
			catch (Exception ex)
			{
				return new List<Exception> { ex };
			}
			return Check(iniFile, file.Parent, zipFile, mask);
		}

		/// <summary>
		/// No archive or directory is given, so external file CRCs are not compared.
		/// </summary>
		public static List<Exception> Check(string text, CheckMask mask)
		{
			IniFileEx iniFile = null;
			try
			{
				return Check(text, (UriInfo)null, (Ionic.Zip.ZipFile)null, out iniFile, mask);
			}
			finally
			{
				if (iniFile != null)
				{
					iniFile.Dispose();
				}
			}
		}
		/// <summary>
		/// The directory is required here; only it is used for external file CRCs.
		/// </summary>
		public static List<Exception> Check(string text, UriInfo externalDirPath, CheckMask mask)
		{
			if (externalDirPath == null)
			{
				throw new ArgumentNullException();
			}
			IniFileEx iniFile = null;
			try
			{
				return Check(text, externalDirPath, (Ionic.Zip.ZipFile)null, out iniFile, mask);
			}
			finally
			{
				if (iniFile != null)
				{
					iniFile.Dispose();
				}
			}
		}
		/// <summary>
		/// The archive is required here; only it is used for external file CRCs.
		/// </summary>
		public static List<Exception> Check(string text, Ionic.Zip.ZipFile zipFile, CheckMask mask)
		{
			if (zipFile == null)
			{
				throw new ArgumentNullException();
			}
			IniFileEx iniFile = null;
			try
			{
				return Check(text, (UriInfo)null, zipFile, out iniFile, mask);
			}
			finally
			{
				if (iniFile != null)
				{
					iniFile.Dispose();
				}
			}
		}

		public static string GetLibId(IniFileEx iniFile)
		{
			return iniFile.GetProperty("Library", "ID");
		}
		public static VersionEx GetLibVersion(IniFileEx iniFile)
		{
			VersionEx version;
			// The error returned by TryParseVersion is thrown, so an unparsable version fails the
			// caller.
			Exception parseEx = TryParseVersion(iniFile.GetProperty("Library", "Version"), out version);
			if (parseEx != null)
			{
				throw parseEx;
			}
			return version;
		}
		public static string GetLibVersionString(IniFileEx iniFile)
		{
			return iniFile.GetProperty("Library", "Version");
		}

		/// <summary>
		/// A parse failure becomes a one-item list with a FormatException carrying the cause.
		/// </summary>
		public static List<Exception> Check(string text, UriInfo externalDirPath, Ionic.Zip.ZipFile zipFile, out IniFileEx iniFile, CheckMask mask)
		{
			iniFile = null;
			try
			{
				iniFile = IniFileEx.Parse(text, IniFileEx.OptionDuplicateName.MultiValue, false, false, false, false, CommentSeparator);
			}
			catch (Exception ex)
			{
				return new List<Exception> { new FormatException("LanverexLin. String Format exception", ex) };
			}
			return Check(iniFile, externalDirPath, zipFile, mask);
		}

		public static List<Exception> Check(IniFileEx iniFile, CheckMask mask)
		{
			return Check(iniFile, (UriInfo)null, (Ionic.Zip.ZipFile)null, mask);
		}
		public static List<Exception> Check(IniFileEx iniFile, UriInfo externalDirPath, CheckMask mask)
		{
			// The directory is required here; null goes through the core Check with no directory.
			if (externalDirPath == null)
			{
				throw new ArgumentNullException();
			}
			return Check(iniFile, externalDirPath, (Ionic.Zip.ZipFile)null, mask);
		}
		public static List<Exception> Check(IniFileEx iniFile, Ionic.Zip.ZipFile zipFile, CheckMask mask)
		{
			// The archive is required here; null goes through the core Check with no archive.
			if (zipFile == null)
			{
				throw new ArgumentNullException();
			}
			return Check(iniFile, (UriInfo)null, zipFile, mask);
		}

		/// <summary>
		/// Returns one exception list per input file, in input order. Each file is checked alone,
		/// then same-ID files are compared, dependencies are linked, and application version ranges
		/// are checked per application ID.
		/// </summary>
		public static List<List<Exception>> Check(List<UriInfo> files, CheckMask mask)
		{
			if (files == null || files.Any(f => f == null))
			{
				throw new ArgumentNullException();
			}
			List<LanverexFile> lanverexFiles = new List<LanverexFile>();
			// Files with no INI, an empty ID, or an ID, version or type that fails to read are
			// kept aside with their input index and inserted back at the end.
			List<int> nullFilesIndex = new List<int>(); // index
			List<LanverexFile> nullFiles = new List<LanverexFile>(); //null files

			/////// Open
			Ionic.Zip.ZipFile zipFile = null;
			IniFileEx iniFile = null;
			try
			{
				/////// Check library and dependency
				Dictionary<string, List<LanverexFile>> id2LanverexFiles = new Dictionary<string, List<LanverexFile>>();
				List<string> appIds = new List<string>();
				// ignoreStart is the length of the common parent path, so Path becomes relative;
				// when the parent is a file its name length is taken off.
				UriInfo parent = UriInfo.GetCommonParentPath(files.ToArray());
				int ignoreStart = 0;
				if (parent != null)
				{
					ignoreStart = parent.FullName.Length;
					if (parent.IsFile)
					{
						ignoreStart -= parent.Name.Length;
					}
					if (ignoreStart < 0)
					{
						ignoreStart = 0;
					}
				}
				for (int i = 0; i < files.Count; i++)
				{
					UriInfo uriFile = files[i];
					if (uriFile == null)
					{
						continue;
					}
					// Each call opens a new archive and INI, and their ownership passes to the
					// record built next; the finally block disposes them through lanverexFiles.
					List<Exception> exceptions = Check(uriFile, out zipFile, out iniFile, mask);
					LanverexFile file = new LanverexFile { UriFile = uriFile, ZipFile = zipFile, IniFile = iniFile, Exceptions = exceptions };
					if (iniFile == null)
					{
						nullFilesIndex.Add(i);
						nullFiles.Add(file);
					}
					else
					{
						try
						{
							string id = GetLibId(iniFile);
							if (string.IsNullOrEmpty(id))
							{
								nullFilesIndex.Add(i);
								nullFiles.Add(file);
								continue;
							}
							VersionEx version = GetLibVersion(iniFile);
							LibraryTypeOption type = GetLibType(iniFile);
							file.Path = uriFile.FullName.Substring(ignoreStart);
							if (zipFile != null)
							{
								// For a zip, FileName is the first entry ending in the first
								// extension; otherwise it is the file's own name.
								file.FileName = zipFile.Where(z => z.FileName.EndsWith(FileExtensionSupported[0], StringComparison.InvariantCultureIgnoreCase)).Select(z => z.FileName).First();
							}
							else
							{
								file.FileName = uriFile.Name;
							}
							file.LibraryId = id;
							file.LibraryVersion = version;
							file.LibraryType = type;
							file.DependencyVersions = GetDependencies(iniFile) ?? new List<DependencyStruct>();
							file.AppVersions = GetAppVersions(iniFile) ?? new List<AppVersionStruct2>();
							file.ExtFiles = GetExtFiles(iniFile);
							lanverexFiles.Add(file);
							List<LanverexFile> list;
							if (id2LanverexFiles.TryGetValue(id, out list))
							{
								list.Add(file);
							}
							else
							{
								id2LanverexFiles.Add(id, new List<LanverexFile> { file });
							}
							// Collects the application IDs named by any file, each one checked in
							// the per-application loop below.
							appIds.AddRange(file.AppVersions.Select(a => a.AppId).Where(a => !appIds.Contains(a)));
						}
						catch (Exception ex)
						{
							file.Exceptions.Add(ex);
							nullFilesIndex.Add(i);
							nullFiles.Add(file);
						}
					}
				}
				// With MultipleVersionPerLibrary only the same ID with the same version is an
				// error, found as runs of equal versions in sorted order; for versions 1.0, 1.0,
				// 2.0 the first two are flagged. Otherwise any ID used by more than one file flags
				// all of its files.
				if ((mask & CheckMask.MultipleVersionPerLibrary) != 0)
				{
					foreach (List<LanverexFile> idLanverexFiles in id2LanverexFiles.Values)
					{
						List<LanverexFile> thisIdLanverexFile = idLanverexFiles.OrderBy(s => s.LibraryVersion).ToList();
						int i = 0;
						while (i < thisIdLanverexFile.Count)
						{
							bool sameVersion = false;
							int j = i + 1;
							for (; j < thisIdLanverexFile.Count; j++)
							{
								if (thisIdLanverexFile[i].LibraryVersion != thisIdLanverexFile[j].LibraryVersion)
								{
									break;
								}
								sameVersion = true;
							}
							if (sameVersion)
							{
								string multipleFrom = "Same library version define more than ones. ID=" + thisIdLanverexFile[0].LibraryId + "; Version=" + thisIdLanverexFile[0].LibraryVersion.ToString('.') + "; Files={" + string.Join(";", thisIdLanverexFile.Skip(i).Take(j - i).Select(f => f.Path)) + "}";
								for (; i < j; i++)
								{
									thisIdLanverexFile[i].Exceptions.Add(new ConstraintException(multipleFrom));
								}
							}
							else
							{
								i++;
							}
						}
					}
				}
				else
				{
					foreach (List<LanverexFile> thisIdLanverexFile in id2LanverexFiles.Where(kvp => kvp.Value.Count > 1).Select(kvp => kvp.Value))
					{
						string multipleFrom = "Same library define more than ones. ID=" + thisIdLanverexFile[0].LibraryId + "; Files={" + string.Join(";", thisIdLanverexFile.Select(f => f.Path)) + "}";
						foreach (LanverexFile file in thisIdLanverexFile)
						{
							file.Exceptions.Add(new ConstraintException(multipleFrom));
						}
					}
				}
				// Files sharing an ID should share the descriptor file name. The most common name
				// wins, the first one on a tie, and every file with another name is flagged; names
				// a, a, b flag the b file.
				foreach (List<LanverexFile> thisIdLanverexFile in id2LanverexFiles.Select(k => k.Value).Where(k => k.Count != 0))
				{
					List<string> fileNames = thisIdLanverexFile.Select(f => f.FileName).Distinct(StringComparer.InvariantCultureIgnoreCase).ToList();
					if (fileNames.Count > 1)
					{
						List<int> fileWithNameCount = fileNames.Select(f => thisIdLanverexFile.Count(n => n.FileName.Equals(f, StringComparison.InvariantCultureIgnoreCase))).ToList();
						int majIndexNameFiles = 0;
						int majNameFilesCount = fileWithNameCount[0];
						for (int i = 1; i < fileNames.Count; i++)
						{
							if (fileWithNameCount[i] > majNameFilesCount)
							{
								majIndexNameFiles = i;
								majNameFilesCount = fileWithNameCount[i];
							}
						}

						string majFileName = fileNames[majIndexNameFiles];
						fileNames.RemoveAt(majIndexNameFiles);
						foreach (LanverexFile lanverexFile in thisIdLanverexFile.Where(s => fileNames.Contains(s.FileName)))
						{
							lanverexFile.Exceptions.Add(new ConstraintException("Some other library with same ID '" + thisIdLanverexFile[0].LibraryId + "' use different saialin file name than '" + lanverexFile.FileName + "'. The majoritary file name present is '" + majFileName + "'"));
						}
					}
				}
				// Replaces each multi-file list with a copy sorted by version, so the link step
				// and the application checks below walk ascending versions.
				for (int i = 0; i < id2LanverexFiles.Keys.Count; i++)
				{
					foreach (List<LanverexFile> thisIdLanverexFile in id2LanverexFiles.Values.Where(s => s.Count > 1).ToList())
					{
						id2LanverexFiles[thisIdLanverexFile[0].LibraryId] = thisIdLanverexFile.OrderBy(s => s.LibraryVersion).ToList();
					}
				}
				// With WarningException, every pair of files with different IDs that list the same
				// external file name gets a warning on both sides naming the other.
				if ((mask & CheckMask.WarningException) != 0)
				{
					for (int i = 0; i < lanverexFiles.Count; i++)
					{
						for (int j = i + 1; j < lanverexFiles.Count; j++)
						{
							if (lanverexFiles[i].LibraryId != lanverexFiles[j].LibraryId)
							{
								List<string> sharedFiles = lanverexFiles[i].ExtFiles.Select(e => e.FileName).Intersect(lanverexFiles[j].ExtFiles.Select(e => e.FileName)).ToList();
								if (sharedFiles.Count > 0)
								{
									lanverexFiles[i].Exceptions.Add(new WarningException(string.Format("The library shared same file with another library '{0}': files shared[{1}]", lanverexFiles[j].FileName, string.Join(";", sharedFiles))));
									lanverexFiles[j].Exceptions.Add(new WarningException(string.Format("The library shared same file with another library '{0}': files shared[{1}]", lanverexFiles[i].FileName, string.Join(";", sharedFiles))));
								}
							}
						}
					}
				}

				/////// link
				foreach (List<LanverexFile> thisIdLanverexFile in id2LanverexFiles.Select(s => s.Value))
				{
					// For each dependency, the candidates are files of that ID with min <= version
					// <= max, where a null max means no bound, in ascending version. Min 1.0 and
					// max 2.0 over versions 0.9, 1.5, 2.0, 2.1 keep 1.5 and 2.0; an empty list
					// adds a FileNotFoundException.
					foreach (LanverexFile lanverexFile in thisIdLanverexFile)
					{
						if (lanverexFile.DependencyVersionsFiles == null)
						{
							lanverexFile.DependencyVersionsFiles = lanverexFile.DependencyVersions.Select(dep =>
							{
								if (id2LanverexFiles.ContainsKey(dep.LibId))
								{
									return id2LanverexFiles[dep.LibId].Where(f => (dep.MinVersion <= f.LibraryVersion && (dep.MaxVersion == null || f.LibraryVersion <= dep.MaxVersion))).OrderBy(f => f.LibraryVersion).ToList();
								}
								return new List<LanverexFile>();
							}).ToList();
							for (int i = 0; i < lanverexFile.DependencyVersionsFiles.Count; i++)
							{
								if (lanverexFile.DependencyVersionsFiles[i].Count == 0)
								{
									if (lanverexFile.DependencyVersions[i].MaxVersion == null)
									{
										lanverexFile.Exceptions.Add(new FileNotFoundException(string.Format("No library feet the dependency '[Dependencies] Dep{0}={1};{2};{3};{4}'", i, lanverexFile.DependencyVersions[i].LibName, lanverexFile.DependencyVersions[i].LibId, lanverexFile.DependencyVersions[i].MinVersion, lanverexFile.DependencyVersions[i].Text)));
									}
									else
									{
										lanverexFile.Exceptions.Add(new FileNotFoundException(string.Format("No library feet the dependency '[Dependencies] Dep{0}={1};{2};{3},{4};{5}'", i, lanverexFile.DependencyVersions[i].LibName, lanverexFile.DependencyVersions[i].LibId, lanverexFile.DependencyVersions[i].MinVersion, lanverexFile.DependencyVersions[i].MaxVersion, lanverexFile.DependencyVersions[i].Text)));
									}
								}
							}
						}
					}
				}
				// Per application ID: reset the state of each file, check that within each library
				// ID the declaration does not vanish or lower its minimum as versions rise, then
				// propagate ranges through dependencies.
				foreach (string appId in appIds)
				{
					foreach (var file in lanverexFiles)
					{
						file.CheckAppVersions = file.AppVersions.FirstOrDefault(s => s.AppId == appId);
						file.MinCheckPreference = null;
						file.MaxCheckPreference = null;
						file.Cycle = false;
					}

					foreach (List<LanverexFile> thisIdLanverexFile in id2LanverexFiles.Select(s => s.Value))
					{
						// idx moves to the next version that declares the application; each later
						// version without a declaration is flagged, then neighbouring declaring
						// versions are compared. Versions 1, 2, 3 with minima 5.0, 4.0 and none
						// flag version 2 for the lower minimum and version 3 for the vanished
						// dependency.
						int idx = 0;
						int nextId = 1;
						while (nextId < thisIdLanverexFile.Count)
						{
							while (idx < thisIdLanverexFile.Count && thisIdLanverexFile[idx].CheckAppVersions == null)
							{
								idx++;
							}
							if (idx >= nextId)
							{
								nextId = idx + 1;
							}
							while (nextId < thisIdLanverexFile.Count && thisIdLanverexFile[nextId].CheckAppVersions == null)
							{
								string msg = "Library id '"
									+ thisIdLanverexFile[0].LibraryId
									+ "' in ascendent version " + thisIdLanverexFile[idx].LibraryVersion.ToString() + ", " + thisIdLanverexFile[nextId].LibraryVersion.ToString()
									+ " see the decendant application dependency min version " + thisIdLanverexFile[idx].CheckAppVersions.MinVersion.ToString() + " disappear"
									+ " on '" + appId + "'";
								thisIdLanverexFile[nextId].Exceptions.Add(new ConstraintException(msg));
								nextId++;
							}
							if (nextId >= thisIdLanverexFile.Count)
							{
								break;
							}
							if (thisIdLanverexFile[idx].CheckAppVersions.MinVersion > thisIdLanverexFile[nextId].CheckAppVersions.MinVersion)
							{
								string msg = "Library id '"
									+ thisIdLanverexFile[0].LibraryId
									+ "' in ascendent version " + thisIdLanverexFile[idx].LibraryVersion.ToString() + ", " + thisIdLanverexFile[nextId].LibraryVersion.ToString()
									+ " have decendant application dependency min version " + thisIdLanverexFile[idx].CheckAppVersions.MinVersion.ToString() + ", " + thisIdLanverexFile[nextId].CheckAppVersions.MinVersion.ToString()
									+ " on '" + appId + "'";
								thisIdLanverexFile[nextId].Exceptions.Add(new ConstraintException(msg));
							}
							idx++;
							nextId++;
						}
					}

					// A null path makes CheckAppDependency start a walk from each file.
					CheckAppDependency(null, ref lanverexFiles, appId, mask);
				}
			}
			finally
			{
				// Every zip and ini opened in the loop is owned by its LanverexFile and is released
				// here, even when an exception ends the checks.
				foreach (Ionic.Zip.ZipFile f in from s in lanverexFiles
												where s.ZipFile != null
												select s.ZipFile)
				{
					f.Dispose();
				}
				foreach (IniFileEx f in from s in lanverexFiles
										where s.IniFile != null
										select s.IniFile)
				{
					f.Dispose();
				}
				if (zipFile != null)
				{
					zipFile.Dispose();
				}
				if (iniFile != null)
				{
					iniFile.Dispose();
				}
			}

			// Indices were collected in ascending order, so each insert lands on its input
			// position: with A bad, B good, C bad, [B] becomes [A,B] and then [A,B,C].
			for (int i = 0; i < nullFiles.Count; i++)
			{
				lanverexFiles.Insert(nullFilesIndex[i], nullFiles[i]);
			}
			return lanverexFiles.Select(s => s.Exceptions).ToList();
		}

		/// <summary>
		/// Depth-first walk; cycleDetection is the path of list indices from the root to the
		/// current file. A file starts with its own declared range, or 0 to MaxVersion without one.
		/// Each candidate not yet visited is walked first, then the range narrows to the highest
		/// candidate minimum and the lowest candidate maximum. Only a candidate's own declaration
		/// is merged, not its propagated range.
		/// </summary>
		private static void CheckAppDependency(List<int> cycleDetection, ref List<LanverexFile> lanverexFiles, string appId, CheckMask mask)
		{
			if (cycleDetection == null || cycleDetection.Count == 0)
			{
				for (int i = 0; i < lanverexFiles.Count; i++)
				{
					CheckAppDependency(new List<int>(new int[] { i }), ref lanverexFiles, appId, mask);
				}
				return;
			}
			int idx = cycleDetection[cycleDetection.Count - 1];
			// Set on entry before any recursion, so each file is processed once per application ID
			// and a file still on the path is not re-entered.
			if (lanverexFiles[idx].MinCheckPreference != null)
			{
				return;
			}
			if (lanverexFiles[idx].CheckAppVersions == null)
			{
				lanverexFiles[idx].MinCheckPreference = VersionEx.Zero;
				lanverexFiles[idx].MaxCheckPreference = VersionEx.MaxVersion;
			}
			else
			{
				lanverexFiles[idx].MinCheckPreference = lanverexFiles[idx].CheckAppVersions.MinVersion;
				lanverexFiles[idx].MaxCheckPreference = lanverexFiles[idx].CheckAppVersions.MaxVersion;
			}
			foreach (List<LanverexFile> dependLanverexFiles in lanverexFiles[idx].DependencyVersionsFiles)
			{
				foreach (LanverexFile line in dependLanverexFiles)
				{
					// Candidates are taken from lanverexFiles itself, so IndexOf finds them by
					// reference.
					int nextIdx = lanverexFiles.IndexOf(line);
					int cycleFrom = cycleDetection.IndexOf(nextIdx);
					if (cycleFrom < 0)
					{
						List<int> cycleLine = new List<int>(cycleDetection);
						cycleLine.Add(nextIdx);
						if (line.MinCheckPreference == null)
						{
							CheckAppDependency(cycleLine, ref lanverexFiles, appId, mask);
						}
					}
					// The candidate already lies on the path, so every file from that position to
					// the current one gets the same cycle message listing the whole path.
					if (cycleFrom >= 0)
					{
						List<string> cycleIds = new List<string>();
						foreach (int i in cycleDetection)
						{
							cycleIds.Add("(" + lanverexFiles[i].FileName + "," + lanverexFiles[i].LibraryId + ")");
						}
						string cycleFromMsg = "One library dependency in cascade create a cycle of dependency wiht IDs{" + string.Join(";", cycleIds) + "}";
						for (int i = cycleDetection.Count - 1; i >= cycleFrom; i--)
						{
							lanverexFiles[cycleDetection[i]].Exceptions.Add(new ConstraintException(cycleFromMsg));
						}
					}
				}
				foreach (LanverexFile line in dependLanverexFiles)
				{
					if (line.CheckAppVersions != null)
					{
						// Own minimum 1.0 with candidate minima 2.0 and 1.5 gives 2.0; a null
						// candidate max leaves the upper bound as it was.
						lanverexFiles[idx].MinCheckPreference = VersionEx.Max(lanverexFiles[idx].MinCheckPreference, line.CheckAppVersions.MinVersion);
						if (line.CheckAppVersions.MaxVersion != null)
						{
							if (lanverexFiles[idx].MaxCheckPreference == null)
							{
								lanverexFiles[idx].MaxCheckPreference = line.CheckAppVersions.MaxVersion;
							}
							else
							{
								lanverexFiles[idx].MaxCheckPreference = VersionEx.Min(lanverexFiles[idx].MaxCheckPreference, line.CheckAppVersions.MaxVersion);
							}
						}
					}
				}
			}

			// Warnings only with WarningException. With no declaration, a non-zero propagated
			// minimum suggests declaring one. With a declaration that has no upper bound, a
			// changed minimum or a new upper bound warns. With both bounds declared, any change at
			// either end warns.
			if ((mask & CheckMask.WarningException) != 0)
			{
				if (lanverexFiles[idx].CheckAppVersions == null)
				{
					if (lanverexFiles[idx].MinCheckPreference != VersionEx.Zero)
					{
						if (lanverexFiles[idx].MaxCheckPreference == null || lanverexFiles[idx].MaxCheckPreference == VersionEx.MaxVersion)
						{
							lanverexFiles[idx].Exceptions.Add(new WarningException(string.Format("The library dependency in cascade show that one dependent library need {0}, and maybe this library need an application dependency be set at least to [{1},] or restrict the library dependency to less version", appId, lanverexFiles[idx].MinCheckPreference.ToString('.', CultureInfo.InvariantCulture))));
						}
						else
						{
							lanverexFiles[idx].Exceptions.Add(new WarningException(string.Format("The library dependency in cascade show that one dependent library need {0}, and maybe this library need an application dependency be set at least to [{1},{2}] or restrict the library dependency to less version", appId, lanverexFiles[idx].MinCheckPreference.ToString('.', CultureInfo.InvariantCulture), lanverexFiles[idx].MaxCheckPreference.ToString('.', CultureInfo.InvariantCulture))));
						}
					}
				}
				else if (lanverexFiles[idx].CheckAppVersions.MaxVersion == null || lanverexFiles[idx].CheckAppVersions.MaxVersion == VersionEx.MaxVersion)
				{
					if (lanverexFiles[idx].MinCheckPreference != lanverexFiles[idx].CheckAppVersions.MinVersion ||
						(lanverexFiles[idx].MaxCheckPreference != null && lanverexFiles[idx].MaxCheckPreference != VersionEx.MaxVersion))
					{
						if (lanverexFiles[idx].MaxCheckPreference == null || lanverexFiles[idx].MaxCheckPreference == VersionEx.MaxVersion)
						{
							lanverexFiles[idx].Exceptions.Add(new WarningException(string.Format("The library dependency in cascade show that one dependent library need {0} is more restrictive than [{1},], and maybe this library need an application dependency be set at least to [{2},] or restrict the library dependency to less version", appId, lanverexFiles[idx].CheckAppVersions.MinVersion.ToString('.', CultureInfo.InvariantCulture), lanverexFiles[idx].MinCheckPreference.ToString('.', CultureInfo.InvariantCulture))));
						}
						else
						{
							lanverexFiles[idx].Exceptions.Add(new WarningException(string.Format("The library dependency in cascade show that one dependent library need {0} is more restrictive than [{1},], and maybe this library need an application dependency be set at least to [{2},{3}] or restrict the library dependency to less version", appId, lanverexFiles[idx].CheckAppVersions.MinVersion.ToString('.', CultureInfo.InvariantCulture), lanverexFiles[idx].MinCheckPreference.ToString('.', CultureInfo.InvariantCulture), lanverexFiles[idx].MaxCheckPreference.ToString('.', CultureInfo.InvariantCulture))));
						}
					}
				}
				else
				{
					if (lanverexFiles[idx].MinCheckPreference != lanverexFiles[idx].CheckAppVersions.MinVersion ||
						lanverexFiles[idx].MaxCheckPreference != lanverexFiles[idx].CheckAppVersions.MaxVersion)
					{
						lanverexFiles[idx].Exceptions.Add(new WarningException(string.Format("The library dependency in cascade show that the dependency on {0} is more restrictive than [{1},{2}], and maybe this library need an application dependency be set at least to [{3},{4}] or restrict the library dependency to less version", appId, lanverexFiles[idx].CheckAppVersions.MinVersion.ToString('.', CultureInfo.InvariantCulture), lanverexFiles[idx].CheckAppVersions.MaxVersion.ToString('.', CultureInfo.InvariantCulture), lanverexFiles[idx].MinCheckPreference.ToString('.', CultureInfo.InvariantCulture), lanverexFiles[idx].MaxCheckPreference.ToString('.', CultureInfo.InvariantCulture))));
					}
				}
			}
		}
	}
}
