/*
 * Reads a Fupla template library descriptor, an INI file with the stplib extension, into a
 * FuplaTemplateFileInfo. ReadFileInfo reads the sections in a fixed order. Each section goes
 * through an IniFileHelper callback that fills one part of the shared result object: identity and
 * version, distributor, dependencies, languages, packaged files, page groups and pages. Groups
 * must be read before Templates, because each page is looked up in the group dictionary built
 * earlier.
 */
using System;
using System.Collections.Generic;
using SharedLibrary.IO;
using SharedLibrary.Tool;
using UpdateManager.FileFormats.Common;
using UpdateManager.Logging;

namespace UpdateManager.FileFormats.FuplaTemplate
{
	public class FuplaTemplateDescriptorFileFormatReader : AbstractIniFileFormatReader<AbstractFileInfo>
	{
		/// <summary>
		/// Names the file kind in array enumeration messages and in the exception thrown when no
		/// language is defined.
		/// </summary>
		private const string ErrorContextDisplayString = "Fupla Template descriptor file";

        /// <summary>
        /// FuplaTemplateFileFormatReader expects a descriptor entry with this same extension inside
        /// a template zip.
        /// </summary>
        public override IEnumerable<string> EnumerateFileExtensions()
        {
            yield return "stplib";
        }

		protected override AbstractFileInfo ReadFileInfo(UriInfo fileUriInfo, IniFileEx iniFileContent, ILogger logger)
		{
			var result = new FuplaTemplateFileInfo(fileUriInfo);

			// Mandatory section(s)

			IniFileHelper.ReadSection(iniFileContent, "Library", true, section =>
			{
				result.TemplateId = IniFileHelper.GetStringValue(section, "ID", EmptyValueSeverity.Fatal, logger);
				// Type is matched case-insensitively against the FuplaTemplateLibraryTypeId names.
				// A value that matches none makes Enum.Parse throw instead of logging.
				result.Type = (FuplaTemplateLibraryTypeId)
					Enum.Parse(typeof(FuplaTemplateLibraryTypeId), section["Type"].GetValue().Text, true);
				result.VersionString = IniFileHelper.GetStringValue(section, "Version", EmptyValueSeverity.Fatal, logger);

				VersionEx version;
				DevelopmentStatus developmentStatus;
				// The version text is split into a VersionEx and a DevelopmentStatus, and both are
				// stored next to the raw VersionString.
				FileFormatHelpers.GetVersion(result.VersionString, true, out version, out developmentStatus);
				result.Version = version;
				result.DevelopmentStatus = developmentStatus;

				result.Author = IniFileHelper.GetStringValue(section, "Author", EmptyValueSeverity.Warning, logger);
				result.Copyright = IniFileHelper.GetStringValue(section, "Copyright", EmptyValueSeverity.Warning, logger);
				return true;
			});

			// Optional section(s)

			IniFileHelper.ReadSection(iniFileContent, "Distributor", false, section =>
			{
				result.Distributor = new Distributor
				{
					Name = IniFileHelper.GetStringValue(section, "Name", EmptyValueSeverity.Warning, logger),
					Address = IniFileHelper.GetStringValue(section, "Address", EmptyValueSeverity.Warning, logger),
					EMail = IniFileHelper.GetStringValue(section, "Email", EmptyValueSeverity.Warning, logger),
					Website = IniFileHelper.GetStringValue(section, "Website", EmptyValueSeverity.Warning, logger),
					Phone = IniFileHelper.GetStringValue(section, "Phone", EmptyValueSeverity.Warning, logger),
				};
				return true;
			});

			IniFileHelper.ReadSection(iniFileContent, "AppVersions", true, section =>
			{
				result.ApplicationDependencies = new List<ApplicationDependency>();
				foreach (string appinfo in IniFileHelper.EnumerateArrayItems(section, "App{0}", ErrorContextDisplayString))
				{
					ApplicationDependency applicationDependency = ApplicationDependency.Parse(appinfo);
					// Entries that ApplicationDependency.Parse cannot read come back as null and
					// are dropped without a log message.
					if (applicationDependency != null)
					{
						result.ApplicationDependencies.Add(applicationDependency);
					}
				}

				return true;
			});

            IniFileHelper.ReadSection(iniFileContent, "Languages", true, section =>
			{
				result.Languages = new Dictionary<string, LanguageEntry>();

				// Repeated Lang entries naming the same language collapse here, so each language
				// name is requested only once.
				var uniqueLanguages = new HashSet<string>();
				foreach (string lang in IniFileHelper.EnumerateArrayItems(section, "Lang{0}", ErrorContextDisplayString))
				{
					if (!uniqueLanguages.Contains(lang))
					{
						uniqueLanguages.Add(lang);
					}
				}

				// Each collected name is read as a section of its own. The section name becomes
				// the dictionary key, and the section's Name, Description, Help and License values
				// become the entry.
				IniFileHelper.ReadSections(iniFileContent, uniqueLanguages, true, languageSection =>
				{
					var key = languageSection.Name;
					var langEntry = new LanguageEntry
					{
						Name = IniFileHelper.GetStringValue(languageSection, "Name", EmptyValueSeverity.Fatal, logger),
						Description = IniFileHelper.GetStringValue(languageSection, "Description", EmptyValueSeverity.None, logger),
						HelpFileName = IniFileHelper.GetStringValue(languageSection, "Help", EmptyValueSeverity.None, logger),
						License = IniFileHelper.GetStringValue(languageSection, "License", EmptyValueSeverity.None, logger),
					};

					result.Languages.Add(key, langEntry);
					return true;
				});

				// If no language entries result, the whole read ends with a FileFormatException.
				if (result.Languages.Count <= 0)
				{
					throw new FileFormatException("There must be at least one language defined in a {0}", ErrorContextDisplayString);
				}

				return true;
			});

            IniFileHelper.ReadSection(iniFileContent, "Dependencies", false, section =>
            {
                result.LibraryDependencies = new List<LibraryDependency>();
                foreach (string dependencyInfo in IniFileHelper.EnumerateArrayItems(section, "Dep{0}", ErrorContextDisplayString))
                {
                    LibraryDependency libraryDependency = LibraryDependency.Parse(dependencyInfo);
                    // Unlike application entries, a dependency that LibraryDependency.Parse
                    // rejects is logged before it is skipped.
                    if (libraryDependency != null)
                    {
                        result.LibraryDependencies.Add(libraryDependency);
                    }
                    else
                    {
                        logger.Error("Syntax error in dependency declaration ('Dep{0}={1}')",
                            0 /*dependencyIndex*/,
                            dependencyInfo);
                    }
                }

                return true;
            });

			// The set is created outside the callback, so FileNames is never null after this
			// method. The zip reader checks every name in it against the archive.
			result.FileNames = new HashSet<string>();
			IniFileHelper.ReadSection(iniFileContent, "Files", true, section =>
			{
				IniFileHelper.ReadItemArray(section, "File{0}", ErrorContextDisplayString, logger,
					(itemIndex, fileName) =>
					{
						// An item is accepted only if it is non-empty and not seen before. Empty
						// or repeated names are logged, and false is returned for that item.
						if (!string.IsNullOrEmpty(fileName))
						{
							if (!result.FileNames.Contains(fileName))
							{
								result.FileNames.Add(fileName);
								return true;
							}

							logger.Error("Duplicate file name '{0}'", fileName);
							return false;
						}

						logger.Error("Empty file name 'File{0}'", itemIndex);
						return false;
					});

				return true;
			});

			IniFileHelper.ReadSection(iniFileContent, "Groups", true, section =>
			{
				result.Groups = new Dictionary<string, FuplaTemplatePageGroup>();
				foreach (string groupName in IniFileHelper.EnumerateArrayItems(section, "Group{0}", ErrorContextDisplayString))
				{
					// A repeated group name keeps the first FuplaTemplatePageGroup and ignores the
					// later ones.
					if (!result.Groups.ContainsKey(groupName))
					{
						result.Groups.Add(groupName, new FuplaTemplatePageGroup(groupName));
					}
				}

				return true;
			});

			IniFileHelper.ReadSection(iniFileContent, "Templates", true, templatesSection =>
			{
				// Each section matched through the Pages{0} entries becomes one FuplaTemplatePage.
				// Only Comment may be missing or empty without a log entry.
				IniFileHelper.ReadSections(iniFileContent, templatesSection, "Pages{0}", true, (pagesSection, index) =>
				{
					var templatePage = new FuplaTemplatePage
					{
						Name = IniFileHelper.GetStringValue(pagesSection, "Name", EmptyValueSeverity.Fatal, logger),
						GroupName = IniFileHelper.GetStringValue(pagesSection, "Group", EmptyValueSeverity.Fatal, logger),
						Comment = IniFileHelper.GetStringValue(pagesSection, "Comment", MissingValueSeverity.None, EmptyValueSeverity.None, logger),
						FileName = IniFileHelper.GetStringValue(pagesSection, "File", EmptyValueSeverity.Fatal, logger),
						Dialog = IniFileHelper.GetStringValue(pagesSection, "Dialog", EmptyValueSeverity.Error, logger),
						Type = IniFileHelper.GetStringValue(pagesSection, "Type", EmptyValueSeverity.Error, logger),
						VersionString = IniFileHelper.GetStringValue(pagesSection, "Version", EmptyValueSeverity.Error, logger),
					};
					FuplaTemplatePageGroup pageGroup;
					// A page is kept only when its Group value names a listed group; otherwise it
					// is not stored in the result. Groups is null only if its callback never ran.
					if (!string.IsNullOrEmpty(templatePage.GroupName) && result.Groups != null && result.Groups.TryGetValue(templatePage.GroupName, out pageGroup))
					{
						pageGroup.AddPage(templatePage);
					}

					return true;
				});

				return true;
			});

			return result;
		}
	}
}
