/*
 * Reads descriptive metadata and version information from an executable or library file. The
 * constructor first reads the file's version resource through FileVersionInfo. If that throws, it
 * loads the file reflection-only and takes the same values from assembly attributes and the
 * assembly's full name instead. Both paths set the development status from the first char of the
 * file version string. A failure in the second path throws, which GetFileInformation treats as
 * "not this type".
 */
using System;
using System.Diagnostics;
using System.Reflection;
using SharedLibrary.IO;
using SharedLibrary.Tool;
using UpdateManager.FileFormats.Common;

namespace FileInformation
{
    public class Exe : FileInformation
    {
        /// <summary>
        /// GetFileInformation reads this property by name through reflection, so the name and the
        /// static form must stay as they are.
        /// </summary>
        public static string[] FileExtensionSupported
        {
            get
            {
                return new string[] {".exe", ".dll"};
            }
        }

        public string Description { get; private set; }
        public string CompanyName { get; private set; }
        public string Title { get; private set; }
        public VersionEx FileVersion { get; private set; }
        public string FileVersionString { get; private set; }
        /// <summary>
        /// Set from the first char of FileVersionString: '$' gives Alpha, 'B' Beta, 'V' Release,
        /// and 'S' followed by 'P' Release. Any other string falls back to Release.
        /// </summary>
        public DevelopmentStatus FileVersionDevelopmentStatus { get; private set; }
        public string Copyright { get; private set; }
        public string Trademarks { get; private set; }
        public VersionEx ProductVersion { get; private set; }
        public string ProductName { get; private set; }

        public Exe(UriInfo file)
            : base(file)
        {
            try
            {
                var lFileVersion = FileVersionInfo.GetVersionInfo(file.FullName);
                this.Description = lFileVersion.Comments;
                this.CompanyName = lFileVersion.CompanyName;
                this.Title = lFileVersion.FileDescription;
                this.Copyright = lFileVersion.LegalCopyright;
                this.Trademarks = lFileVersion.LegalTrademarks;
                this.ProductName = lFileVersion.ProductName;
                // Built from the four numeric product parts of the resource rather than from its
                // version string, then rounded.
                this.ProductVersion =
                    new VersionEx(lFileVersion.ProductMajorPart, lFileVersion.ProductMinorPart,
                                  lFileVersion.ProductBuildPart, lFileVersion.ProductPrivatePart).Round();
                // The raw string can differ from the numeric parts; it is kept so its leading
                // letter can give the status.
                this.FileVersionString = lFileVersion.FileVersion;
                this.FileVersion =
                    new VersionEx(lFileVersion.FileMajorPart, lFileVersion.FileMinorPart, lFileVersion.FileBuildPart,
                                  lFileVersion.FilePrivatePart).Round();

                // Only strings longer than 2 chars are inspected, and the letters match
                // case-insensitively: "b1.2" gives Beta and "sp3.1" gives Release.
                if (this.FileVersionString != null && this.FileVersionString.Length > 2)
                {
                    switch (Char.ToUpperInvariant(this.FileVersionString[0]))
                    {
                        case '$':
                            this.FileVersionDevelopmentStatus = DevelopmentStatus.Alpha;
                            break;
                        case 'B':
                            this.FileVersionDevelopmentStatus = DevelopmentStatus.Beta;
                            break;
                        case 'V':
                            this.FileVersionDevelopmentStatus = DevelopmentStatus.Release;
                            break;
                        case 'S':
                            if (Char.ToUpperInvariant(this.FileVersionString[1]) == 'P')
                                this.FileVersionDevelopmentStatus = DevelopmentStatus.Release;
                            break;
                    }
                }
                // A status still at Na here means no prefix matched, and Release is the default.
                if (this.FileVersionDevelopmentStatus == DevelopmentStatus.Na)
                    this.FileVersionDevelopmentStatus = DevelopmentStatus.Release;
            }
            catch
            {
                try
                {
                    // Reached only when the first path threw. Properties it had already set keep
                    // their values unless overwritten below.
                    var lRead = Assembly.ReflectionOnlyLoadFrom(file.FullName);

                    // lCount counts matched attributes, and the loop stops once seven matches have
                    // been seen.
                    int lCount = 0;

                    foreach (CustomAttributeData lData in CustomAttributeData.GetCustomAttributes(lRead))
                    {
                        if (lData.Constructor.DeclaringType == typeof (AssemblyDescriptionAttribute))
                        {
                            // Each of these attributes carries its value as its single constructor
                            // argument.
                            this.Description = (string) lData.ConstructorArguments[0].Value;
                            if (++lCount >= 7)
                                break;
                            continue;
                        }
                        if (lData.Constructor.DeclaringType == typeof (AssemblyCompanyAttribute))
                        {
                            this.CompanyName = (string) lData.ConstructorArguments[0].Value;
                            if (++lCount >= 7)
                                break;
                            continue;
                        }
                        if (lData.Constructor.DeclaringType == typeof (AssemblyTitleAttribute))
                        {
                            this.Title = (string) lData.ConstructorArguments[0].Value;
                            if (++lCount >= 7)
                                break;
                            continue;
                        }
                        if (lData.Constructor.DeclaringType == typeof (AssemblyCopyrightAttribute))
                        {
                            this.Copyright = (string) lData.ConstructorArguments[0].Value;
                            if (++lCount >= 7)
                                break;
                            continue;
                        }
                        if (lData.Constructor.DeclaringType == typeof (AssemblyTrademarkAttribute))
                        {
                            this.Trademarks = (string) lData.ConstructorArguments[0].Value;
                            if (++lCount >= 7)
                                break;
                            continue;
                        }
                        if (lData.Constructor.DeclaringType == typeof (AssemblyProductAttribute))
                        {
                            this.ProductName = (string) lData.ConstructorArguments[0].Value;
                            if (++lCount >= 7)
                                break;
                            continue;
                        }
                        if (lData.Constructor.DeclaringType == typeof (AssemblyFileVersionAttribute))
                        {
                            this.FileVersionString = (string) lData.ConstructorArguments[0].Value;
                            // In this path FileVersion comes from SearchParse of the attribute
                            // string and is not rounded.
                            this.FileVersion =
                                VersionEx.SearchParse((string) lData.ConstructorArguments[0].Value);

                            if (this.FileVersionString.Length > 2)
                            {
                                switch (Char.ToUpperInvariant(this.FileVersionString[0]))
                                {
                                    case '$':
                                        this.FileVersionDevelopmentStatus = DevelopmentStatus.Alpha;
                                        break;
                                    case 'B':
                                        this.FileVersionDevelopmentStatus = DevelopmentStatus.Beta;
                                        break;
                                    case 'V':
                                        this.FileVersionDevelopmentStatus = DevelopmentStatus.Release;
                                        break;
                                    case 'S':
                                        if (Char.ToUpperInvariant(this.FileVersionString[1]) == 'P')
                                            this.FileVersionDevelopmentStatus = DevelopmentStatus.Release;
                                        break;
                                }
                            }
                            if (this.FileVersionDevelopmentStatus == DevelopmentStatus.Na)
                                this.FileVersionDevelopmentStatus = DevelopmentStatus.Release;

                            if (++lCount >= 7)
                                break;
                            continue;
                        }
                    }

                    var lstrVersion = AssemblyAttributes.FullName(lRead).Split(',');
                    foreach (string strLv in lstrVersion)
                    {
                        string lstr = strLv.Trim();
                        if (lstr.StartsWith("Version=", StringComparison.Ordinal))
                        {
                            this.ProductVersion = VersionEx.Parse(lstr.Substring(8), '.');
                            // The loop breaks at the match only when seven attributes were already
                            // counted; otherwise the remaining parts are still scanned.
                            if (++lCount >= 8)
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Wraps whatever the fallback threw, and the first path's exception is
                    // discarded.
                    throw new Exception("Exe: Unable to have information about this file", ex);
                }
            }
        }
    }
}
