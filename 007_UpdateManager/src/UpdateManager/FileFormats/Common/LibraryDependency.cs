/*
 * Parses a library dependency string of the form Name;Id;Min,Max;Text into an object whose
 * properties are mostly read-only. Versions are parsed with VersionEx.SearchParse and rounded. The
 * maximum is optional, and when present it must be strictly greater than the minimum.
 */
namespace UpdateManager.FileFormats.Common
{
    using System;
    using SharedLibrary.Tool;
    public class LibraryDependency
    {
        public string LibName { get; private set; }
        public string LibId { get; private set; }
        public string MinVersionString { get; private set; }
        public VersionEx MinVersion { get; private set; }
        public string MaxVersionString { get; private set; }
        public VersionEx MaxVersion { get; private set; }
        public string Text { get; internal set; }

        public static LibraryDependency Parse(string dependencyString)
        {
            // ^Name;Id;Min,Max;Text$
            var dependency = new LibraryDependency();

            // A null string throws here, and fewer than four ';' parts throw on the indexing
            // below.
            string[] libraryDescription = dependencyString.Split(new[] { ';' });
            dependency.LibName = libraryDescription[0];
            dependency.LibId = libraryDescription[1];
            dependency.Text = libraryDescription[3];

            string[] libraryVersionDescription = libraryDescription[2].Split(new[] { ',' });
            dependency.MinVersionString = libraryVersionDescription[0];
            dependency.MinVersion = VersionEx.SearchParse(libraryVersionDescription[0]).Round();
            // Example: 'Lib;L1;1.0;t' has one version part, so MaxVersion stays null and no upper
            // bound applies.
            if (libraryVersionDescription.Length < 2)
            {
                dependency.MaxVersionString = null;
                dependency.MaxVersion = null;
            } else {
                dependency.MaxVersionString = libraryVersionDescription[1];
                dependency.MaxVersion = VersionEx.SearchParse(libraryVersionDescription[1]).Round();
            }

            // Equal bounds such as '1.0,1.0' throw here, whereas ApplicationDependency accepts
            // them.
            if (dependency.MaxVersion != null && dependency.MaxVersion <= dependency.MinVersion)
            {
                throw new OverflowException("Dependency Min/Max version error");
            }

            return dependency;
        }
    }
}
