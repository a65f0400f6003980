/*
 * Holds one dependency entry: a library name, an id, a minimum version, an optional maximum
 * version and a free text. Every setter validates its input and throws on a bad format, or when
 * the minimum would exceed the maximum. Each version is kept both as a VersionEx and as a string,
 * and setting either form updates the other. Both constructors assign the minimum before the
 * maximum, so the range check runs once, when the maximum is set.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using SharedLibrary.Tool;

namespace FileInformation
{
    public class DependencyStruct
    {
        private string _libName;
        private string _libId;
        private VersionEx _minVersion;
        private string _minVersionString;
        private VersionEx _maxVersion;
        private string _maxVersionString;
        private string _text;
        /// <summary>
        /// While no maximum is set yet, the minimum setter skips its range check; the maximum
        /// setter then compares against the minimum already stored.
        /// </summary>
        public DependencyStruct(string libName, string libId, string minVersionString, string maxVersionString, string text)
        {
            this.LibName = libName;
            this.LibId = libId;
            this.MinVersionString = minVersionString;
            this.MaxVersionString = maxVersionString;
            this.Text = text;
        }

        public DependencyStruct(string libName, string libId, VersionEx minVersion, VersionEx maxVersion, string text)
        {
            this.LibName = libName;
            this.LibId = libId;
            this.MinVersion = minVersion;
            this.MaxVersion = maxVersion;
            this.Text = text;
        }

        public string LibName
        {
            get
            {
                return _libName;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                // Besides being non-empty, the name may not contain ';'.
                if(String.IsNullOrEmpty(value) || value.Contains(";"))
                    throw new FormatException("Format dependency error. 1st field (LibName) must be not empty and contain no char ';'");
                _libName = value;
            }
        }

        public string LibId
        {
            get
            {
                return _libId;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                // The id must pass LanverexLin.PcdIsInternalSymbolValid with its second argument
                // true.
                if(!LanverexLin.PcdIsInternalSymbolValid(value, true))
                    throw new FormatException("Format dependency error. 2nd field (LibId) must be a valid internal symbol name");
                _libId = value;
            }
        }

        public VersionEx MinVersion
        {
            get
            {
                return _minVersion;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                if (_maxVersion != null && value > _maxVersion)
                    throw new ConstraintException("Dependency error. MinVersion is greater to MaxVersion");
                _minVersion = value;
                // Setting the VersionEx rebuilds the string with '.' and the invariant culture,
                // whereas MinVersionString keeps the text exactly as given.
                _minVersionString = value.ToString('.', CultureInfo.InvariantCulture);
            }
        }
        public string MinVersionString
        {
            get
            {
                return _minVersionString;
            }
            set
            {
                // Null and empty strings both throw ArgumentNullException.
                if(String.IsNullOrEmpty(value))
                    throw new ArgumentNullException();
                if(value.Contains(";") || value.Contains(","))
                    throw new FormatException("Format dependency error. Version must be not empty and contain no char ';' neither ','");
                VersionEx lmin;
                // TryParseVersion reports failure by returning an exception rather than a bool;
                // that exception becomes the inner exception here.
                var ex = LanverexLin.TryParseVersion(value, out lmin);
                if (ex != null)
                    throw new FormatException("Format error on version string", ex);
                if (_maxVersion != null && lmin > _maxVersion)
                    throw new ConstraintException("Dependency error. MinVersion is greater to MaxVersion");
                _minVersion = lmin;
                _minVersionString = value;
            }
        }

        public VersionEx MaxVersion
        {
            get
            {
                return _maxVersion;
            }
            set
            {
                if (value != null && _minVersion > value)
                    throw new ConstraintException("Dependency error. MinVersion is greater to MaxVersion");
                _maxVersion = value;
                // Null clears both the version and its string, removing the upper bound.
                if (value == null)
                {
                    _maxVersionString = null;
                }else
                    _maxVersionString = value.ToString('.', CultureInfo.InvariantCulture);
            }
        }
        public string MaxVersionString
        {
            get
            {
                return _maxVersionString;
            }
            set
            {
                VersionEx lmax = null;
                // Any non-null value must contain no ';' or ',', must parse, and must not be below
                // MinVersion.
                if(value != null)
                { // Allow null value to erase field
                    if(value.Contains(";") || value.Contains(","))
                        throw new FormatException("Format dependency error. Version must be not empty and contain no char ';' neither ','");
                    var ex = LanverexLin.TryParseVersion(value, out lmax);
                    if (ex != null)
                        throw new FormatException("Format error on version string", ex);
                }
                if (lmax != null && _minVersion > lmax)
                    throw new ConstraintException("Dependency error. MinVersion is greater to MaxVersion");
                _maxVersion = lmax;
                _maxVersionString = value;
            }
        }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                // Every control char except tab is rejected, so line breaks cannot appear in the
                // text.
                if(value.Any(c => char.IsControl(c) && c != '\t'))
                    throw new FormatException("Inifile Format error. Contain an control char (except tab)");
                _text = value;
            }
        }
    }
}
