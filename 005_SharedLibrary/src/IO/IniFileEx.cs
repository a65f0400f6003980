using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using SharedLibrary.Tool;

namespace SharedLibrary.IO {
    /// <summary>
    /// Format:
    /// \xXXXX \n \r LF CR CRLF
    /// sAbc[ ]?=[\t@]m@0x200998:1(0x0018[,0x8a]) ;...
    /// </summary>
    public class IniFileEx : Dictionary<string, IniFileEx.Section>, ICloneable, IEquatable<IniFileEx>, SharedLibrary.Tool.IDisposable, System.IDisposable {
        #region Exception
        private const string CommentSeparatorException = "Comment separator can be only ';' or  '#'";
        #endregion Exception
        
        #region Ctor-Dtor-Dispose
        /// <summary>
        /// The finalizer only clears event handlers. It neither disposes sections nor raises
        /// OnDisposed.
        /// </summary>
        ~IniFileEx() {
            Dispose(false);
        }

        public bool IsDisposed { get; private set; }

        public event PropertyChangedEventHandler OnDisposed;

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing) {
            // Handlers on the sections are detached first. Disposing a section raises its
            // OnDisposed, and a handler still attached would remove it from this dictionary while
            // Values is being enumerated.
            foreach (Section key in Values)
                key.OnDisposed -= DoSectionDisposed;
            // Subscribers are dropped on every Dispose call, including the finalizer path.
            OnCollectionChanged = null;
            OnCollectionChanging = null;
            OnCommentChanged = null;
            OnCommentChanging = null;

            // Sections are disposed and OnDisposed is raised at most once, and never from the
            // finalizer.
            if (disposing && !IsDisposed) {
                foreach (Section section in Values)
                    section.Dispose();
                IsDisposed = true;
                if (OnDisposed != null)
                    OnDisposed(this, new PropertyChangedEventArgs(false));
            }
            OnDisposed = null;
        }
        #endregion Ctor-Dtor-Dispose

        #region property

        /// <summary>
        /// Fixed at construction and matched by the key comparer. Every section added must carry
        /// the same value, and sections pass it on to their properties.
        /// </summary>
        public readonly bool NameCaseSensitive;

        /// <summary>
        /// Changing handlers get the new value and may cancel. Changed handlers get the previous
        /// one. Every observable member of the nested classes follows this pattern.
        /// </summary>
        public event PropertyChangingCancelEventHandler OnCommentChanging;
        public event PropertyChangedEventHandler OnCommentChanged;
        /// <summary>
        /// May hold several lines. ToString writes each one as its own comment line.
        /// </summary>
        public string Comment {
            get { return _comment; }
            set {
                if(IsDisposed) throw new ObjectDisposedException(GetType().Name);
                // An ordinally equal value raises no events.
                if(String.Compare(_comment, value, StringComparison.Ordinal) == 0) return;
                if(OnCommentChanging != null) {
                    var oE = new PropertyChangingCancelEventArgs(value);
                    OnCommentChanging(this, oE);
                    if(oE.Cancel) return;
                }

                var oCurrent = new PropertyChangedEventArgs(_comment);
                _comment = value;

                if(OnCommentChanged != null) OnCommentChanged(this, oCurrent);
            }
        }
        private string _comment;

        #endregion property

        #region Ctor

        /// <summary>
        /// These base-class constructors cannot be called from outside and throw if reached. Each
        /// public constructor below pairs the comparer with NameCaseSensitive.
        /// </summary>
        private IniFileEx(IDictionary<string, Section> dictionary) { throw new ApplicationException(); }
        private IniFileEx(IEqualityComparer<string> comparer) { throw new ApplicationException(); }
        private IniFileEx(IDictionary<string, Section> dictionary, IEqualityComparer<string> comparer) { throw new ApplicationException(); }
        private IniFileEx(int capacity, IEqualityComparer<string> comparer) { throw new ApplicationException(); }
        private IniFileEx(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) { throw new ApplicationException(); }
        private IniFileEx(int capacity) { throw new ApplicationException(); }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="iniFileEx"></param>
        public IniFileEx(IniFileEx iniFileEx)
            : base(iniFileEx.Count, StringComparer.Create(CultureInfo.InvariantCulture, !iniFileEx.NameCaseSensitive)) {
            // Set before the sections are added, because Add rejects a section whose
            // NameCaseSensitive differs from the file's.
            NameCaseSensitive = iniFileEx.NameCaseSensitive;
            Comment = iniFileEx.Comment;
            // Each section is copied deeply, down to its values. Event subscriptions of the source
            // are not carried over.
            foreach (var pairSectionKey in iniFileEx)
                Add(new Section(pairSectionKey.Value));
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="iniFileEx"></param>
        /// <param name="sectionSelector"></param>
        /// <param name="propertySelector"></param>
        public IniFileEx(IniFileEx iniFileEx, Func<KeyValuePair<string, Section>, string> sectionSelector, Func<KeyValuePair<string, Property>, string> propertySelector)
            : base(iniFileEx.Count, StringComparer.Create(CultureInfo.InvariantCulture, !iniFileEx.NameCaseSensitive)) {
            // Set before the sections are added, because Add rejects a section whose
            // NameCaseSensitive differs from the file's.
            NameCaseSensitive = iniFileEx.NameCaseSensitive;
            Comment = iniFileEx.Comment;

            // With a selector, the copy is filled in the selector's order. propertySelector is
            // passed on to order each section's properties the same way. Null for either keeps the
            // source order.
            if (sectionSelector != null)
                foreach (var pairSectionKey in iniFileEx.OrderBy(sectionSelector))
                    Add(new Section(pairSectionKey.Value, propertySelector));
            else
                foreach (var pairSectionKey in iniFileEx)
                    Add(new Section(pairSectionKey.Value, propertySelector));
        }

        /// <summary>
        /// Ini file constructor
        /// </summary>
        public IniFileEx()
            : base(StringComparer.Create(CultureInfo.InvariantCulture, true)) {
            Comment = String.Empty;
            NameCaseSensitive = false;
        }

        /// <summary>
        /// Ini file constructor
        /// </summary>
        public IniFileEx(string comment)
            : base(StringComparer.Create(CultureInfo.InvariantCulture, true)) {
            Comment = comment;
            NameCaseSensitive = false;
        }

        /// <summary>IniFileEx constructor
        /// </summary>
        /// <param name="nameCaseSensitive">True if we distinguish Uppercase or Lowercase of section and property names, False for case unsensitive</param>
        public IniFileEx(string comment, bool nameCaseSensitive)
            : base(StringComparer.Create(CultureInfo.InvariantCulture, !nameCaseSensitive)) {
            Comment = comment;
            NameCaseSensitive = nameCaseSensitive;
        }
        #endregion Ctor

        #region ICloneable Members

        public object Clone() {
            return new IniFileEx(this);
        }

        #endregion ICloneable Members

        #region General function
        /// <summary>
        /// A section disposed from outside is taken out of this file. Remove raises the usual
        /// events, and a listener can cancel it.
        /// </summary>
        private void DoSectionDisposed(object sender, PropertyChangedEventArgs args) {
            Remove(((Section)sender).Name);
        }

        /// <summary>
        /// Section find
        /// </summary>
        /// <param name="key">Section name example: [SECTION]. The section has to exist to be replaced</param>
        public new Section this[string key] {
            get { return base[key]; }
            set {
                if(IsDisposed) throw new ObjectDisposedException(GetType().Name);
                if(value == null) throw new ArgumentNullException("key");
                if(value.IsDisposed) throw new ObjectDisposedException(value.GetType().Name);
                if(value.NameCaseSensitive != NameCaseSensitive) throw new ArgumentException(String.Format("The section [{0}] have to be like the inifile {1}", key, value.NameCaseSensitive ? "Case Sensitive" : "Case Unsensitive"));
                Section pCurrent;
                // The section is looked up by value.Name, and key is used only in messages. The
                // entry replaced is the one carrying the new section's name.
                if(!TryGetValue(value.Name, out pCurrent)) throw new KeyNotFoundException(String.Format("Section key [{0}] not found", key));

                if(OnCollectionChanging != null) {
                    var oE = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Replace, new Dictionary<string, Section> {{value.Name, value}}, new Dictionary<string, Section> {{pCurrent.Name, pCurrent}});
                    OnCollectionChanging(this, oE);
                    if(oE.Cancel) return;
                }


                // Unsubscribe before disposing the replaced section. Otherwise its OnDisposed
                // would reach DoSectionDisposed and remove the entry under this same name.
                pCurrent.OnDisposed -= DoSectionDisposed;
                pCurrent.Dispose();
                base[value.Name] = value;
                value.OnDisposed += DoSectionDisposed;

                if(OnCollectionChanged != null) OnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new Dictionary<string, Section> { { value.Name, value } }, new Dictionary<string, Section> { { pCurrent.Name, pCurrent } }));
            }
        }

        public event CollectionChangingCancelEventHandler OnCollectionChanging;
        public event CollectionChangedEventHandler OnCollectionChanged;

        #endregion General function

        #region function use only by IOBytes

        public Section Add(string name) {
            var oSection = new Section(name, NameCaseSensitive);
            Add(oSection);
            return oSection;
        }

        public Section Add(string name, string comment, string commentAtEndSection) {
            var oSection = new Section(name, comment, commentAtEndSection, NameCaseSensitive);
            Add(oSection);
            return oSection;
        }

        public void Add(string key, Section section) {
            if(key == null) throw new ArgumentNullException("key");
            if(section == null) throw new ArgumentNullException("section");
            // The key must match the section name under the file's case rule: 'Main' and 'MAIN'
            // pass only when names are case-insensitive.
            if(!section.Name.Equals(key, NameCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase)) throw new ArgumentException(String.Format("Difference between key and the section name: [{0}] ; [{1}]", key, section.Name));

            Add(section);
        }
        #endregion function use only by IOBytes

        #region inherited
        /// <summary>
        /// Add the section
        /// </summary>
        /// <param name="section">Section key \r ']' ou '[', [END] COMMENT CURSOR \r \n</param>
        public void Add(Section section) {
            if(IsDisposed) throw new ObjectDisposedException(GetType().Name);
            if(section == null) throw new ArgumentNullException("section");
            if(section.NameCaseSensitive != NameCaseSensitive) throw new ArgumentException(String.Format("Difference between inifile and section [{0}] for field NameCaseSensitive", section.Name));
            // Names are unique in a file. Replacing an existing section goes through the indexer.
            if(ContainsKey(section.Name)) throw new ArgumentException(String.Format("An section with the same name [{0}] already exists", section.Name));

            if(OnCollectionChanging != null) {
                var oE = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Add, new Dictionary<string, Section> { { section.Name, section } });
                OnCollectionChanging(this, oE);
                if(oE.Cancel) return;
            }


            // Subscribed before insertion, so that disposing the section later removes it from
            // this file.
            section.OnDisposed += DoSectionDisposed;
            base.Add(section.Name, section);
            if(OnCollectionChanged != null) OnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new Dictionary<string, Section> { { section.Name, section } }));
        }

        public new void Clear() {
            if(IsDisposed) throw new ObjectDisposedException(GetType().Name);

            if(OnCollectionChanging != null) {
                var oE = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, this);
                OnCollectionChanging(this, oE);
                if(oE.Cancel) return;
            }

            // Sections are disposed before OnCollectionChanged runs, so listeners get a deep copy
            // taken beforehand. The copy is skipped when nobody listens.
            IniFileEx oOld = null;
            if(OnCollectionChanged != null) oOld = new IniFileEx(this);


            foreach(var pSectionKey in Values) {
                pSectionKey.OnDisposed -= DoSectionDisposed;
                pSectionKey.Dispose();
            }

            base.Clear();
            if(oOld != null) OnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oOld));
        }

        public new bool Remove(string name) {
            if(IsDisposed) throw new ObjectDisposedException(GetType().Name);

            Section pSection;
            if(!TryGetValue(name, out pSection))
                return false;

            if(OnCollectionChanging != null) {
                var oE = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, new Dictionary<string, Section> {{pSection.Name, pSection}});
                OnCollectionChanging(this, oE);
                if(oE.Cancel) return false;
            }

            // Detach before Dispose so that disposing does not re-enter Remove through
            // DoSectionDisposed and raise the remove events a second time.
            pSection.OnDisposed -= DoSectionDisposed;
            pSection.Dispose();
            base.Remove(name);
            if(OnCollectionChanged != null) OnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new Dictionary<string, Section> { { pSection.Name, pSection } }));
            return true;
        }
        #endregion inherited

        /// <summary>
        /// Find property in the specified section
        /// </summary>
        /// <param name="sectionName">Section name. Case sensitionlity follow the field NameCaseSensitive</param>
        /// <param name="propertyName">Property name. Case sensitionlity follow the field NameCaseSensitive</param>
        /// <returns>Property value. <see langword="null"/> if not find property or find section with property <see langword="null"/> value</returns>
        /// <exception cref="ArgumentNullException">if <paramref name="section"/> or <paramref name="propertyName"/> is null</exception>
        public string GetProperty(string sectionName, string propertyName) {
            // Goes through Property.GetValue, so looking up a multi-value property trims it to its
            // first value. Null comes back when the section or property is missing, or when a
            // listener cancels that trim.
            var pCurrent = GetPropertyValue(sectionName, propertyName);
            if(pCurrent != null) return pCurrent.Text;
            return null;
        }

        /// <summary>
        /// Find property in the specified section
        /// </summary>
        /// <param name="sectionName">Section name. Case sensitionlity follow the field NameCaseSensitive</param>
        /// <param name="propertyName">Property name. Case sensitionlity follow the field NameCaseSensitive</param>
        /// <returns>property value</returns>
        /// <exception cref="ArgumentNullException">if <paramref name="section"/> or <paramref name="propertyName"/> is null</exception>
        public Value GetPropertyValue(string sectionName, string propertyName) {
            // Empty names are refused like null ones, both with ArgumentNullException.
            if(String.IsNullOrEmpty(sectionName) || String.IsNullOrEmpty(propertyName)) throw new ArgumentNullException();

            Section oSection;
            if(TryGetValue(sectionName, out oSection))
                return oSection.GetPropertyValue(propertyName);

            return null;
        }

        /// <summary>
        /// Set property [ refer to the excepion for detail. This function doesn't have exception ]
        /// </summary>
        /// <param name="sectionName">Section name</param>
        /// <param name="propertyName">Property name</param>
        /// <param name="text">Property value</param>
        /// <returns>The value setted</returns>
        /// <exception cref="ObjectDisposedException">if the section is not valid.</exception>
        /// <exception cref="ObjectDisposedException">if the property is not valid.</exception>
        /// <exception cref="ArgumentNullException">if <paramref name="sectionName"/> or <paramref name="propertyName"/> is null</exception>
        /// <exception cref="ArgumentOutOfRangeException">if param value is <see langword="null"/> but it isn't the empty property.</exception>
        public Value SetProperty(string sectionName, string propertyName, string text) {
            if(String.IsNullOrEmpty(sectionName) || String.IsNullOrEmpty(propertyName)) throw new ArgumentNullException();

            Section pSection;
            if(!TryGetValue(sectionName, out pSection)) {
                // Deleting from a missing section does nothing and returns null. No section is
                // created.
                if(text == null) return null;
                // Otherwise a missing section is created with the file's case rule.
                pSection = Add(sectionName);
            }

            // A null text deletes the property, and deletes the section too once it has no
            // properties left.
            if(text == null) {
                pSection.Remove(propertyName);
                if (pSection.Count == 0) Remove(sectionName);
                return null;
            }

            // An existing property is collapsed to one value holding this text (see
            // Property.SetText).
            return pSection.SetProperty(propertyName, text);
        }

        /// <summary>
        /// Set property [ refer to the excepion for detail. This function doesn't have exception ]
        /// </summary>
        /// <param name="sectionName">Section name</param>
        /// <param name="propertyName">Property name</param>
        /// <param name="text">Property value</param>
        /// <param name="comment">Properte comment; omit it to keep the current comment</param>
        /// <returns>The value setted</returns>
        /// <exception cref="ObjectDisposedException">if the section is not valid.</exception>
        /// <exception cref="ObjectDisposedException">if the property is not valid.</exception>
        /// <exception cref="ArgumentNullException">if <paramref name="sectionName"/> or <paramref name="propertyName"/> is null</exception>
        /// <exception cref="ArgumentOutOfRangeException">if param value is <see langword="null"/> but it isn't the empty property.</exception>
        public Value SetProperty(string sectionName, string propertyName, string text, string comment) {
            if(String.IsNullOrEmpty(sectionName) || String.IsNullOrEmpty(propertyName)) throw new ArgumentNullException();

            Section pSection;
            if(!TryGetValue(sectionName, out pSection)) {
                if(text == null) return null;
                // Here the comment is the value's end-of-line comment, not Property.Comment.
                return Add(sectionName).SetProperty(propertyName, text, comment);
            }

            if(text == null) {
                pSection.Remove(propertyName);
                if(pSection.Count == 0) Remove(sectionName);
                return null;
            }

            return pSection.SetProperty(propertyName, text, comment);
        }

        /// <summary>
        /// ToString default
        /// </summary>
        /// <returns></returns>
        public new string ToString() {
            // Declared with new, so only calls through an IniFileEx reference land here.
            // Object-typed calls and string formatting use the inherited ToString. Defaults: Abort
            // on repeated values, no escaping, trimmed text, value comments not written, and ';'
            // as the separator.
            return ToString(OptionDuplicateName.Abort, false, false, false, ';');
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="duplicateNameAction">What to do when a section contain the same name properties.</param>
        /// <param name="escapeChar">\ become \\, CR become \r, LF become \n and TAB become \t, ...,  when it doesn't seem to be a comment.</param>
        /// <param name="spacePreserve">All space at the beginning and at the end of text will be kept anyway.</param>
        /// <param name="propertyAcceptComment">Property can contain comment, text can't contain LF CRLF or CR followe by comment separator (';' or '#').</param>
        /// <param name="commentSeparator">' or #, all comment with the separater is a comment until the end of the line.</param>
        /// <returns></returns>
        public string ToString(OptionDuplicateName duplicateNameAction, bool escapeChar, bool spacePreserve, bool propertyAcceptComment, char commentSeparator) {
            // Checked before any output is built.
            if(commentSeparator != ';' && commentSeparator != '#') throw new FormatException(CommentSeparatorException);

            var oData = new StringBuilder();
            // The file comment becomes one comment line per line of text, then a line break
            // separates it from the first section. A comment made only of line breaks produces
            // nothing.
            if(Comment != null) {
                oData.Append(ToStringCommentMultiline(Comment, commentSeparator));
                if(oData.Length != 0) oData.AppendLine();
            }

            Section oSection;
            // The unnamed section is written before all named ones, so its entries follow the file
            // comment and precede every named header.
            if(TryGetValue(String.Empty, out oSection))
                oData.Append(oSection.ToString(duplicateNameAction, escapeChar, spacePreserve, propertyAcceptComment, commentSeparator));
            foreach (var pSection in Values.Where(section => section.Name.Length != 0)) {
                oSection = pSection;
                if(oSection == null) {
                    oSection = new Section(String.Empty, null, null, NameCaseSensitive);
                    base[String.Empty] = oSection;
                }
                oData.Append(oSection.ToString(duplicateNameAction, escapeChar, spacePreserve, propertyAcceptComment, commentSeparator));
            }

            return oData.ToString();
        }

        /// <summary>
        /// Convert a text in the buffer readable by the parser for fraction multiline comment
        /// </summary>
        /// <param name="text"></param>
        /// <param name="commentSeparator">Char separator</param>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <see langword="null"/>.</exception>
        internal static string ToStringCommentMultiline(string text, char commentSeparator) {
            if(text == null) throw new ArgumentNullException("text");
            var oBuffer = new StringBuilder();

            // Line breaks at both ends are dropped, so no empty comment lines come first or last.
            var iStart = 0;
            var iEnd = text.Length;
            while(iStart < iEnd && (text[iStart] == '\r' || text[iStart] == '\n')) iStart++;
            while(iEnd > iStart && (text[iEnd - 1] == '\r' || text[iEnd - 1] == '\n')) iEnd--;

            // Each line gets the separator in front. A CRLF or LFCR pair counts as one break, and
            // an empty line inside the text stays empty. Example with ';': 'a\r\n\r\nb' becomes
            // ';a', an empty line and ';b', each followed by a line break, which Parse reads back
            // as 'a\r\n\r\nb'.
            var bFirst = true;
            for(var iIndex = iStart; iIndex < iEnd; iIndex++) {
                var cChar = text[iIndex];
                switch(cChar) {
                case '\r':
                    if(iIndex < text.Length && text[iIndex + 1] == '\n') iIndex++;
                    bFirst = true;
                    oBuffer.AppendLine();
                    continue;
                case '\n':
                    if(iIndex < text.Length && text[iIndex + 1] == '\r') iIndex++;
                    bFirst = true;
                    oBuffer.AppendLine();
                    continue;
                default:
                    if(bFirst) {
                        oBuffer.Append(commentSeparator);
                        bFirst = false;
                    }
                    oBuffer.Append(cChar);
                    break;
                }
            }

            // A final line break is added only when something was written, so an empty result
            // stays empty.
            if(oBuffer.Length != 0) oBuffer.AppendLine();
            return oBuffer.ToString();
        }

        /// <summary>
        /// Save the inifile
        /// </summary>
        /// <param name="ui">This created object is <see cref="WinApiAccess.My.Computer.FileSystem.FileInfo">IO.FileInfo</see></param>
        /// <param name="encoding">The encoding use to save</param>
        public void Save(UriInfo ui, Encoding encoding) {
            Save(ui, encoding, OptionDuplicateName.Abort, false, false, false, ';');
        }

        /// <summary>
        /// Save the inifile
        /// </summary>
        /// <param name="ui">This created object is <see cref="WinApiAccess.My.Computer.FileSystem.FileInfo">IO.FileInfo</see></param>
        /// <param name="encoding">The encoding use to save</param>
        /// <param name="duplicateNameAction">What to do when a section contain the same name properties.</param>
        /// <param name="escapeChar">\ become \\, CR become \r, LF become \n and TAB become \t, ...,  when it doesn't seem to be a comment.</param>
        /// <param name="spacePreserve">All space at the beginning and at the end of text will be kept anyway.</param>
        /// <param name="propertyAcceptComment">Property can contain comment, text can't contain LF CRLF or CR followe by comment separator (';' or '#').</param>
        /// <param name="commentSeparator">' or #, all comment with the separater is a comment until the end of the line.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="encoding"/> is <see langword="null"/>.</exception>
        /// <exception cref="FormatException">The <paramref name="commentSeparator"/> can  only be the char ';' or '#'.</exception>
        public void Save(UriInfo ui, Encoding encoding, OptionDuplicateName duplicateNameAction, bool escapeChar, bool spacePreserve, bool propertyAcceptComment, char commentSeparator) {
            // The text is built before the target is opened, so a format error, such as several
            // values under Abort, throws while the existing file is still untouched.
            var sText = ToString(duplicateNameAction, escapeChar, spacePreserve, propertyAcceptComment, commentSeparator);
            // Encoding.GetBytes emits no byte order mark, so none is written.
            var bOutput = encoding.GetBytes(sText);
            using (var pStreamOut = ui.OpenWrite()) {
                pStreamOut.Write(bOutput, 0, bOutput.Length);
                // The length is set to exactly the bytes written, so the tail of a longer earlier
                // content does not remain.
                pStreamOut.SetLength(bOutput.Length);
                ui.Close(pStreamOut);
            }
        }

        #region IEquatable<IniFileEx> Members

        public bool Equals(IniFileEx other) {
            // Compares comments and content name by name through this file's comparer, and values
            // by position. NameCaseSensitive and the order of sections or properties are not
            // compared.
            if(Count != other.Count || Comment != other.Comment) return false;
            foreach (var pSectionKey in other) {
                Section pSection;
                if(!TryGetValue(pSectionKey.Key, out pSection)) return false;
                if(pSection.Count != pSectionKey.Value.Count || pSection.Comment != pSectionKey.Value.Comment || pSection.CommentAtEndSection != pSectionKey.Value.CommentAtEndSection) return false;
                foreach (var pPropertyKey in pSectionKey.Value) {
                    Property pProperty;
                    if(!pSection.TryGetValue(pPropertyKey.Key, out pProperty)) return false;
                    if(pProperty.Count != pPropertyKey.Value.Count || pProperty.Comment != pPropertyKey.Value.Comment) return false;
                    for(var iIndex = 0; iIndex < pProperty.Count; iIndex++) {
                        var pValueRef = pPropertyKey.Value[iIndex];
                        var pValue = pProperty[iIndex];
                        if(pValue.Text != pValueRef.Text || pValue.Comment != pValueRef.Comment) return false;
                    }
                }
            }
            return true;
        }

        #endregion

        #region Parse
        #region Enum

        public enum OptionDuplicateName {
            /// <summary>
            /// A <see cref="FormatException"/> is thrown when an section contain the same name properties.
            /// </summary>
            Abort,
            /// <summary>
            /// Ignore the second property with the same name.
            /// </summary>
            IgnoreSecond,
            /// <summary>
            /// First name property increase comment and override value and comment to the second value of same name.
            /// </summary>
            OverrideFirst,
            /// <summary>
            /// Create a property with the same name and increase list.
            /// </summary>
            MultiValue
        }
        #endregion Enum

        /// <summary>
        /// Parse a ini file text format
        /// </summary>
        /// <param name="text"></param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="FormatException"></exception>
        /// <see cref="Parse(string, OptionDuplicateName, bool, bool, bool, bool, Nullable&lt;Char&gt;)"/>
        public static IniFileEx Parse(string text) {
            // Defaults: Abort on repeated names, case-insensitive names, no unescaping, trimmed
            // values, no end-of-line value comments, and ';' as the separator.
            return Parse(text, OptionDuplicateName.Abort, false, false, false, false, ';');
        }

        /// <summary>
        /// Parse a ini file text format
        /// </summary>
        /// <param name="text">Ini text format.</param>
        /// <param name="duplicateNameAction">What to do when a section contain the same name properties.</param>
        /// <param name="nameCaseSensitive">True if we distinguish Uppercase or Lowercase of section and property names, False for case unsensitive.</param>
        /// <param name="unescapeChar">\\ become \, \r become CR, \n become LF and \t become TAB, ...,  when it doesn't seem to be a comment.</param>
        /// <param name="spacePreserve">All space at the beginning and at the end of text will be kept anyway.</param>
        /// <param name="propertyAcceptComment">True if the property can support the comment, Text can't contain LF CRLF or CR followe by comment separator (';' or '#').</param>
        /// <param name="commentSeparator">Comment start with the following char until the end of the line. MUST BE ';' or '#'.</param>
        /// <returns>The INI file parse</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="FormatException"></exception>
        public static IniFileEx Parse(string text, OptionDuplicateName duplicateNameAction, bool nameCaseSensitive, bool unescapeChar, bool spacePreserve, bool propertyAcceptComment, char? commentSeparator) {
            // Null means both ';' and '#' start a comment. Any other character is refused.
            if(commentSeparator != null && commentSeparator.Value != ';' && commentSeparator.Value != '#') throw new FormatException(CommentSeparatorException);

            // The file comment starts as null. It stays null unless a comment is found before the
            // first section or at the end of a text with no sections.
            var oIniFileEx = new IniFileEx(null, nameCaseSensitive);
            // Null or empty text gives an empty file rather than an exception.
            if(String.IsNullOrEmpty(text)) return oIniFileEx;
            var oData = new StringBuilder();
            Section pCurrentSection = null;
            Property pCurrentProperty = null;
            string sCurrentComment = null;

            // False only when commentSeparator is null, since every other value was rejected
            // above. In that case both ';' and '#' count in the checks below.
            var bIsCommentChar = commentSeparator == ';' || commentSeparator == '#';
            var iIndex = 0;
            // Each pass takes one item from the start of a line: a line break, a comment line, a
            // section header, leading white space, or a property line.
            while(iIndex < text.Length) {
                var cChar = text[iIndex++];
                switch(cChar) {
                // A CRLF or LFCR pair counts as one line break. While a comment is pending, each
                // further break adds an empty line to it. Example: ';a', a blank line, then ';b'
                // gives 'a\r\n\r\nb'.
                case '\r':
                    if(iIndex < text.Length && text[iIndex] == '\n') iIndex++;
                    if(sCurrentComment != null) sCurrentComment += "\r\n";
                    continue;

                case '\n':
                    if(iIndex < text.Length && text[iIndex] == '\r') iIndex++;
                    if(sCurrentComment != null) sCurrentComment += "\r\n";
                    continue;

                case '#':
                case ';':
                    // With a fixed separator, only that character starts a comment. The other one
                    // falls through to property parsing, so with ';' the line '#a=1' is a property
                    // named '#a'. With no separator, both characters start a comment.
                    if(commentSeparator == null || cChar == commentSeparator.Value) {
                        while(iIndex < text.Length) {
                            cChar = text[iIndex++];
                            if(cChar == '\r') {
                                if(iIndex < text.Length && text[iIndex] == '\n') iIndex++;
                                break;
                            }
                            if(cChar == '\n') {
                                if(iIndex < text.Length && text[iIndex] == '\r') iIndex++;
                                break;
                            }
                            if(cChar != '\t' && Char.IsControl(cChar)) throw new FormatException(String.Format("Find control char into comment: [{0}] {1}", (pCurrentSection == null) ? "null" : pCurrentSection.Name, (pCurrentProperty == null) ? "null" : pCurrentProperty.Name));
                            oData.Append(cChar);
                        }
                        var sComment = oData.ToString();
                        oData.Clear();
                        // concat with the last comment at the top
                        if(sCurrentComment == null) sCurrentComment = sComment;
                        else sCurrentComment = String.Format("{0}\r\n{1}", sCurrentComment, sComment);
                        continue;
                    }
                    break;

                // A pending comment never attaches to the header that follows it. Before the first
                // section it becomes the file comment; otherwise it becomes the previous section's
                // CommentAtEndSection. Example: a ';x' line after the last property of [a] and
                // before [b] ends up in a.CommentAtEndSection.
                case '[':   // Section
                    if(sCurrentComment != null) {
                        if(pCurrentSection == null) oIniFileEx.Comment = sCurrentComment;
                        else pCurrentSection.CommentAtEndSection = sCurrentComment;
                        sCurrentComment = null;
                    }

                    while(iIndex < text.Length) {
                        cChar = text[iIndex++];
                        if(cChar == ']') break;
                        if (cChar == '\r' || cChar == '\n') throw new FormatException(String.Format("Section name breaked by the end of line EOL: [{0}", oData));
                        if(Char.IsControl(cChar)) throw new FormatException(String.Format("Find control char into section name: [{0}", oData));
                        oData.Append(cChar);
                        // Checked after appending, so a header cut off by the end of text, such as
                        // '[abc', throws. A ']' as the very last character is already handled by
                        // the break above.
                        if(iIndex >= text.Length) throw new FormatException(String.Format("Section name breaked by the end of file EOF: [{0}", oData));
                    }
                    // Trimmed because Section.Name refuses white space at either end. '[ a ]'
                    // becomes section 'a', and '[]' the unnamed section.
                    var sSectionName = oData.ToString().Trim();
                    oData.Clear();
                    string sSectionComment = null;

                    // After ']', only spaces, tabs, a line break or a comment may follow on the
                    // same line. Example: '[a] ;note' gives name 'a' and section comment 'note',
                    // while '[a] x' throws.
                    while(iIndex < text.Length) {
                        cChar = text[iIndex++];
                        if(cChar == ' ' || cChar == '\t') continue;
                        if (cChar == '\r') {
                            if(iIndex >= text.Length) break;
                            if(text[iIndex] == '\n') iIndex++;
                            break;
                        }
                        if (cChar == '\n') {
                            if(iIndex >= text.Length) break;
                            if(text[iIndex] == '\r') iIndex++;
                            break;
                        }
                        // && binds tighter than ||. The condition means either the chosen
                        // separator, or, when none is chosen, ';' or '#'.
                        if(bIsCommentChar && cChar == commentSeparator || !bIsCommentChar && (cChar == ';' || cChar == '#')) {
                            while(iIndex < text.Length) {
                                cChar = text[iIndex++];
                                if(cChar == '\r') {
                                    if(iIndex < text.Length && text[iIndex] == '\n') iIndex++;
                                    break;
                                }
                                if(cChar == '\n') {
                                    if(iIndex < text.Length && text[iIndex] == '\r') iIndex++;
                                    break;
                                }
                                // tab is control char but accept tab without espace
                                if(cChar != '\t' && Char.IsControl(cChar)) throw new FormatException(String.Format("Find control char into section comment: [{0}]", sSectionName));
                                oData.Append(cChar);
                            }
                            sSectionComment = oData.ToString();
                            oData.Clear();
                            break;
                        }
                        throw new FormatException(String.Format("Find unsuspected char after section [{0}]", sSectionName));
                    }

                    // A repeated header continues the existing section. The comment written after
                    // the repeated header is dropped.
                    if(oIniFileEx.TryGetValue(sSectionName, out pCurrentSection)) continue;   // this section already exist.
                    pCurrentSection = oIniFileEx.Add(sSectionName, sSectionComment, null);
                    continue;

                case '\t':
                case ' ':
                    continue;
                }

                // Before any section exists (the unnamed one is only created further down), a
                // pending comment becomes the file comment rather than the comment of this first
                // property.
                if(sCurrentComment != null && pCurrentSection == null) {
                    oIniFileEx.Comment = sCurrentComment;
                    sCurrentComment = null;
                }

                // Property
                iIndex--;
                while(iIndex < text.Length) {
                    cChar = text[iIndex++];
                    if(cChar == '=' || cChar == ':') break;
                    // tab is a possible control char, but not end of line
                    if(cChar != '\t' && Char.IsControl(cChar)) {
                        // Any control character before the separator, a line break included, means
                        // the line has no '=' or ':'. When such a line starts with ';' or '#', it
                        // was a comment in the other style, and the message says so.
                        if(oData.Length > 0 && (oData[0] == ';' || oData[0] == '#')) {
                            throw new FormatException(String.Format("Find a line starting with the comment char separator '{0}' but the separator on parameter is '{1}' in section [{2}]", oData[0], commentSeparator, (pCurrentSection == null) ? "null" : pCurrentSection.Name));
                        }
                        throw new FormatException(String.Format("Find control char into section name: [{0}]", (pCurrentSection == null) ? "null" : pCurrentSection.Name));
                    }
                    oData.Append(cChar);
                }
                var sPropertyName = oData.ToString().Trim();
                oData.Clear();
                // A name that runs to the end of text without a separator throws. 'a=' as the very
                // last characters gives an empty value.
                if(iIndex >= text.Length && cChar != '=') throw new FormatException(String.Format("Find end of line EOL into property name: [{0}] {1}", (pCurrentSection == null) ? "null" : pCurrentSection.Name, sPropertyName));

                // The value runs to the line break or, with propertyAcceptComment, to the first
                // comment character. Without that option, ';' and '#' are plain value characters.
                while(iIndex < text.Length) {
                    cChar = text[iIndex++];
                    // accept tab without espace and still be control char
                    if(cChar == '\r' || cChar == '\n' || propertyAcceptComment && (bIsCommentChar && cChar == commentSeparator || !bIsCommentChar && (cChar == ';' || cChar == '#')))
                        break;

                    // Escaped characters bypass the control-character check below, which is how
                    // CR, LF and other control characters get into a value. An escaped '\;' is
                    // consumed here, so it stays in the value even with propertyAcceptComment.
                    if(cChar == '\\' && unescapeChar) {
                        if(iIndex >= text.Length) throw new FormatException(String.Format("Find escape at end of file EOF: [{0}] {1}", (pCurrentSection == null) ? "null" : pCurrentSection.Name, sPropertyName));
                        cChar = text[iIndex++];
                        switch(cChar) {
                        case 'r': cChar = '\r'; break;
                        case 'n': cChar = '\n'; break;
                        case 't': cChar = '\t'; break;
                        case ';': cChar = ';'; break;
                        case '#': cChar = '#'; break;
                        // One to four hex digits follow \x. The first digit is required. Reading
                        // stops after the fourth digit or at the first non-hex character. Example:
                        // \x41 gives code 0x41 = 65, and \x263Az gives 0x263A followed by a plain
                        // 'z'.
                        case 'x':
                            if(iIndex >= text.Length) throw new FormatException(String.Format("Find escape sequence at end of file EOF: [{0}] {1}", (pCurrentSection == null) ? "null" : pCurrentSection.Name, sPropertyName));
                            int iCode = text[iIndex++];
                            // 48 to 57 are '0' to '9'. 97 to 102 are 'a' to 'f', and minus 87
                            // gives 10 to 15. 65 to 70 are 'A' to 'F', and minus 55 gives 10 to
                            // 15.
                            if(iCode >= 48 && iCode <= 57) iCode -= 48;
                            else if(iCode >= 97 && iCode <= 102) iCode -= 87;
                            else if(iCode >= 65 && iCode <= 70) iCode -= 55;
                            else throw new FormatException(String.Format("Find escape unicode following with other char than digital: [{0}] {1}", (pCurrentSection == null) ? "null" : pCurrentSection.Name, sPropertyName));
                            for(var iHigh = 1; iHigh < 4; iHigh++) {
                                if(iIndex >= text.Length) break;
                                int iLow = text[iIndex];
                                if(iLow >= 48 && iLow <= 57)  iLow -= 48;
                                else if(iLow >= 97 && iLow <= 102) iLow -= 87;
                                else if(iLow >= 65 && iLow <= 70) iLow -= 55;
                                else break;
                                iIndex++;
                                // Accumulates in base 16: \x1F gives 1 * 16 + 15 = 31.
                                iCode = (16 * iCode) + iLow;
                            }
                            cChar = (char)iCode;
                            break;
                        // A doubled backslash yields one backslash. Any escape not listed here
                        // throws.
                        case '\\': break;
                        default: throw new FormatException(String.Format("Find unknown escape sequence: [{0}] {1}", (pCurrentSection == null) ? "null" : pCurrentSection.Name, sPropertyName));
                        }
                    }
                    // tab is control char but accept tab without espace
                    else if(cChar != '\t' && Char.IsControl(cChar)) throw new FormatException(String.Format("Find control char into property text: [{0}] {1}", (pCurrentSection == null) ? "null" : pCurrentSection.Name, sPropertyName));
                    oData.Append(cChar);
                }
                var sCommentValue = oData.ToString();
                oData.Clear();
                // Trimming applies to the decoded text. Without spacePreserve, an escaped \t or \n
                // at either end is removed as well.
                if(!spacePreserve) sCommentValue = sCommentValue.Trim();

                string sValueComment = null;
                // Reached only when the value stopped at a comment character. The comment runs to
                // the end of the line untrimmed, so 'a=1 ; x' gives text '1' and comment ' x'. The
                // line-break character it stops on is left in cChar for the skip at the bottom.
                if(bIsCommentChar && cChar == commentSeparator || !bIsCommentChar && (cChar == ';' || cChar == '#')) {
                    while(iIndex < text.Length) {
                        cChar = text[iIndex++];
                        // tab is control char but accept tab without espace
                        if(cChar == '\r' || cChar == '\n') break;
                        if(cChar != '\t' && Char.IsControl(cChar)) throw new FormatException(String.Format("Find control char into comment: [{0}] {1}", (pCurrentSection == null) ? "null" : pCurrentSection.Name, sPropertyName));
                        oData.Append(cChar);
                    }
                    sValueComment = oData.ToString();
                    oData.Clear();
                }

                // Properties met before any header go into a section with the empty name, created
                // only when the first such property appears.
                if(pCurrentSection == null) pCurrentSection = oIniFileEx.Add(String.Empty, null, null);

                // A first occurrence takes any comment pending above it as its property comment.
                if(!pCurrentSection.TryGetValue(sPropertyName, out pCurrentProperty)) {
                    pCurrentProperty = pCurrentSection.Add(sPropertyName, null, new Value(sCommentValue, sValueComment));
                    if(sCurrentComment != null) {
                        pCurrentProperty.Comment = sCurrentComment;
                        sCurrentComment = null;
                    }
                }
                else {
                    // Handles a name already present in this section, including one seen under an
                    // earlier header with the same name.
                    switch(duplicateNameAction) {
                    case OptionDuplicateName.Abort:
                        throw new FormatException(String.Format("Find many same property name into the same section: [{0}] {1}", (pCurrentSection == null) ? "null" : pCurrentSection.Name, sPropertyName));
                    case OptionDuplicateName.IgnoreSecond:
                        // The second value and the comment above it are discarded.
                        sCurrentComment = null;
                        break;
                    case OptionDuplicateName.OverrideFirst:
                        // Replaces the first value and sets the property comment to the pending
                        // comment, null included, so an uncommented duplicate clears the first
                        // comment.
                        pCurrentProperty[0] = new Value(sCommentValue, sValueComment);
                        pCurrentProperty.Comment = sCurrentComment;
                        sCurrentComment = null;
                        break;
                    case OptionDuplicateName.MultiValue:
                        // Keeps every value in order. Comments found above each occurrence are
                        // joined with line breaks.
                        pCurrentProperty.Add(new Value(sCommentValue, sValueComment));
                        if(sCurrentComment != null) {
                            if(pCurrentProperty.Comment == null) pCurrentProperty.Comment = sCurrentComment;
                            else pCurrentProperty.Comment = String.Format("{0}\r\n{1}", pCurrentProperty.Comment, sCurrentComment);
                            sCurrentComment = null;
                        }
                        break;
                    }

                }

                // not valid sIndex affectation. Just increase one if we can.
                if(cChar == '\r') {
                    if(iIndex < text.Length && text[iIndex] == '\n')
                        iIndex++;
                        
                } else if(cChar == '\n') {
                    if(iIndex < text.Length && text[iIndex] == '\r')
                        iIndex++;
                }
            }

            // A comment left at the end of the text becomes the last section's
            // CommentAtEndSection, or the file comment when no section was created.
            if(sCurrentComment != null) {
                if(pCurrentSection == null) oIniFileEx.Comment = sCurrentComment;
                else pCurrentSection.CommentAtEndSection = sCurrentComment;
            }

            return oIniFileEx;
        }
        #endregion Parse

        #region Load

        /// <summary>
        /// Load INI file
        /// </summary>
        /// <param name="ui">UriInfo of teh inifile</param>
        /// <param name="encoding">Encoding text</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="FormatException"></exception>
        /// <see cref="Load(UriInfo, Encoding, OptionDuplicateName, bool, bool, bool, bool, Nullable&lt;Char&gt;)"/>
        public static IniFileEx Load(UriInfo ui, Encoding encoding) {
            return Load(ui, encoding, OptionDuplicateName.Abort, false, false, false, false, ';');
        }

        /// <summary>
        /// Load the file and parse the text give an <see cref="IniFileEx"/>
        /// </summary>
        /// <param name="ui">This created object is <see cref="WinApiAccess.My.Computer.FileSystem.FileInfo">IO.FileInfo</see></param>
        /// <param name="encoding">Encoding of the file text</param>
        /// <param name="duplicateNameAction">What to do when a section contain the same name properties.</param>
        /// <param name="nameCaseSensitive">True if we distinguish Uppercase or Lowercase of section and property names, False for case unsensitive.</param>
        /// <param name="unescapeChar">\\ become \, \r become CR, \n become LF and \t become TAB, ...,  when it doesn't seem to be a comment.</param>
        /// <param name="spacePreserve">All space at the beginning and at the end of text will be kept anyway.</param>
        /// <param name="propertyAcceptComment">True if the property can support the comment, Text can't contain LF CRLF or CR followe by comment separator (';' or '#').</param>
        /// <param name="commentSeparator">Comment start with the following char until the end of the line. MUST BE ';' or '#'.</param>
        /// <returns>The INI file parse from the file</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="FormatException"></exception>
        public static IniFileEx Load(UriInfo ui, Encoding encoding, OptionDuplicateName duplicateNameAction, bool nameCaseSensitive, bool unescapeChar, bool spacePreserve, bool propertyAcceptComment, char? commentSeparator) {
            Stream pStream = null;
            try {
                pStream = ui.OpenRead();
                byte[] bIO;
                // FileSystemInfo don't set Length when it's REPARSE_POINT, we have to take the stream.Length property
                // in that special case. If we use always the stream property, it's very slow for big file.
                if(pStream.CanSeek) bIO = new byte[pStream.Length];
                else bIO = new byte[ui.Length];
                // A stream may return fewer bytes than asked, so reading goes on until the buffer
                // is full or the stream ends.
                pStream.ReadFull(bIO);
                return Parse(encoding.GetString(bIO), duplicateNameAction, nameCaseSensitive, unescapeChar, spacePreserve, propertyAcceptComment, commentSeparator);
            } finally {
                // The stream goes back through ui.Close whether reading and parsing succeed or
                // throw.
                if (pStream != null) ui.Close(pStream);
            }
        }
        #endregion Load

        #region Section
        /// <summary>
        /// Maps a property name to its Property. Entries are added under Property.Name, and that
        /// name is set only during construction.
        /// </summary>
        public class Section : Dictionary<string, Property>, ICloneable, SharedLibrary.Tool.IDisposable, System.IDisposable {

            #region Ctor-Dtor-Dispose
            ~Section() {
                Dispose(false);
            }

            public bool IsDisposed { get; private set; }

            public event PropertyChangedEventHandler OnDisposed;

            public void Dispose() {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            protected virtual void Dispose(bool disposing) {
                // Detached first, because disposing a property would otherwise remove it from this
                // dictionary while Values is being enumerated.
                foreach (var property in Values)
                    property.OnDisposed -= DoPropertyDisposed;
                OnCollectionChanged = null;
                OnCollectionChanging = null;
                OnCommentAtEndSectionChanged = null;
                OnCommentAtEndSectionChanging = null;
                OnCommentChanged = null;
                OnCommentChanging = null;
                OnNameChanged = null;
                OnNameChanging = null;

                if (disposing && !IsDisposed) {
                    foreach (var property in Values)
                        property.Dispose();
                    IsDisposed = true;
                    if (OnDisposed != null)
                        OnDisposed(this, new PropertyChangedEventArgs(false));
                }
                OnDisposed = null;
            }
            #endregion Ctor-Dtor-Dispose

            #region property

            public readonly bool NameCaseSensitive;

            public event PropertyChangingCancelEventHandler OnNameChanging;
            public event PropertyChangedEventHandler OnNameChanged;
            public string Name {
                get { return _name; }
                // Private, because the name is this section's key in its file. It is set only
                // while constructing.
                private set {
                    if(IsDisposed) throw new ObjectDisposedException(GetType().Name);
                    if(value == null) throw new ArgumentNullException("value");
                    // c == '=' c == ':' can be change by just write it
                    if(value.Any(c => (c == ']' || c == '[' || Char.IsControl(c))) || value.Length > 0 && (Char.IsWhiteSpace(value[0]) || Char.IsWhiteSpace(value[value.Length - 1]))) throw new FormatException("Section name can't contain \\r \\n or leading or following white space");
                    if(String.Compare(_name, value, StringComparison.Ordinal) == 0) return;
                    if(OnNameChanging != null) {
                        var oE = new PropertyChangingCancelEventArgs(value);
                        OnNameChanging(this, oE);
                        if(oE.Cancel) return;
                    }

                    var oCurrent = new PropertyChangedEventArgs(_name);
                    _name = value;

                    if(OnNameChanged != null) OnNameChanged(this, oCurrent);
                }
            }
            private string _name;

            public event PropertyChangingCancelEventHandler OnCommentChanging;
            public event PropertyChangedEventHandler OnCommentChanged;
            public string Comment {
                get { return _comment; }
                set {
                    if(IsDisposed) throw new ObjectDisposedException(GetType().Name);
                    // Single line only, because the comment is written after the header on the
                    // same line.
                    if(value != null) {
                        if(value.Any(c => (c == '\r' || c == '\n'))) throw new FormatException(String.Format("Section comment [{0}] can't contain \\r \\n", Name));
                    }
                    if(String.Compare(_comment, value, StringComparison.Ordinal) == 0) return;
                    if(OnCommentChanging != null) {
                        var oE = new PropertyChangingCancelEventArgs(value);
                        OnCommentChanging(this, oE);
                        if(oE.Cancel) return;
                    }

                    var oCurrent = new PropertyChangedEventArgs(_comment);
                    _comment = value;

                    if(OnCommentChanged != null) OnCommentChanged(this, oCurrent);
                }
            }
            private string _comment;

            public event PropertyChangingCancelEventHandler OnCommentAtEndSectionChanging;
            public event PropertyChangedEventHandler OnCommentAtEndSectionChanged;
            public string CommentAtEndSection {
                get { return _commentAtEndSection; }
                // May span lines. It is written after the section's properties as separate comment
                // lines.
                set {
                    if(IsDisposed) throw new ObjectDisposedException(GetType().Name);
                    if(String.Compare(_commentAtEndSection, value, StringComparison.Ordinal) == 0) return;
                    if(OnCommentAtEndSectionChanging != null) {
                        var oE = new PropertyChangingCancelEventArgs(value);
                        OnCommentAtEndSectionChanging(this, oE);
                        if(oE.Cancel) return;
                    }

                    var oCurrent = new PropertyChangedEventArgs(_commentAtEndSection);
                    _commentAtEndSection = value;

                    if(OnCommentAtEndSectionChanged != null) OnCommentAtEndSectionChanged(this, oCurrent);
                }
            }
            private string _commentAtEndSection;
            #endregion property

            #region Ctor

            private Section(IDictionary<string, Property> dictionary) { throw new ApplicationException(); }
            private Section(IEqualityComparer<string> comparer) { throw new ApplicationException(); }
            private Section(IDictionary<string, Property> dictionary, IEqualityComparer<string> comparer) { throw new ApplicationException(); }
            private Section(int capacity, IEqualityComparer<string> comparer) { throw new ApplicationException(); }
            private Section(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) { throw new ApplicationException(); }
            private Section() { throw new ApplicationException(); }
            private Section(int capacity) { throw new ApplicationException(); }

            /// <summary>
            /// copy constructor
            /// </summary>
            /// <param name="section"></param>
            public Section(Section section)
                : base(section.Count, StringComparer.Create(CultureInfo.InvariantCulture, !section.NameCaseSensitive)) {
                Name = section.Name;
                Comment = section.Comment;
                CommentAtEndSection = section.CommentAtEndSection;
                // Must come before the Add loop, which compares each property's case rule with
                // this one.
                NameCaseSensitive = section.NameCaseSensitive;
                foreach (var pPropertyKey in section)
                    Add(new Property(pPropertyKey.Value));
            }

            /// <summary>
            /// copy constructor
            /// </summary>
            /// <param name="section"></param>
            /// <param name="propertySelector"></param>
            public Section(Section section, Func<KeyValuePair<string, Property>, string> propertySelector)
                : base(section.Count, StringComparer.Create(CultureInfo.InvariantCulture, !section.NameCaseSensitive)) {
                Name = section.Name;
                Comment = section.Comment;
                CommentAtEndSection = section.CommentAtEndSection;
                NameCaseSensitive = section.NameCaseSensitive;

                if (propertySelector != null) 
                    foreach (var pPropertyKey in section.OrderBy(propertySelector))
                        Add(new Property(pPropertyKey.Value));
                else
                    foreach (var pPropertyKey in section)
                        Add(new Property(pPropertyKey.Value));
            }

            /// <summary>
            /// IniFile section
            /// </summary>
            /// <param name="name">section name</param>
            /// <param name="nameCaseSensitive">False for case sensitive, True for unsensitive</param>
            public Section(string name, bool nameCaseSensitive)
                : base(StringComparer.Create(CultureInfo.InvariantCulture, !nameCaseSensitive)) {
                Name = name;
                Comment = null;
                CommentAtEndSection = null;
                NameCaseSensitive = nameCaseSensitive;
            }

            /// <summary>
            /// IniFile section
            /// </summary>
            /// <param name="name">Section name</param>
            /// <param name="comment">Comment of the section</param>
            /// <param name="commentAtEndSection">Comment at the end section, before the next section [XXX]</param>
            /// <param name="nameCaseSensitive">False for case sensitive, True for unsensitive</param>
            public Section(string name, string comment, string commentAtEndSection, bool nameCaseSensitive)
                : base(StringComparer.Create(CultureInfo.InvariantCulture, !nameCaseSensitive)) {
                Name = name;
                Comment = comment;
                CommentAtEndSection = commentAtEndSection;
                NameCaseSensitive = nameCaseSensitive;
            }
            #endregion Ctor

            #region ICloneable Members

            public object Clone() {
                return new Section(this);
            }

            #endregion ICloneable Members

            #region General function
            /// <summary>
            /// A property disposed from outside is taken out of this section through Remove, with
            /// its events.
            /// </summary>
            private void DoPropertyDisposed(object sender, PropertyChangedEventArgs args) {
                Remove(((Property)sender).Name);
            }
            /// <summary>
            /// Property find
            /// </summary>
            /// <param name="key">Property name. The property has to exist to be replaced</param>
            public new Property this[string key] {
                get { return base[key]; }
                set {
                    if(IsDisposed) throw new ObjectDisposedException(GetType().Name);
                    if(value == null) throw new ArgumentNullException("value");
                    if(value.IsDisposed) throw new ObjectDisposedException(value.GetType().Name);
                    if(value.NameCaseSensitive != NameCaseSensitive) throw new ArgumentException(String.Format("The property '{0}' have to be like the section: {1}", Name, value.NameCaseSensitive ? "Case Sensitive" : "Case Unsensitive"));
                    Property pCurrent;
                    if(!TryGetValue(value.Name, out pCurrent)) throw new KeyNotFoundException(String.Format("Property key '{0}' not found", key));
                    if(OnCollectionChanging != null) {
                        var oE = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Replace, new Dictionary<string, Property> {{value.Name, value}}, new Dictionary<string, Property> {{pCurrent.Name, pCurrent}});
                        OnCollectionChanging(this, oE);
                        if(oE.Cancel) return;
                    }


                    // Unsubscribe before disposing the replaced property. Otherwise its OnDisposed
                    // would remove the entry under this same name.
                    pCurrent.OnDisposed -= DoPropertyDisposed;
                    pCurrent.Dispose();
                    value.OnDisposed += DoPropertyDisposed;
                    base[value.Name] = value;

                    if (OnCollectionChanged != null) OnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new Dictionary<string, Property> { { value.Name, value } }, new Dictionary<string, Property> { { pCurrent.Name, pCurrent } }));
                }
            }

            public event CollectionChangingCancelEventHandler OnCollectionChanging;
            public event CollectionChangedEventHandler OnCollectionChanged;
            #endregion General function

            #region function use only by IOBytes

            /// <summary>
            /// Add a property value
            /// </summary>
            /// <param name="name">Property name</param>
            /// <param name="text">Property value</param>
            /// <returns>The value process</returns>
            public Property Add(string name, string text) {
                // Created with this section's case rule so that Add accepts it.
                var pProperty = new Property(name, NameCaseSensitive, text);
                Add(pProperty);
                return pProperty;
            }

            /// <summary>
            /// Add a property value
            /// </summary>
            /// <param name="name">Property name</param>
            /// <param name="value">Value</param>
            /// <returns>The value process</returns>
            public Property Add(string name, Value value) {
                var pProperty = new Property(name, NameCaseSensitive, value);
                Add(pProperty);
                return pProperty;
            }

            /// <summary>
            /// Add property key and value pair
            /// </summary>
            /// <param name="name">Property name</param>
            /// <param name="comment">Property comment</param>
            /// <param name="value">Property value</param>
            public Property Add(string name, string comment, string value) {
                var pProperty = new Property(name, comment, NameCaseSensitive, value);
                Add(pProperty);
                return pProperty;
            }

            /// <summary>
            /// Add property key and value pair
            /// </summary>
            /// <param name="name">Property name</param>
            /// <param name="comment">Property comment</param>
            /// <param name="value">Value</param>
            /// <returns>pl</returns>
            public Property Add(string name, string comment, Value value) {
                var pProperty = new Property(name, comment, NameCaseSensitive, value);
                Add(pProperty);
                return pProperty;
            }

            public void Add(string key, Property property) {
                if(key == null) throw new ArgumentNullException("key");
                if(property == null) throw new ArgumentNullException("property");
                if(!property.Name.Equals(key, NameCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase)) throw new ArgumentException(String.Format("Different key and the property name: '{0}' ; '{1}'", key, property.Name));

                Add(property);
            }
            #endregion function use only by IOBytes

            #region inherited
            /// <summary>
            /// A property with multiple value
            /// </summary>
            /// <param name="property">Contain Name, Comment and one value at least</param>
            public void Add(Property property) {
                if(IsDisposed) throw new ObjectDisposedException(GetType().Name);
                if(property == null) throw new ArgumentNullException("property");
                if(property.IsDisposed) throw new ObjectDisposedException(property.GetType().Name);
                if(property.NameCaseSensitive != NameCaseSensitive) throw new ArgumentException(String.Format("Difference between section [{0}] and property '{1}' for field NameCaseSensitive", Name, property.Name));
                if(ContainsKey(property.Name)) throw new ArgumentException(String.Format("An property with the same name '{0}' already exists", property.Name));

                if(OnCollectionChanging != null) {
                    var oE = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Add, new Dictionary<string, Property> { { property.Name, property } });
                    OnCollectionChanging(this, oE);
                    if(oE.Cancel) return;
                }


                // Subscribed before insertion, so that disposing the property later removes it
                // from this section.
                property.OnDisposed += DoPropertyDisposed;
                base.Add(property.Name, property);
                if(OnCollectionChanged != null) OnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new Dictionary<string, Property> { { property.Name, property } }));
            }

            public new void Clear() {
                if(IsDisposed) throw new ObjectDisposedException(GetType().Name);

                if(OnCollectionChanging != null) {
                    var oE = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, this);
                    OnCollectionChanging(this, oE);
                    if(oE.Cancel) return;
                }

                // Properties are disposed before OnCollectionChanged runs, so listeners get a deep
                // copy taken beforehand, only when someone listens.
                Section oOld = null;
                if(OnCollectionChanged != null) oOld = new Section(this);


                foreach (var pProperty in Values) {
                    pProperty.OnDisposed -= DoPropertyDisposed;
                    pProperty.Dispose();
                }

                base.Clear();
                if(oOld != null) OnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oOld));
            }

            public new bool Remove(string name) {
                if(IsDisposed) throw new ObjectDisposedException(GetType().Name);

                Property pProperty;
                if(!TryGetValue(name, out pProperty))
                    return true;

                if(OnCollectionChanging != null) {
                    var oE = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, new Dictionary<string, Property> {{pProperty.Name, pProperty}});
                    OnCollectionChanging(this, oE);
                    if(oE.Cancel) return false;
                }


                // Detach before Dispose so that disposing does not re-enter Remove through
                // DoPropertyDisposed.
                pProperty.OnDisposed -= DoPropertyDisposed;
                pProperty.Dispose();
                base.Remove(name);
                if(OnCollectionChanged != null) OnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new Dictionary<string, Property> { { pProperty.Name, pProperty } }));
                return true;
            }
            #endregion inherited

            /// <summary>
            /// Find property in this section
            /// </summary>
            /// <param name="name">Property name</param>
            /// <returns>Property value or <see langword="null"/> if there aren't any value</returns>
            public string GetProperty(string name) {
                var pValue = GetPropertyValue(name);
                if(pValue != null) return pValue.Text;
                return null;
            }

            /// <summary>
            /// Find property in this section
            /// </summary>
            /// <param name="name">Property name</param>
            /// <returns>Property value or <see langword="null"/> if there aren't any value</returns>
            public Value GetPropertyValue(string name) {
                if(String.IsNullOrEmpty(name)) throw new ArgumentNullException();
                Property pProperty;
                // Trims a multi-value property to its first value as a side effect of the lookup.
                if(TryGetValue(name, out pProperty))
                    return pProperty.GetValue();

                return null;
            }

            /// <summary>
            /// Set property value [ refer to the excepion for detail. This function doesn't have exception ]
            /// </summary>
            /// <param name="name">Property name</param>
            /// <param name="text">Property value</param>
            /// <returns>The value setted</returns>
            /// <exception cref="ObjectDisposedException">if the section is not valid.</exception>
            /// <exception cref="ObjectDisposedException">if the property is not valid.</exception>
            /// <exception cref="ArgumentNullException">if <paramref name="name"/> is null</exception>
            /// <exception cref="ArgumentOutOfRangeException">if param value is <see langword="null"/> but it isn't the empty property.</exception>
            public Value SetProperty(string name, string text) {
                if(String.IsNullOrEmpty(name)) throw new ArgumentNullException();

                // A null text deletes the property. Unlike the file-level SetProperty, an emptied
                // section stays.
                if(text == null) {
                    Remove(name);
                    return null;
                }

                Property pProperty;
                if(TryGetValue(name, out pProperty))
                    return pProperty.SetText(text);

                // A new property starts with exactly one value, which GetValue returns.
                return Add(name, text).GetValue();
            }

            /// <summary>
            /// Set property value [ refer to the excepion for detail. This function doesn't have exception ]
            /// </summary>
            /// <param name="name">Property name</param>
            /// <param name="text">Property value. If value is <see langword="null"/> with <see cref="Property"> empty name</see> the comment will become the comment at end section</param>
            /// <param name="comment">Properte comment; omit it to keep the current comment. If 'name' and 'value' are <see langword="null"/>, comment will be become the Comment via the name</param>
            /// <returns>The value setted</returns>
            /// <exception cref="ObjectDisposedException">if the section is not valid.</exception>
            /// <exception cref="ObjectDisposedException">if the property is not valid.</exception>
            /// <exception cref="ArgumentNullException">if <paramref name="name"/> is null</exception>
            /// <exception cref="ArgumentOutOfRangeException">if param value is <see langword="null"/> but it isn't the empty property.</exception>
            public Value SetProperty(string name, string text, string comment) {
                if(String.IsNullOrEmpty(name)) throw new ArgumentNullException();

                if(text == null) {
                    Remove(name);
                    return null;
                }

                Property pProperty;
                if(TryGetValue(name, out pProperty))
                    return pProperty.SetText(text, comment);

                // The comment becomes the value's end-of-line comment. Property.Comment stays
                // null.
                return Add(name, new Value(text, comment)).GetValue();
            }

            /// <summary>
            /// ToString default
            /// </summary>
            /// <returns></returns>
            public new string ToString() {
                return ToString(OptionDuplicateName.Abort, false, false, false, ';');
            }

            /// <summary>
            /// ToString default
            /// </summary>
            /// <param name="duplicateNameAction">What to do when a section contain the same name properties.</param>
            /// <param name="valueEscape">\ become \\, CR become \r, LF become \n and TAB become \t, ...,  when it doesn't seem to be a comment.</param>
            /// <param name="valueSpacePreserve">All space at the beginning and at the end of text will be kept anyway.</param>
            /// <param name="valueCommentExist">Property can contain comment, text can't contain LF CRLF or CR followe by comment separator (';' or '#').</param>
            /// <param name="commentSeparator">' or #, all comment with the separater is a comment until the end of the line.</param>
            /// <returns></returns>
            public string ToString(OptionDuplicateName duplicateNameAction, bool valueEscape, bool valueSpacePreserve, bool valueCommentExist, char commentSeparator) {
                if(commentSeparator != ';' && commentSeparator != '#') throw new FormatException(CommentSeparatorException);
                var oBuild = new StringBuilder();

                // The end comment is rendered first, because whether it produced any text decides
                // whether a header is written.
                var sCommentAtEndSection = String.Empty;
                if(CommentAtEndSection != null)
                    sCommentAtEndSection = IniFileEx.ToStringCommentMultiline(CommentAtEndSection, commentSeparator);

                // A header is written whenever the section has a name, a comment, properties or an
                // end comment. An unnamed section with content therefore comes out as '[]', which
                // Parse reads back as the unnamed section. An unnamed section with nothing in it
                // writes nothing.
                if(Name.Length != 0 || Comment != null || Count != 0 || sCommentAtEndSection.Length != 0) oBuild.AppendFormat("[{0}]", Name);
                // The section comment follows the header on the same line: name 'a' with comment
                // 'note' and ';' gives '[a];note'. This is why Comment may not contain line
                // breaks.
                if(Comment != null) oBuild.AppendFormat("{1}{0}", Comment, commentSeparator);
                if(Name.Length != 0 || Comment != null || Count != 0 || sCommentAtEndSection.Length != 0) oBuild.AppendLine();

                foreach (var pProperty in this) {
                    oBuild.Append(pProperty.Value.ToString(duplicateNameAction, valueEscape, valueSpacePreserve, valueCommentExist, commentSeparator));
                }

                if(sCommentAtEndSection.Length != 0) oBuild.Append(sCommentAtEndSection);

                // One empty line follows each written section.
                if(Name.Length != 0 || Comment != null || Count != 0 || sCommentAtEndSection.Length != 0) oBuild.AppendLine();
                return oBuild.ToString();
            }
        }
        #endregion Section

        #region Property
        /// <summary>
        /// A list of values sharing one name. Every constructor adds one value, and the Remove
        /// methods refuse to take away the last one. More than one value arises from MultiValue
        /// parsing or explicit adds.
        /// </summary>
        public class Property : List<Value>, ICloneable, SharedLibrary.Tool.IDisposable, System.IDisposable {

            #region Ctor-Dtor-Dispose
            ~Property() {
                Dispose(false);
            }

            public bool IsDisposed { get; private set; }

            public event PropertyChangedEventHandler OnDisposed;

            public void Dispose() {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            protected virtual void Dispose(bool disposing) {
                // Detached first, because disposing a value would otherwise remove it from this
                // list during the loop below.
                foreach (var value in this)
                    value.OnDisposed -= DoValueDisposed;
                OnCollectionChanged = null;
                OnCollectionChanging = null;
                OnCommentChanged = null;
                OnCommentChanging = null;
                OnNameChanged = null;
                OnNameChanging = null;

                if (disposing && !IsDisposed) {
                    foreach (var value in this)
                        value.Dispose();
                    IsDisposed = true;
                    if (OnDisposed != null)
                        OnDisposed(this, new PropertyChangedEventArgs(false));
                }
                OnDisposed = null;

            }
            #endregion Ctor-Dtor-Dispose

            #region property

            public readonly bool NameCaseSensitive;

            public event PropertyChangingCancelEventHandler OnNameChanging;
            public event PropertyChangedEventHandler OnNameChanged;
            public string Name {
                get { return _name; }
                private set {
                    if(IsDisposed) throw new ObjectDisposedException(GetType().Name);
                    if(value == null) throw new ArgumentNullException("value");
                    // c == '=' c == ':' can be change by just write it
                    if(value.Any(c => (c == '=' || Char.IsControl(c))) || value.Length > 0 && (Char.IsWhiteSpace(value[0]) || Char.IsWhiteSpace(value[value.Length - 1]))) throw new FormatException("Property name can't contain \\r \\n or leading or following with white space");
                    if(String.Compare(_name, value, StringComparison.Ordinal) == 0) return;
                    if(OnNameChanging != null) {
                        var oE = new PropertyChangingCancelEventArgs(value);
                        OnNameChanging(this, oE);
                        if(oE.Cancel) return;
                    }


                    var oCurrent = new PropertyChangedEventArgs(_name);
                    _name = value;

                    if(OnNameChanged != null) OnNameChanged(this, oCurrent);
                }
            }
            private string _name;

            public event PropertyChangingCancelEventHandler OnCommentChanging;
            public event PropertyChangedEventHandler OnCommentChanged;
            public string Comment {
                get { return _comment; }
                // May span lines. It is written above the name=value lines, one comment line per
                // line.
                set {
                    if(IsDisposed) throw new ObjectDisposedException(GetType().Name);
                    if(String.Compare(_comment, value, StringComparison.Ordinal) == 0) return;
                    if(OnCommentChanging != null) {
                        var oE = new PropertyChangingCancelEventArgs(value);
                        OnCommentChanging(this, oE);
                        if(oE.Cancel) return;
                    }

                    var oCurrent = new PropertyChangedEventArgs(_comment);
                    _comment = value;

                    if(OnCommentChanged != null) OnCommentChanged(this, oCurrent);
                }
            }
            private string _comment;
            #endregion property

            #region Ctor

            private Property() { throw new ApplicationException(); }
            private Property(IEnumerable<Value> collection) { throw new ApplicationException(); }
            private Property(int capacity) { throw new ApplicationException(); }

            public Property(Property property) {
                Name = property.Name;
                Comment = property.Comment;
                NameCaseSensitive = property.NameCaseSensitive;
                foreach (var value in property)
                    Add(new Value(value));
            }

            public Property(string name, bool nameCaseSensitive, string text) {
                if(text == null) throw new ArgumentNullException("text");
                Name = name;
                Comment = null;
                NameCaseSensitive = nameCaseSensitive;
                Add(new Value(text, null));
            }

            public Property(string name, bool nameCaseSensitive, Value value) {
                if(value == null) throw new ArgumentNullException("value");
                Name = name;
                Comment = null;
                NameCaseSensitive = nameCaseSensitive;
                Add(value);
            }

            public Property(string name, string comment, bool nameCaseSensitive, string value) {
                if(value == null) throw new ArgumentNullException("value");
                Name = name;
                Comment = comment;
                NameCaseSensitive = nameCaseSensitive;
                Add(new Value(value, null));
            }

            public Property(string name, string comment, bool nameCaseSensitive, Value value) {
                if(value == null) throw new ArgumentNullException("value");
                Name = name;
                Comment = comment;
                NameCaseSensitive = nameCaseSensitive;
                Add(value);
            }
            #endregion Ctor

            #region ICloneable Members

            public object Clone() {
                return new Property(this);
            }

            #endregion ICloneable Members

            #region General function
            private void DoValueDisposed(object sender, PropertyChangedEventArgs args) {
                Remove((Value)sender);
            }

            /// <summary>
            /// Property value index, can't affect <see cref="Value"/> if <see cref="string"/> is not <see langword="null"/>
            /// </summary>
            /// <param name="index">Index of an existing value</param>
            public new Value this[int index] {
                // Replaces the value at index. Events carry the index as their key.
                get { return base[index]; }
                set {
                    if(IsDisposed) throw new ObjectDisposedException(GetType().Name);
                    if(value == null) throw new ArgumentNullException("value");
                    if(value.IsDisposed) throw new ObjectDisposedException(value.GetType().Name);
                    var pCurrent = base[index];
                    if(OnCollectionChanging != null) {
                        var oE = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Replace, new Dictionary<int, Value> { { index, value } }, new Dictionary<int, Value> { { index, pCurrent } });
                        OnCollectionChanging(this, oE);
                        if(oE.Cancel) return;
                    }


                    // Unsubscribe before disposing the replaced value, so that disposing it does
                    // not call Remove on this list.
                    pCurrent.OnDisposed -= DoValueDisposed;
                    pCurrent.Dispose();
                    value.OnDisposed += DoValueDisposed;
                    base[index] = value;

                    if(OnCollectionChanged != null) OnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new Dictionary<int, Value> { { index, value } }, new Dictionary<int, Value> { { index, pCurrent } }));
                }
            }

            public event CollectionChangingCancelEventHandler OnCollectionChanging;
            public event CollectionChangedEventHandler OnCollectionChanged;
            #endregion General function

            #region function use only by IOBytes
            /// <summary>
            /// Value can't be null
            /// </summary>
            /// <param name="text">Can't be null</param>
            public Value Add(string text) {
                var pValue = new Value(text);
                Add(pValue);
                return pValue;
            }
            /// <summary>
            /// Value can't be null
            /// </summary>
            /// <param name="text">Can't be null</param>
            /// <param name="comment"></param>
            public Value Add(string text, string comment) {
                var pValue = new Value(text, comment);
                Add(pValue);
                return pValue;
            }
            #endregion function use only by IOBytes

            #region inherited
            /// <param name="value">Can't be null</param>
            public void Add(Value value) {
                if(IsDisposed) throw new ObjectDisposedException(GetType().Name);
                if(value == null) throw new ArgumentNullException("value");
                if(value.IsDisposed) throw new ObjectDisposedException(value.GetType().Name);

                if(OnCollectionChanging != null) {
                    var oE = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Add, new Dictionary<int, Value> { { Count, value } });
                    OnCollectionChanging(this, oE);
                    if(oE.Cancel) return;
                }

                value.OnDisposed += DoValueDisposed;
                base.Add(value);
                if(OnCollectionChanged != null) OnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new Dictionary<int, Value> { { Count, value } }));
            }

            /// <param name="collection">Can't be null, can't contain null value</param>
            public new void AddRange(IEnumerable<Value> collection) {
                if(IsDisposed) throw new ObjectDisposedException(GetType().Name);
                if(collection == null) throw new ArgumentNullException("collection");
                // Everything is validated before the first change, so a bad item leaves the list
                // as it was. The collection is enumerated several times, so a lazily built
                // sequence must yield the same Value objects each time.
                if(collection.Any(v => (v == null))) throw new ArgumentException("A value into the collection is null");
                if(collection.Any(v => (v.IsDisposed))) throw new ObjectDisposedException("A value into the collection is disposed");
                Dictionary<int, Value> oValues = null;
                if(OnCollectionChanging != null || OnCollectionChanged != null) {
                    var iIndex = Count;
                    // Keys are the positions the items will take: with Count 2 and three items,
                    // they are 2, 3 and 4.
                    oValues = collection.ToDictionary(_ => (iIndex++));
                }

                if(OnCollectionChanging != null) {
                    var oE = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Add, oValues);
                    OnCollectionChanging(this, oE);
                    if(oE.Cancel) return;
                }

                foreach (var oValue in collection)
                    oValue.OnDisposed += DoValueDisposed;
                base.AddRange(collection);
                if(OnCollectionChanged != null) OnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Add, oValues));
            }

            public new void Clear() {
                Dictionary<int, Value> oValues = null;
                if(OnCollectionChanging != null || OnCollectionChanged != null) {
                    var iIndex = 0;
                    oValues = this.ToDictionary(_ => (iIndex++));
                }

                if(OnCollectionChanging != null) {
                    var oE = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, oValues);
                    OnCollectionChanging(this, oE);
                    if(oE.Cancel) return;
                }

                foreach (var value in this) {
                    value.OnDisposed -= DoValueDisposed;
                    value.Dispose();
                }

                base.Clear();
                if(OnCollectionChanged != null) OnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oValues));
            }

            /// <exception cref="ObjectDisposedException">Property is disposed</exception>
            /// <exception cref="ArgumentNullException"><param name="text"/> is <see langword="null"/></exception>
            /// <exception cref="Exception">The value is the last one of the property</exception>
            public new bool Remove(Value value) {
                if(IsDisposed) throw new ObjectDisposedException(GetType().Name);
                if(value == null) throw new ArgumentNullException("value");

                var iIndex = IndexOf(value);
                if(iIndex < 0) return true;
                // Refused so that the property keeps at least one value.
                if(Count == 1) throw new Exception(String.Format("Can't remove the last value from property '{0}'", Name));

                if(OnCollectionChanging != null) {
                    var oE = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, new Dictionary<int, Value> {{iIndex, value}});
                    OnCollectionChanging(this, oE);
                    if(oE.Cancel) return false;
                }

                // Detach before Dispose so that disposing does not re-enter Remove through
                // DoValueDisposed.
                value.OnDisposed -= DoValueDisposed;
                value.Dispose();
                base.RemoveAt(iIndex);
                if(OnCollectionChanged != null) OnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new Dictionary<int, Value> { { iIndex, value } }));
                return true;
            }

            /// <exception cref="ObjectDisposedException">Property is disposed</exception>
            /// <exception cref="ArgumentNullException"><param name="text"/> is <see langword="null"/></exception>
            /// <exception cref="Exception">All values of the property would be removed</exception>
            public new int RemoveAll(Predicate<Value> match) {
                if(match == null) throw new ArgumentNullException("match");
                var oValues = FindAll(match);
                if(oValues.Count == 0) return 0;
                // Checked before any change. If the predicate matches every value, this throws and
                // nothing is removed.
                if(Count == oValues.Count) throw new Exception(String.Format("Can't remove all value from property '{0}'", Name));
                Dictionary<int, Value> oValuesKey = null;
                if(OnCollectionChanging != null || OnCollectionChanged != null) {
                    var iIndex = 0;
                    // Keys here number the removed items from 0, not their list positions:
                    // removing the values at 1 and 3 reports keys 0 and 1.
                    oValuesKey = oValues.ToDictionary(_ => (iIndex++));
                }

                if(OnCollectionChanging != null) {
                    var oE = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, oValuesKey);
                    OnCollectionChanging(this, oE);
                    if(oE.Cancel) return 0;
                }

                foreach (var value in oValues) {
                    value.OnDisposed -= DoValueDisposed;
                    value.Dispose();
                    base.Remove(value);
                }

                if(OnCollectionChanged != null) OnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oValuesKey));
                return oValues.Count;
            }

            public new void RemoveAt(int index) {
                if(index < 0 || index >= Count) throw new ArgumentOutOfRangeException("index");
                if(Count == 1) throw new Exception(String.Format("Can't remove the last value from property '{0}'", Name));


                var pValue = this[index];

                if(OnCollectionChanging != null) {
                    var oE = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, new Dictionary<int, Value> { { index, pValue } });
                    OnCollectionChanging(this, oE);
                    if(oE.Cancel) return;
                }

                // Read again after the Changing handlers run, so the value disposed is the one at
                // index once they have finished.
                pValue = this[index];
                pValue.OnDisposed -= DoValueDisposed;
                pValue.Dispose();
                base.RemoveAt(index);
                if(OnCollectionChanged != null) OnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new Dictionary<int, Value> { { index, pValue } }));
            }

            public new void RemoveRange(int index, int count) {
                if(index < 0) throw new ArgumentOutOfRangeException("index");
                if(count < 0) throw new ArgumentOutOfRangeException("count");
                if(index + count > Count) throw new ArgumentException("index and count do not denote a valid range of elements in the List");
                // Removing the whole list is refused. The range is validated before the count == 0
                // early return.
                if(index == 0 && count == Count) throw new Exception(String.Format("Can't remove all value from property '{0}'", Name));
                if(count == 0) return;
                Dictionary<int, Value> oValues = null;
                if(OnCollectionChanging != null || OnCollectionChanged != null) {
                    var iIndex = index;
                    // Keys are list positions: index 2 with count 2 reports 2 and 3.
                    oValues = this.Skip(index).Take(count).ToDictionary(_ => (iIndex++));
                }

                if(OnCollectionChanging != null) {
                    var oE = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, oValues);
                    OnCollectionChanging(this, oE);
                    if(oE.Cancel) return;
                }

                foreach (var pValue in GetRange(index, count)) {
                    pValue.OnDisposed -= DoValueDisposed;
                    pValue.Dispose();
                }

                base.RemoveRange(index, count);
                if(OnCollectionChanged != null) OnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oValues));
            }
            #endregion inherited

            /// <summary>
            /// Find Value in the section
            /// </summary>
            /// <returns></returns>
            public string GetText() {
                return GetValue().Text;
            }

            /// <summary>
            /// Get 
            /// </summary>
            /// <returns></returns>
            public Value GetValue() {
                // Reading has a side effect. When the property holds several values, every value
                // after the first is removed before the first is returned, and Remove events are
                // raised with keys starting at 1. If a Changing handler cancels, null is returned
                // and nothing is removed.
                if(Count > 1) {
                    Dictionary<int, Value> oValues = null;
                    if(OnCollectionChanging != null || OnCollectionChanged != null) {
                        var iIndex = 1;
                        oValues = this.Skip(1).ToDictionary(_ => (iIndex++));
                    }

                    if(OnCollectionChanging != null) {
                        var oE = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, oValues);
                        OnCollectionChanging(this, oE);
                        if(oE.Cancel) return null;
                    }

                    if(Count > 1) base.RemoveRange(1, Count - 1);
                    if(OnCollectionChanged != null) OnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oValues));
                }

                return base[0];
            }

            /// <summary>
            /// Set property value; omit comment to keep the current comment
            /// </summary>
            /// <param name="text">Property value, optional if there is other value than the first value</param>
            /// <returns>The value setted</returns>
            /// <exception cref="ObjectDisposedException">if the property is disposed.</exception>
            /// <exception cref="ArgumentNullException"><paramref name="text"/> is <see langword="null"/> and there is no property value in this <see cref="Property"/>.</exception>
            /// <exception cref="ArgumentException"><paramref name="comment"/> contain \\r or \\n.</exception>
            public Value SetText(string text) {
                // Keeps the first value's comment.
                if(Count == 0) return SetText(text, null);
                return SetText(text, this[0].Comment);
            }

            /// <summary>
            /// Set property value; omit comment to keep the current comment.
            /// </summary>
            /// <param name="text">Property value, optional if there is other value than the first value.</param>
            /// <param name="comment">Comment of the property.</param>
            /// <returns>The value setted</returns>
            /// <exception cref="ObjectDisposedException">if the property is disposed.</exception>
            /// <exception cref="ArgumentNullException"><paramref name="text"/> is <see langword="null"/> and there is no property value in this <see cref="Property"/>.</exception>
            /// <exception cref="ArgumentException"><paramref name="comment"/> contain \\r or \\n.</exception>
            public Value SetText(string text, string comment) {
                if(IsDisposed) throw new ObjectDisposedException(GetType().Name);
                if(text == null) throw new ArgumentNullException("text");
                if(Count == 0) return Add(text, comment);

                // Same text and same comment (null matching only null) with a single value means
                // there is nothing to do.
                var bSameText = this[0].Text.Equals(text, StringComparison.Ordinal) && (this[0].Comment == null && comment == null || (this[0].Comment != null && comment != null && this[0].Comment.Equals(comment, StringComparison.Ordinal)));
                if(bSameText && Count == 1) return this[0];


                Dictionary<int, Value> oValues = null;
                if(OnCollectionChanging != null || OnCollectionChanged != null) {
                    var iIndex = 1;
                    oValues = this.Skip(1).ToDictionary(_ => (iIndex++));
                }

                // Listeners are asked only when there are values beyond the first to drop. A
                // cancel returns null and changes nothing.
                if(OnCollectionChanging != null && Count > 1) {
                    var oE = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, oValues);
                    OnCollectionChanging(this, oE);
                    if(oE.Cancel) return null;
                }


                // The first Value object is updated in place, so references to it stay valid. The
                // other values are dropped.
                if (!bSameText) 
                    this[0].SetText(text, comment);
                if(Count > 1) base.RemoveRange(1, Count - 1);
                if(OnCollectionChanged != null) OnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oValues));

                return this[0];
            }

            /// <summary>
            /// ToString default
            /// </summary>
            /// <returns></returns>
            public new string ToString() {
                return ToString(OptionDuplicateName.Abort, false, false, false, ';');
            }

            /// <summary>
            /// ToString default
            /// </summary>
            /// <param name="duplicateNameAction">What to do when a section contain the same name properties.</param>
            /// <param name="valueEscape">\ become \\, CR become \r, LF become \n and TAB become \t, ...,  when it doesn't seem to be a comment.</param>
            /// <param name="valueSpacePreserve">All space at the beginning and at the end of text will be kept anyway.</param>
            /// <param name="valueCommentExist">Property can contain comment, text can't contain LF CRLF or CR followe by comment separator (';' or '#').</param>
            /// <param name="commentSeparator">' or #, all comment with the separater is a comment until the end of the line.</param>
            /// <returns></returns>
            public string ToString(OptionDuplicateName duplicateNameAction, bool valueEscape, bool valueSpacePreserve, bool valueCommentExist, char commentSeparator) {
                if(commentSeparator != ';' && commentSeparator != '#') throw new FormatException(CommentSeparatorException);
                // An empty property writes nothing, not even its name.
                if(Count == 0) return String.Empty;
                var oBuild = new StringBuilder();
                // The property comment goes above, one comment line per line of text.
                if(Comment != null) oBuild.Append(IniFileEx.ToStringCommentMultiline(Comment, commentSeparator));

                // Multiple value with empty comment kit use case for design user
                if(Count == 0) oBuild.AppendLine(Name + "=");
                else {
                    // Lines end with \r\n whatever the platform. Example for name 'a' with values
                    // '1' and '2': Abort throws, IgnoreSecond writes 'a=1', OverrideFirst writes
                    // 'a=2', and MultiValue writes 'a=1' and 'a=2' on two lines.
                    switch(duplicateNameAction) {
                    case OptionDuplicateName.Abort:
                        if (Count > 1) throw new FormatException(String.Format("Find many value with same property name '{0}'", Name));
                        // ReSharper disable once RedundantStringFormatCall
                        oBuild.AppendFormat("{0}={1}\r\n", Name, this[0].ToString(valueEscape, valueSpacePreserve, valueCommentExist, commentSeparator));
                        break;
                    case OptionDuplicateName.IgnoreSecond:
                        // ReSharper disable once RedundantStringFormatCall
                        oBuild.AppendFormat("{0}={1}\r\n", Name, this[0].ToString(valueEscape, valueSpacePreserve, valueCommentExist, commentSeparator));
                        break;
                    case OptionDuplicateName.OverrideFirst:
                        // ReSharper disable once RedundantStringFormatCall
                        oBuild.AppendFormat("{0}={1}\r\n", Name, this[Count - 1].ToString(valueEscape, valueSpacePreserve, valueCommentExist, commentSeparator));
                        break;
                    case OptionDuplicateName.MultiValue:
                        foreach (var value in this) {
                            // ReSharper disable once RedundantStringFormatCall
                            oBuild.AppendFormat("{0}={1}\r\n", Name, value.ToString(valueEscape, valueSpacePreserve, valueCommentExist, commentSeparator));
                        }
                        break;
                    }
                }

                return oBuild.ToString();
            }
        }
        #endregion Property

        #region Value
        /// <summary>
        /// One text plus an optional end-of-line comment. Every constructor and setter refuses a
        /// null text.
        /// </summary>
        public class Value : ICloneable, SharedLibrary.Tool.IDisposable, System.IDisposable {

            #region Ctor-Dtor-Dispose
            ~Value() {
                Dispose(false);
            }

            public bool IsDisposed { get; private set; }

            public event PropertyChangedEventHandler OnDisposed;

            public void Dispose() {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            protected virtual void Dispose(bool disposing) {
                OnCommentChanged = null;
                OnCommentChanging = null;
                OnValueChanged = null;
                OnValueChanging = null;

                if (disposing && !IsDisposed) {
                    IsDisposed = true;
                    if (OnDisposed != null)
                        OnDisposed(this, new PropertyChangedEventArgs(false));
                }
                OnDisposed = null;
            }
            #endregion Ctor-Dtor-Dispose

            #region property

            public event PropertyChangingCancelEventHandler OnValueChanging;
            public event PropertyChangedEventHandler OnValueChanged;
            public string Text {
                get { return _text; }
                set {
                    if(IsDisposed) throw new ObjectDisposedException(GetType().Name);
                    if(value == null) throw new ArgumentNullException("value");
                    if(String.Compare(_text, value, StringComparison.Ordinal) == 0) return;
                    if(OnValueChanging != null) {
                        var oE = new PropertyChangingCancelEventArgs(value);
                        OnValueChanging(this, oE);
                        if(oE.Cancel) return;
                    }

                    var oCurrent = new PropertyChangedEventArgs(_text);
                    _text = value;

                    if(OnValueChanged != null) OnValueChanged(this, oCurrent);
                }
            }
            private string _text;

            public event PropertyChangingCancelEventHandler OnCommentChanging;
            public event PropertyChangedEventHandler OnCommentChanged;
            public string Comment {
                get { return _comment; }
                set {
                    if(IsDisposed) throw new ObjectDisposedException(GetType().Name);
                    // Single line, since the comment is written after the text on the same line.
                    if(value != null) {
                        if(value.Any(c => (c == '\r' || c == '\n'))) throw new ArgumentException("Value comment can't contain \\r \\n");
                    }

                    if(String.Compare(_comment, value, StringComparison.Ordinal) == 0) return;
                    if(OnCommentChanging != null) {
                        var oE = new PropertyChangingCancelEventArgs(value);
                        OnCommentChanging(this, oE);
                        if(oE.Cancel) return;
                    }

                    var oCurrent = new PropertyChangedEventArgs(_comment);
                    _comment = value;

                    if(OnCommentChanged != null) OnCommentChanged(this, oCurrent);
                }
            }
            private string _comment;

            #endregion property

            #region Ctor

            /// <param name="value">Can't be null</param>
            public Value(Value value) {
                Text = value.Text;
                Comment = value.Comment;
            }
            /// <param name="text">Can't be null</param>
            public Value(string text) {
                if(text == null) throw new ArgumentNullException("text");
                Text = text;
                Comment = null;
            }
            /// <param name="text">Can't be null</param>
            public Value(string text, string comment) {
                if(text == null) throw new ArgumentNullException("text");
                Text = text;
                Comment = comment;
            }
            #endregion Ctor

            #region ICloneable

            public object Clone() {
                return new Value(this);
            }

            #endregion ICloneable

            #region general function
            /// <summary>
            /// Set value without modifaying the comment.
            /// </summary>
            /// <param name="text">Text can't be null.</param>
            /// <exception cref="ObjectDisposedException">if the value is not valid.</exception>
            /// <exception cref="ArgumentNullException">if <paramref name="text"/> is null</exception>
            /// <returns><see langword="true"/> if we affect text.</returns>
            public bool SetText(string text) {
                return SetText(text, Comment);
            }

            /// <summary>
            /// Set value and comment
            /// </summary>
            /// <param name="text">Text can't be null.</param>
            /// <param name="comment">Set a comment text no <see langword="null"/>.</param>
            /// <exception cref="ObjectDisposedException">if the value is not valid.</exception>
            /// <exception cref="ArgumentNullException">if <paramref name="text"/> is null</exception>
            /// <returns><see langword="true"/> if we affect comment or text.</returns>
            public bool SetText(string text, string comment) {
                if(IsDisposed) throw new ObjectDisposedException(GetType().Name);
                if(text == null) throw new ArgumentNullException("text");
                if(comment != null) {
                    if(comment.Any(c => (c == '\r' || c == '\n'))) throw new FormatException("Value comment can't contain \\r \\n");
                }

                var bSameText = String.Compare(_text, text, StringComparison.Ordinal) == 0;
                var bSameComment = comment == null && _comment == null || (comment != null && _comment != null && _comment.Equals(comment, StringComparison.Ordinal));
                // Nothing changes, so this returns true without raising events.
                if(bSameText && bSameComment) return true;
                if(!bSameText && OnValueChanging != null) {
                    var oE = new PropertyChangingCancelEventArgs(text);
                    OnValueChanging(this, oE);
                    if(oE.Cancel) return false;
                }
                if(!bSameComment && OnCommentChanging != null) {
                    var oE = new PropertyChangingCancelEventArgs(comment);
                    OnCommentChanging(this, oE);
                    if(oE.Cancel) return false;
                }

                // The old text and comment are captured before assignment, for the Changed
                // arguments.
                var pCurrentValue = new PropertyChangedEventArgs(_text);
                var pCurrentComment = new PropertyChangedEventArgs(_comment);
                _text = text;
                _comment = comment;

                if(OnValueChanged != null) OnValueChanged(this, pCurrentValue);
                if(OnCommentChanged != null) OnCommentChanged(this, pCurrentComment);

                return true;
            }

            /// <summary>
            /// ToString default
            /// </summary>
            /// <returns></returns>
            public new string ToString() {
                return ToString(false, false, false, ';');
            }

            /// <summary>
            /// ToString function to make convertion of the text
            /// </summary>
            /// <param name="valueEscape">\ become \\, CR become \r, LF become \n and TAB become \t, ...,  when it doesn't seem to be a comment.</param>
            /// <param name="valueSpacePreserve">All space at the beginning and at the end of text will be kept anyway.</param>
            /// <param name="valueCommentExist">Property can contain comment, text can't contain LF CRLF or CR followe by comment separator (';' or '#').</param>
            /// <param name="commentSeparator">' or #, all comment with the separater is a comment until the end of the line.</param>
            /// <returns></returns>
            public string ToString(bool valueEscape, bool valueSpacePreserve, bool valueCommentExist, char commentSeparator) {
                if(IsDisposed) throw new ObjectDisposedException(GetType().Name);
                if(commentSeparator != ';' && commentSeparator != '#') throw new FormatException(CommentSeparatorException);
                string sValue;
                // With escaping, edge white space is trimmed first unless it is kept, and what
                // remains is escaped, so control characters, ';' and '#' cannot break the line.
                // Example: '  a;b ' becomes 'a\;b'.
                if(valueEscape) {
                    if(valueSpacePreserve) sValue = TextEscape(Text);
                    else sValue = TextEscape(Text.Trim());
                }
                else {
                    if(valueSpacePreserve) sValue = Text;
                    else sValue = Text.Trim();
                    // Without escaping, the text must fit on one line as it is. Control characters
                    // other than tab throw, and with value comments the separator throws too,
                    // since Parse would cut the value there.
                    if(valueCommentExist) {
                        if(sValue.Any(c => (Char.IsControl(c) && c != '\t') || c == commentSeparator)) throw new ArgumentException("Somme text contain control char or comment separator. You need to use Escape");
                    }
                    else {
                        if(sValue.Any(c => (Char.IsControl(c) && c != '\t'))) throw new ArgumentException("Somme text contain control char. You need to use Escape");
                    }
                }

                // The comment is written only when value comments are enabled: text '1', comment
                // 'note' and ';' give '1;note'. Otherwise the comment is not written.
                if(valueCommentExist && Comment != null)
                    sValue = String.Format("{0}{2}{1}", sValue, Comment, commentSeparator);


                return sValue;
            }

            /// <summary>
            /// Function to make convert  of the text with escape char
            /// </summary>
            /// <param name="text">Text</param>
            /// <returns>Text with escape</returns>
            private static string TextEscape(IEnumerable<char> text) {
                // The inverse of the unescaping in Parse. Both ';' and '#' are escaped, whichever
                // separator is in use.
                var oData = new StringBuilder();
                foreach (var cChar in text) {
                    switch(cChar) {
                    case '\\':
                        oData.Append(@"\\");
                        break;
                    case '\r':
                        oData.Append(@"\r");
                        break;
                    case '\n':
                        oData.Append(@"\n");
                        break;
                    case '\t':
                        oData.Append(@"\t");
                        break;
                    case ';':
                        oData.Append(@"\;");
                        break;
                    case '#':
                        oData.Append(@"\#");
                        break;
                    default:
                        // Always four hex digits, because Parse reads up to four digits after \x
                        // and would otherwise swallow a following hex letter. Example: U+0001
                        // followed by 'A' is written as \x0001A and reads back as those two
                        // characters, while \x1A would read back as one character with code 0x1A.
                        if(Char.IsControl(cChar)) oData.AppendFormat(@"\x{0}", ((int)cChar).ToString("X4"));
                        else oData.Append(cChar);
                        break;
                    }
                }

                return oData.ToString();
            }
            #endregion general function
        }
        #endregion Value
    }
}
