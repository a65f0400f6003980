/*
 * Helpers for reading version strings and normalising product ids in file formats. GetVersion
 * parses the numeric version and derives a development status from the first character of the
 * string; the caller can make that status required. CreateValidProductId maps any string to
 * uppercase letters and underscores.
 */
namespace UpdateManager.FileFormats.Common
{
    using System;
    using System.Text;
    using SharedLibrary.Tool;
    public static class FileFormatHelpers
    {
        public static bool GetVersion(string versionString, bool developmentStatusIsRequired, out VersionEx version, out DevelopmentStatus developmentStatus)
        {
            version = VersionEx.SearchParse(versionString).Round();
            developmentStatus = DevelopmentStatus.Na;
            // Strings of two characters or fewer never get a status, so they throw when a status
            // is required.
            if (versionString.Length > 2)
            {
                // A lowercase first letter throws outright, so only uppercase or non-letter
                // prefixes reach the switch below.
                if (char.IsLower(versionString[0]))
                {
                    throw new Exception(string.Format("Version default format don't accept lower case char in '{0}'", versionString));
                }
                switch (char.ToUpperInvariant(versionString[0]))
                {
                    case '$':
                        developmentStatus = DevelopmentStatus.Alpha;
                        break;
                    case 'B':
                        developmentStatus = DevelopmentStatus.Beta;
                        break;
                    case 'V':
                        developmentStatus = DevelopmentStatus.Release;
                        break;
                    // 'S' counts as Release only when followed by 'P' in either case; for example
                    // 'SP1.2' is Release, while 'SX1.2' stays Na.
                    case 'S':
                        if (char.ToUpperInvariant(versionString[1]) == 'P')
                        {
                            developmentStatus = DevelopmentStatus.Release;
                        }
                        break;
                }
            }

            if (developmentStatus == DevelopmentStatus.Na)
            {
                if (developmentStatusIsRequired)
                {
                    throw new Exception(string.Format("Version format unknown '{0}'", versionString));
                }
            }

            // Returns true on every path that completes; failures surface only as exceptions.
            return true;
        }

        public static string CreateValidProductId(string productId)
        {
            if (productId != null)
            {
                var productIdValidated = new StringBuilder();

                foreach (char sourceLetter in productId)
                {
                    char targetLetter = char.ToUpperInvariant(sourceLetter);
                    // Example: 'my-lib2' becomes 'MY_LIB_'. Each digit or punctuation character
                    // turns into one underscore, so the length is preserved.
                    if ((targetLetter >= 'A' && targetLetter <= 'Z') || targetLetter == '_')
                    {
                        productIdValidated.Append(targetLetter);
                    } else {
                        productIdValidated.Append('_');
                    }
                }

                return productIdValidated.ToString();
            }

            return null;
        }
    }
}
