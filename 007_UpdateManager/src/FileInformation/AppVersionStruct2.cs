/*
 * Holds one compatible-application entry: an id, a minimum version, an optional maximum version
 * and a text, each checked by its property setter before it is stored. Every version is kept
 * twice, as a parsed VersionEx and as a string, and whichever setter is used updates both so the
 * pair stays consistent. The setters keep the minimum from rising above the maximum, so the
 * minimum has to be set before the maximum, as both constructors do. A failed check throws before
 * any field changes, which leaves the previous values in place.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using SharedLibrary.Tool;

namespace FileInformation
{
    /// <summary>
    /// Represent an application to which the release file is compatible
    /// </summary>
    public class AppVersionStruct2
    {
        private string _appId;
        /// <summary>
        /// _minVersion and _minVersionString are only written together, by the two minimum setters;
        /// the maximum pair is handled the same way and may be null on both sides.
        /// </summary>
        private VersionEx _minVersion;
        private string _minVersionString;
        private VersionEx _maxVersion;
        private string _maxVersionString;
        private string _text;

        /// <summary>
        /// New instance see ExeFileVersion v4.0
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="FormatException"></exception>
        /// <exception cref="DataException"></exception>
        public AppVersionStruct2(string appId, string minVersionString, string maxVersionString, string text)
        {
            // Order matters: with no maximum set yet, the minimum passes its range check, and the
            // maximum set next is checked against it; a null maxVersionString leaves the maximum
            // unset.
            AppId = appId;
            MinVersionString = minVersionString;
            MaxVersionString = maxVersionString;
            Text = text;
        }
        /// <summary>
        /// New instance see ExeFileVersion v4.0
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="FormatException"></exception>
        /// <exception cref="DataException"></exception>
        public AppVersionStruct2(string appId, VersionEx minVersion, VersionEx maxVersion, string text)
        {
            // Same order as the string overload; minVersion must not be null, while maxVersion may
            // be.
            AppId = appId;
            MinVersion = minVersion;
            MaxVersion = maxVersion;
            Text = text;
        }

        /// <summary>
        /// Getter/setter for application id
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="FormatException"></exception>
        public string AppId
        {
            get
            {
                return _appId;
            }
            set
            {
                // Null gives ArgumentNullException, so the next test can only fail on an empty
                // string or on one containing ';'.
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                if ((string.IsNullOrEmpty(value)) || (value.Contains(";")))
                {
                    throw new FormatException("Format application dependency error. 1st field must be not empty and contain no char ';'");
                }
                _appId = value;
            }
        }

        /// <summary>
        /// Getter/setter for min version
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="DataException"></exception>
        public VersionEx MinVersion
        {
            get
            {
                return _minVersion;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                // Equal versions are accepted and only a strictly greater minimum is rejected,
                // e.g. 2.0 against a maximum of 1.5 throws ConstraintException, which derives from
                // DataException.
                if ((_maxVersion != null) && (value > _maxVersion))
                {
                    throw new ConstraintException("Application dependency error. MinVersion is greater to MaxVersion");
                }
                _minVersion = value;
                // The string form is rebuilt from the parsed value with '.' separators and the
                // invariant culture, so it may differ in text from a string given earlier.
                _minVersionString = value.ToString('.', CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Getter/setter for min version as string
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="DataException"></exception>
        /// <exception cref="FormatException"></exception>
        public string MinVersionString
        {
            get
            {
                return _minVersionString;
            }
            set
            {
                // An empty string also throws ArgumentNullException here, not FormatException.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException();
                }
                if ((value.Contains(";")) || (value.Contains(",")))
                {
                    throw new FormatException("Format application dependency error. Version must be not empty and contain no char ';' neither ','");
                }
                VersionEx minVersion;
                // TryParseVersion reports failure by returning an exception instead of throwing
                // it; that exception becomes the inner exception of the FormatException below.
                Exception e = LanverexLin.TryParseVersion(value, out minVersion);
                if (e != null)
                {
                    throw new FormatException(string.Format("Format error on version string"), e);
                }
                if ((_maxVersion != null) && (minVersion > _maxVersion))
                {
                    throw new ConstraintException("Application dependency error. MinVersion is greater to MaxVersion");
                }
                _minVersion = minVersion;
                // The caller's text is kept as given, unlike the MinVersion setter, which stores a
                // reformatted string.
                _minVersionString = value;
            }
        }

        /// <summary>
        /// Getter/setter for max version
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="DataException"></exception>
        public VersionEx MaxVersion
        {
            get
            {
                return _maxVersion;
            }
            set
            {
                // Null clears the maximum and skips the range check; otherwise the same strict
                // comparison applies, so a minimum and maximum of 1.5 and 1.5 are allowed.
                if ((value != null) && (_minVersion > value))
                {
                    throw new ConstraintException("Application dependency error. MinVersion is greater to MaxVersion");
                }
                _maxVersion = value;
                if(value==null)
                {
                    _maxVersionString = null;
                }
                else
                {
                    _maxVersionString = value.ToString('.', CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Getter/setter for max version as string
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="DataException"></exception>
        /// <exception cref="FormatException"></exception>
        public string MaxVersionString
        {
            get
            {
                return _maxVersionString;
            }
            set
            {
                // maxVersion stays null when value is null, so a null string clears both maximum
                // fields without any parsing.
                VersionEx maxVersion = null;
                if (value != null)
                {
                    if ((value.Contains(";")) || (value.Contains(",")))
                    {
                        throw new FormatException("Format application dependency error. Version must be not empty and contain no char ';' neither ','");
                    }
                    Exception e = LanverexLin.TryParseVersion(value, out maxVersion);
                    if (e != null)
                    {
                        throw new FormatException(string.Format("Format error on version string"), e);
                    }
                }
                if ((maxVersion != null) && (_minVersion > maxVersion))
                {
                    throw new ConstraintException("Dependency error. MinVersion is greater to MaxVersion");
                }
                _maxVersion = maxVersion;
                // Stores the caller's text unchanged, as MinVersionString does.
                _maxVersionString = value;
            }
        }

        /// <summary>
        /// Getter/setter for text block attenched to application description
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="FormatException"></exception>
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                // Tab is the only control character allowed, so any line break (CR or LF) is
                // rejected; an empty string passes.
                if (value.Any(c => (char.IsControl(c)) && (c != '\t')))
                {
                    throw new FormatException("Inifile Format error. Contain an control char (except tab)");
                }
                _text = value;
            }
        }
    }
}
