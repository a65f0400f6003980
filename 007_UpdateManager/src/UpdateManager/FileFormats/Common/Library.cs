/*
 * Plain description of a library: id, type, version, install directory, protection and authorship.
 * DevStatus starts as Na. The other members start null or at their enum zero values, Sf and
 * NoLicense.
 */
namespace UpdateManager.FileFormats.Common
{
    using SharedLibrary.Tool;
    public class Library
    {
        public string Id { get; set; }
        public LibraryTypeOption Type { get; set; }
        /// <summary>
        /// VersionString and Version are set independently; nothing here keeps them in sync.
        /// </summary>
        public string VersionString { get; set; }
        public VersionEx Version { get; set; }
        public DevelopmentStatus DevStatus { get; set; }
        public string InstallDirectory { get; set; }
        public LibraryProtectionOption Protection { get; set; }
        public string Author { get; set; }
        public string Copyright { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Library" /> class.
        /// </summary>
        public Library()
        {
            this.DevStatus = DevelopmentStatus.Na;
        }
    }
}
