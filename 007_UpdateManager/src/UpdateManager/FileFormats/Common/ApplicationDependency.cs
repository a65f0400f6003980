/*
 * Parses a semicolon-separated application dependency string into a name, an optional min/max
 * version range and a text. Parse splits the string and hands the pieces to the private
 * constructor. The constructor parses each version with VersionEx.SearchParse, rounds it, and
 * rejects a range whose maximum is below the minimum.
 */
namespace UpdateManager.FileFormats.Common
{
    using System;
    using SharedLibrary.Tool;
    public class ApplicationDependency
    {
        private ApplicationDependency(string appName, string minVersionString, string maxVersionString, string text)
        {
            this.AppName = appName;
            this.MinVersionString = minVersionString;
            if (minVersionString != null)
            {
                this.MinVersion = SharedLibrary.Tool.VersionEx.SearchParse(minVersionString).Round();
            }

            this.MaxVersionString = maxVersionString;
            if (maxVersionString != null)
            {
                this.MaxVersion = SharedLibrary.Tool.VersionEx.SearchParse(maxVersionString).Round();
                // Equal bounds pass here; only a maximum strictly below the minimum throws,
                // whereas LibraryDependency also rejects equal bounds.
                if (this.MaxVersion != null && this.MaxVersion < this.MinVersion)
                {
                    throw new OverflowException("App Min/Max version error");
                }
            }

            this.Text = text;
        }
        public string AppName { get; private set; }
        public string MinVersionString { get; private set; }
        public VersionEx MinVersion { get; internal set; }
        public string MaxVersionString { get; internal set; }
        public VersionEx MaxVersion { get; internal set; }
        public string Text { get; internal set; }

        public static ApplicationDependency Parse(string appVersionString)
        {
            // Null or empty input yields null rather than throwing; any other input needs at least
            // three ';' parts, or the indexing below throws.
            if (!string.IsNullOrEmpty(appVersionString))
            {
                // ^AppName;MinVersion,MaxVersion;Text$
                string[] appDescriptions = appVersionString.Split(new[] { ';' });
                string appName = appDescriptions[0];
                string text = appDescriptions[2];

                string[] appVersionDescriptions = appDescriptions[1].Split(new[] { ',' });
                string maxVersionString = null;
                string minVersionString = appVersionDescriptions[0];
                // Example: 'App;1.0,2.0;note' gives min '1.0' and max '2.0'; 'App;1.0;note' leaves
                // MaxVersion null, so no upper bound is set.
                if (appVersionDescriptions.Length > 1)
                {
                    maxVersionString = appVersionDescriptions[1];
                }

                return new ApplicationDependency(appName, minVersionString, maxVersionString, text);
            }
            return null;
        }
    }
}
