namespace UpdateManager.FileFormats.FuplaTemplate
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SharedLibrary.IO;
    using SharedLibrary.Tool;
    using UpdateManager.FileFormats.Common;
    using UpdateManager.Logging;
    public class FuplaTemplateFileInfo : AbstractFileInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FuplaTemplateFileInfo" /> class.
        /// </summary>
        /// <param name="fileUriInfo">The file uri.</param>
        public FuplaTemplateFileInfo(UriInfo fileUriInfo) : base(fileUriInfo)
        {
            // Starts as Na until a version string has been read.
            this.DevelopmentStatus = DevelopmentStatus.Na;
            this.InstallationDirectory = string.Empty;
        }
        public static FuplaTemplateFileInfo[] ParseDirectory(UriInfo directory)
        {
            return ParseDirectory<FuplaTemplateFileInfo>(directory);
        }
        public string Name { get { return this.FileUriInfo.Name; } }
        /// <summary>
        /// The base class sees the template id as the product id.
        /// </summary>
        public override string ProductId { get { return this.TemplateId; } }
        public string TemplateId { get; set; }
        public FuplaTemplateLibraryTypeId Type { get; set; }
        public string VersionString { get; set; }
        public VersionEx Version { get; set; }
        public string InstallationDirectory { get; set; }
        public DevelopmentStatus DevelopmentStatus { get; set; }
        public string Author { get; set; }
        public string Copyright { get; set; }
        public List<ApplicationDependency> ApplicationDependencies { get; set; }
        public List<LibraryDependency> LibraryDependencies { get; set; }
        public HashSet<string> FileNames { get; set; }
        public Dictionary<string, FuplaTemplatePageGroup> Groups { get; set; }
        public Distributor Distributor { get; set; }
        public Dictionary<string, LanguageEntry> Languages { get; set; }
        /// <summary>
        /// Null whenever Languages has not been assigned.
        /// </summary>
        public LanguageEntry DefaultLanguageEntry
        {
            get
            {
                if (this.Languages != null)
                {
                    // Returns the first dictionary entry, which throws when Languages is set but
                    // empty.
                    return this.Languages.First().Value;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns whether the validation was successfull.
        /// Note that a fuplatemplate content is valid iff
        /// it declares an application dependency to Fupla.
        /// </summary>
        /// <param name="logger"></param>
        /// <returns>True, if the fupla is valid. False otherwise.</returns>
        public override bool Validate(ILogger logger)
        {
            bool success = true;

            // Passes only when at least one application dependency has exactly the name "Sfup52";
            // the comparison is ordinal and case-sensitive. ApplicationDependencies must be set
            // before this runs, or All throws.
            if (this.ApplicationDependencies.All(dependency => dependency.AppName != "Sfup52"))
            {
                // The dependency lists stay untouched; the outcome is the returned flag plus this
                // warning.
                logger.Warning("All Fupla templates should declare an application dependency to Fupla");
                success = false;
            }

            return success;
        }
    }
}
