using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using SharedLibrary;

namespace SharedLibrary.Tool.XmlToolFormat
{
    /// <summary>
    /// Keeps no parse state of its own: the static readers take an instance only to raise its
    /// ExceptionEventHandler, and they accept null when no reports are wanted.
    /// </summary>
    public class Xml10
    {
        /// <summary>
        /// Describes one repair: Message is readable text, Position is the index into the text when
        /// the report was raised (usually just past the char at fault), and Code is the number tied
        /// to the check that fired.
        /// </summary>
        public class ExceptionEventArgs : System.EventArgs
        {
            public ExceptionEventArgs(string message, int pos, int code)
            {
                this.Message = message;
                this.Position = pos;
                this.Code = code;
            }

            public string Message { get; private set; }
            public int Position { get; private set; }
            public int Code { get; private set; }
        }

        /// <summary>
        /// Raised synchronously for each repair while parsing. With no subscriber, or when the
        /// static parse gets a null instance, problems are still repaired but go unreported.
        /// GetAttributes also subscribes to a private instance to collect the reports of its trial
        /// parses.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> ExceptionEventHandler;

        /// <summary>
        /// Parses without any reporting; the document built is the same one the reporting overload
        /// builds.
        /// </summary>
        public static XDocument ParseAndCorrectsFast(string text, bool isHtml)
        {
            return ParseAndCorrectsFast(null, text, isHtml);
        }

        /// <summary>
        /// Returns the document built from text; xml10 may be null, which silences reports. At this
        /// level only a '&lt;' can start content: every other char that is not whitespace is
        /// dropped, so plain text outside elements is lost.
        /// </summary>
        public static XDocument ParseAndCorrectsFast(Xml10 xml10, string text, bool isHtml)
        {
            // parentNode stays the XDocument for the whole loop; the readers append declarations,
            // comments and the root element to it, and GetElement places a second top-level
            // element inside the first one.
            XContainer parentNode = new XDocument();
            int index = 0;

            // Utf8 begin with bom EF BB BF: start reading after it
            if (text.Length >= 3 && text[0] == 0xEF && text[1] == 0xBB && text[2] == 0xBF)
            {
                // The comparison is per char, so the three mark chars are skipped only when the
                // UTF-8 mark bytes arrived as three separate chars (U+00EF, U+00BB, U+00BF).
                index = 3;
            }

            // Together these make isFirstTagAndIsFirstPosition true only on the very first loop
            // turn: isEmpty turns false after the first char whatever it is, so an XML declaration
            // counts as first only when '<' is the first char after any mark.
            bool hasValidRootStart = true;
            bool isEmpty = true;
            // Index-aligned lists: lPrefixes[i] is bound to lNamespaces[i]. They start with the
            // reserved 'xml' prefix so xml:space and similar attributes resolve without a
            // declaration; GetElement appends or overrides entries and RestoreAttributes trims
            // them back.
            List<string> attributesPrefixes = new List<string> { "xml" };
            List<XNamespace> attributesNamespace = new List<XNamespace> { XmlTool.XmlXNamespace.NamespaceName };
            // Reads one char per turn and lets GetTag consume a whole construct after each '<',
            // moving index past it.
            while (index < text.Length)
            {
                // move index after getted char
                char c = text[index++];

                // document root have to contain start tag, spaces, comment, processing instruction
                // other chars ignored
                switch (c)
                {
                    case '<':
                        int nClosedTag;
                        // nClosedTag is not used at this level, since GetElement already handles
                        // end tags found at the document level. A true result clears
                        // hasValidRootStart.
                        if (GetTag(xml10, text, ref index, parentNode, (hasValidRootStart && isEmpty), isHtml, attributesPrefixes, attributesNamespace, out nClosedTag))
                        {
                            hasValidRootStart = false;
                        }
                        break;
                    default:
                        // Whitespace is accepted silently; any other char is dropped with code 0
                        // and the index just past it.
                        if (!IsS(c) && xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Document root containe none white space char or start tag '<'. Ignored unespected char", index, 0));
                        }
                        break;
                }
                isEmpty = false;
            }

            return (XDocument)parentNode;
        }

        /// <summary>
        /// Reads the construct after a '&lt;' (pos is just past it) and adds the resulting node to
        /// parentNode. Dispatch is on the first char after optional whitespace: '!' for CDATA,
        /// comments and declarations, '?' for processing instructions, '/' for end tags, a name
        /// start or '&gt;' for elements; other chars are skipped one at a time. Returns false when
        /// the construct was dropped or ran into the end of the text, and otherwise passes on the
        /// result of the reader it called; nClosedTag is set only by GetElement and stays 0
        /// otherwise.
        /// </summary>
        static bool GetTag(Xml10 xml10, string text, ref int pos, XContainer parentNode, bool isFirstTagAndIsFirstPosition, bool isHtml, List<string> lPrefixes, List<XNamespace> lNamespaces, out int nClosedTag)
        {
            nClosedTag = 0;

            // isStartPreview records that whitespace or a skipped char came between '<' and the
            // construct, which makes a '</>' reached that way be dropped; hasSpace moves from
            // false to true to null so the whitespace report is raised at most once; isFirstLoop
            // limits the skipped-char report to the first one.
            bool isStartPreview = false;
            bool? hasSpace = false;
            bool isFirstLoop = true;

            // start read loop
            while (true)
            {
                // Reached on the first turn or after a skipped char: the construct is abandoned
                // and nothing is added.
                if (pos >= text.Length)
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file after start tag '<'. Ignore current tag", pos, 10));
                    }
                    // Ignore current start tag char
                    return false;
                }
                // c is read and pos moved past it in one step; every reader below relies on pos
                // being one past the last char examined.
                char c = text[pos++];

                // Whitespace after '<' is tolerated, so '< a>' still opens element a, with code 12
                // reported once.
                while (IsS(c))
                {
                    if (hasSpace != null)
                    {
                        hasSpace = true;
                    }
                    isStartPreview = true;
                    if (pos >= text.Length)
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file after start tag '<'. Ignore current tag", pos, 11));
                        }
                        // stop !
                        return false;
                    }
                    c = text[pos++];
                }

                if (hasSpace == true)
                {
                    hasSpace = null;
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Start tag char '<' followed with space. Ignore space", pos, 12));
                    }
                }

                // The '<!' family: pos is just past '!', and startPos keeps that index for the
                // fallback comment below.
                if (c == '!')
                {
                    int startPos = pos;
                    if (pos >= text.Length)
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file after start tag '<!'. Ignore current tag", pos, 13));
                        }
                        // stop !
                        return false;
                    }
                    // A '<!' at the very end of the text drops the tag.
                    c = text[pos++];
                    hasSpace = false;
                    // Skips whitespace and chars outside the XML Char set, so '<! --' still reads
                    // as a comment, reported with code 15.
                    while (IsS(c) || !IsChar(c))
                    {
                        hasSpace = true;
                        if (pos >= text.Length)
                        {
                            if (xml10 != null && xml10.ExceptionEventHandler != null)
                            {
                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected white space and end of file after start tag '<!'. Ignore current tag", pos, 14));
                            }
                            // stop !
                            return false;
                        }
                        c = text[pos++];
                    }
                    if (hasSpace == true && xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Start tag char '<!' followed with space or unespeced char. Ignore space", pos, 15));
                    }

                    // CDATA is recognised by the six chars after '['; the bound test keeps
                    // Substring in range. On a match pos ends just past '<![CDATA[' and GetCData
                    // reads the content.
                    if (c == '[' && pos + 6 <= text.Length)
                    {
                        /// CDATA ref: XML Standard 4 Definitions chap: 2.7 CDStart 
                        string buffer = text.Substring(pos, 6);
                        if (buffer.Equals("CDATA[", StringComparison.OrdinalIgnoreCase))
                        {
                            pos += 6;
                            // Mixed case such as '<![cdata[' is accepted and only reported.
                            if (!buffer.Equals("CDATA[", StringComparison.Ordinal))
                            {
                                if (xml10 != null && xml10.ExceptionEventHandler != null)
                                {
                                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Start tag '<![CDATA[' has to be in uppercase. Continue", pos, 16));
                                }
                            }
                            return GetCData(xml10, text, ref pos, parentNode);
                        }
                    }
                    // Needs two dashes; after the increment pos is just past '<!--'. A single '-'
                    // falls through to the unknown-structure path.
                    if (c == '-' && pos < text.Length && text[pos] == '-')
                    {
                        // Comment , start tag  is '<!--'
                        pos += 1;
                        return GetComment(xml10, text, ref pos, parentNode);
                    }

                    // http://www.w3.org/2001/XMLSchema name ifentify as html type declaration type=""DOCTYPE", ENTITY, ELEMENT, ATTLIST , NOTATION...
                    if (IsNameStartChar(c) && c != ':')
                    {
                        // A name start other than ':' selects a declaration such as DOCTYPE or
                        // ENTITY; GetTypeDecleration expects pos just past that first name char.
                        return GetTypeDecleration(xml10, text, ref pos, parentNode);
                    }

                    // '<!>' produces no node.
                    if (c == '>')
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Start tag char '<!' followed with close char '>'. Ignored tag", pos, 17));
                        }
                        // Ignore current tag because empty
                        return false;
                    }

                    // Anything else after '<!' is kept as a comment holding the text from just
                    // after '!' up to and including the first '>', or to the end of the text; for
                    // example '<!#x>' gives the comment '#x>'.
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Start tag char '<!' followed with unknown structure. Set tag as comment", pos, 18));
                    }
                    while (true)
                    {
                        if (c == '>')
                        {
                            break;
                        }
                        if (pos >= text.Length)
                        {
                            if (xml10 != null && xml10.ExceptionEventHandler != null)
                            {
                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file after start tag '<!'. Ignore current tag", pos, 19));
                            }
                            break;
                        }
                        c = text[pos++];
                    }
                    // Returns false although a comment was added.
                    parentNode.Add(new XComment(text.Substring(startPos, pos - startPos)));
                    // Name of type decleration unknown. Ignore and return a comment
                    return false;
                }

                // pos is just past '?'; GetProcessingInstruction also recognises the XML
                // declaration.
                if (c == '?')
                {
                    return GetProcessingInstruction(xml10, text, ref pos, parentNode, isFirstTagAndIsFirstPosition, isHtml);
                }

                // Steps back so GetElement starts on the name's first char. For '<>' it starts on
                // '>' and GetName finds no name, which GetElement turns into an element named
                // UnamedTag holding the following content. For example '<1abc>' skips '1' with
                // code 25 and arrives here at 'a', opening element 'abc'.
                if ((IsNameStartChar(c) && c != ':') || c == '>')
                {
                    pos -= 1;
                    return GetElement(xml10, text, ref pos, isHtml, parentNode, lPrefixes, lNamespaces, false, false, out nClosedTag);
                }

                // End tag '</': whitespace and other unexpected chars before the name are skipped.
                // hasNameAfter records that something followed '</', so '</ >' becomes an unnamed
                // end tag that closes the current element, while a bare '</>' is dropped.
                if (c == '/')
                {
                    bool hasNameAfter = false;
                    hasSpace = false;
                    bool isFirstClosingTagNameChar = true;
                    while (true)
                    {
                        if (pos >= text.Length)
                        {
                            if (xml10 != null && xml10.ExceptionEventHandler != null)
                            {
                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file after start tag '<'. Ignore current tag", pos, 20));
                            }
                            // Ignore current tag because document kill
                            return false;
                        }
                        c = text[pos++];
                        while (IsS(c))
                        {
                            if (hasSpace != null)
                            {
                                hasSpace = true;
                            }
                            hasNameAfter = true;
                            if (pos >= text.Length)
                            {
                                if (xml10 != null && xml10.ExceptionEventHandler != null)
                                {
                                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file after start tag '<'. Ignore current tag", pos, 21));
                                }
                                // stop !
                                return false;
                            }
                            c = text[pos++];
                        }

                        if (hasSpace == true)
                        {
                            hasSpace = null;
                            if (xml10 != null && xml10.ExceptionEventHandler != null)
                            {
                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Start tag char '</' followed with space before tag name. Ignore space", pos, 22));
                            }
                        }

                        // A name follows the slash: GetElement reads it as an end tag.
                        if (IsNameStartChar(c) && c != ':')
                        {
                            pos -= 1;
                            // Steps back so GetElement sees the name's first char.
                            return GetElement(xml10, text, ref pos, isHtml, parentNode, lPrefixes, lNamespaces, false, true, out nClosedTag);
                        }

                        if (c == '>')
                        {
                            if (!hasNameAfter || isStartPreview)
                            {
                                if (xml10 != null && xml10.ExceptionEventHandler != null)
                                {
                                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Tag without name '</>'. Ignored tag", pos, 23));
                                }
                                // Ignore current tag because empty
                                return false;
                            }
                            // Reached after whitespace with pos now on '>', so GetElement finds no
                            // name and treats the tag as an unnamed end tag.
                            pos -= 1;
                            return GetElement(xml10, text, ref pos, isHtml, parentNode, lPrefixes, lNamespaces, false, true, out nClosedTag);
                        }
                        // Unexpected chars after '</' are dropped one at a time, reported only for
                        // the first, and they count as something after '</'.
                        if (isFirstClosingTagNameChar && xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Start tag char '</' followed with unespected char. Ignored char", pos, 24));
                        }
                        isFirstClosingTagNameChar = false;
                        hasNameAfter = true;
                    }
                }
                // Any other char right after '<', such as a digit or a quote, is skipped and the
                // scan restarts on the next char; only the first such char is reported.
                if (isFirstLoop && xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Start tag char '<' followed with unespected char. Ignored char", pos, 25));
                }
                isFirstLoop = false;
                isStartPreview = true;
            }
        }

        /// <summary>
        /// Reads '&lt;?target data?&gt;' with pos just past '?'. A target named xml in any case
        /// goes to GetXmlDeclaration; any other target is added at once as an
        /// XProcessingInstruction with empty data, and Data is filled in once the text is read up
        /// to '?&gt;' or the end of the text. Returns true when a node was added or the declaration
        /// was accepted, false when the tag was dropped.
        /// </summary>
        static bool GetProcessingInstruction(Xml10 xml10, string text, ref int pos, XContainer parentNode, bool isFirstTagAndIsFirstPosition, bool isHtml)
        {
            // hasSpace and isFirstValueChar limit the whitespace report and the skipped-char
            // report to one each.
            bool? hasSpace = false;
            bool isFirstValueChar = true;

            while (true)
            {
                // A '<?' at the end of the text drops the tag.
                if (pos >= text.Length)
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file after start tag '<?'. Ignore current tag", pos, 30));
                    }
                    return false;
                }
                char c = text[pos++];
                while (IsS(c))
                {
                    if (hasSpace != null)
                    {
                        hasSpace = true;
                    }
                    if (pos >= text.Length)
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file after start tag '<?'. Ignore current tag", pos, 31));
                        }
                        // stop !
                        return false;
                    }
                    c = text[pos++];
                }

                if (hasSpace == true)
                {
                    hasSpace = null;
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Start tag char '<?' followed with space. Ignore space", pos, 32));
                    }
                }

                // c is a name start char, so GetName returns a non-empty localname. isElement is
                // false, so no prefix is split off the target.
                if (IsNameStartChar(c) && c != ':')
                {
                    int startPos = pos - 1;
                    string localname;
                    string prefixe;
                    GetName(xml10, text, startPos, out pos, false, out prefixe, out localname);

                    // The match ignores case, so '<?XML ...?>' is also taken as the XML
                    // declaration.
                    if (localname.Equals("xml", StringComparison.OrdinalIgnoreCase))
                    {
                        // start tag '<?xml' attribut version is mandatory
                        return GetXmlDeclaration(xml10, text, ref pos, parentNode, isFirstTagAndIsFirstPosition, isHtml);
                    }

                    // The node is added before its data is read, so every exit below, including
                    // the end of the text, leaves it in the tree.
                    XProcessingInstruction processingInstruction = new XProcessingInstruction(localname, "");
                    parentNode.Add(processingInstruction);
                    // The text ended right after the target: the node stays with empty data.
                    if (pos >= text.Length)
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Unexpected end of file after start tag '<?{0}'. Keep tag with empty data", localname), pos, 33));
                        }
                        return true;
                    }

                    c = text[pos++];
                    // '<?pi>' keeps the node with empty data and takes the '>' as its end.
                    if (c == '>')
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("End tag '?>' missing '?'. Keep tag with empty data", pos, 34));
                        }
                        return true;
                    }

                    // '<?pi?>' ends here with empty data.
                    if (c == '?' && pos < text.Length && text[pos] == '>')
                    {
                        pos += 1;
                        return true;
                    }

                    // Only the single whitespace char separating target from data is dropped; any
                    // further whitespace belongs to the data, so '<?pi  a?>' gets the data ' a'. A
                    // non-whitespace char right after the target is reported and kept as the first
                    // data char.
                    StringBuilder data = new StringBuilder();

                    if (!IsS(c))
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Follow tag char '<?{0}' with unespected char. Missing a whitespace. Add withspace", pos, 35));
                        }
                        if (!IsChar(c) && xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Unexpected char inside tag '<?{0}'. Accept char and continue", localname), pos, 36));
                        }
                        data.Append(c);
                    }

                    // The data runs to the first '?>'; a '?' not followed by '>' stays in the
                    // data, and non-XML chars are reported but kept.
                    while (true)
                    {
                        if (pos >= text.Length)
                        {
                            if (xml10 != null && xml10.ExceptionEventHandler != null)
                            {
                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Unexpected end of file inside tag '<?{0}'. Keep tag with existing data", localname), pos, 37));
                            }
                            processingInstruction.Data = data.ToString();
                            return true;
                        }
                        c = text[pos++];
                        if (c == '?' && pos < text.Length && text[pos] == '>')
                        {
                            pos += 1;
                            processingInstruction.Data = data.ToString();
                            return true;
                        }
                        if (!IsChar(c) && xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Unexpected char inside tag '<?{0}'. Accept char and continue", localname), pos, 38));
                        }
                        data.Append(c);
                    }
                }

                // No target: '<?>' and '<??>' are dropped, the latter with pos moved past its '>';
                // other chars are skipped until a name start, '>' or '?>' appears.
                if (c == '>')
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Start tag char '<?' followed with unespected char. Ignored current tag", pos, 39));
                    }

                    // Ignore current tag because empty
                    return false;
                }
                else if (c == '?' && pos < text.Length && text[pos] == '>')
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Start tag char '<?' followed with unespected char. Ignored current tag", pos, 40));
                    }

                    // Ignore current tag because empty
                    pos += 1;
                    return false;
                }
                else if (isFirstValueChar && xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Start tag char '<?' followed with unespected char. Ignored char", pos, 41));
                }
                isFirstValueChar = false;
            }
        }

        /// <summary>
        /// Finishes '&lt;?xml' with pos just past 'xml': reads pseudo-attributes with GetAttributes
        /// in declaration mode, consumes the closing '?&gt;', checks version, encoding and
        /// standalone, then stores an XDeclaration on the document or keeps the raw tag as a
        /// comment. Returns false only when the text ends right after 'xml' or when none of the
        /// three attributes is present; neither case adds a node.
        /// </summary>
        static bool GetXmlDeclaration(Xml10 xml10, string text, ref int pos,
            XContainer parentNode, bool isFirstTagAndIsFirstPosition, bool isHtml)
        {
            // Five chars back from the end of 'xml' is the '<' of '<?xml' when nothing separates
            // them; the comment fallbacks below cut the raw tag from here.
            int startPos = pos - 5;

            if (pos >= text.Length)
            {
                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file after start tag '<?xml'. Ignore tag", pos, 51));
                }
                return false;
            }

            List<List<string>> attributes = new List<List<string>>();
            // In declaration mode GetAttribute reads names without splitting prefixes, and
            // GetAttributes stops before a '?' that precedes '>', leaving pos on it, on a lone
            // '>', or at the end of the text.
            GetAttributes(xml10, text, ref pos, true, isHtml, attributes);

            if (pos < text.Length)
            {
                // Expects '?>', and on success pos ends just past '>'. A lone '>' is reported with
                // code 52 and consumed as well, so '<?xml version="1.0">' still ends the
                // declaration there.
                char c = text[pos++];
                // strict, accept only '?>' termination
                if (c != '?' || (pos < text.Length && text[pos] != '>'))
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Xml declaration tag must end with '?>'. Continue", pos, 52));
                    }
                }
                else if (c != '>' && pos < text.Length)
                {
                    pos += 1;
                }
            }

            // Each value stays null when its attribute is absent and is passed to XDeclaration as
            // it is.
            string version = null;
            string encoding = null;
            string standalone = null;
            int indexVersion = -1;
            int indexEncoding = -1;
            int indexStandalone = -1;
            int index = -1;
            // Each entry is [prefix, localname, value]; GetAttribute has already dropped
            // duplicates, so each of the three names is found at most once and index records its
            // position in written order.
            foreach (List<string> attribut in attributes)
            {
                index += 1;
                if (string.IsNullOrEmpty(attribut[0]))
                {
                    if (attribut[1] == "version")
                    {
                        version = attribut[2];
                        indexVersion = index;
                    }
                    else if (attribut[1] == "encoding")
                    {
                        encoding = attribut[2];
                        indexEncoding = index;
                    }
                    else if (attribut[1] == "standalone")
                    {
                        standalone = attribut[2];
                        indexStandalone = index;
                    }
                    else if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Xml declaration contain unespected attribut '{0}'. Ingnore attribute", attribut[1]), pos, 53));
                    }
                }
            }

            // Without version the declaration is dropped only when encoding and standalone are
            // also absent; otherwise it is kept with a null version and code 55.
            if (version == null)
            {
                // version not find
                if (encoding == null && standalone == null)
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Xml declaration need attribut 'version' and optional attributs 'encoding', 'standalone'. Ingnore declaration", pos, 54));
                    }
                    return false;
                }

                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Xml declaration need the attribut 'version' set to '1.0'. Contine", pos, 55));
                }
            }
            else if (version != "1.0" && xml10 != null && xml10.ExceptionEventHandler != null)
            {
                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Xml declaration need the attribut 'version' set to '1.0'. Contine", pos, 56));
            }
            // version must be the first pseudo-attribute; a later position is reported but the
            // value is still used.
            if (indexVersion != -1 && indexVersion != 0 && xml10 != null && xml10.ExceptionEventHandler != null)
            {
                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Xml declaration need the attribut 'version' at 1st position. Continue", pos, 57));
            }

            if (encoding != default(string))
            {
                // The pattern requires a letter followed by letters, digits, '.', '_' or '-'. A
                // mismatch is only reported and the value is stored as written.
                if (!System.Text.RegularExpressions.Regex.IsMatch(encoding, "^[A-Za-z][A-Za-z0-9\\._\\-]*$"))
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Xml declaration need the attribut 'encoding' value to follow regular expression [A-Za-z][A-Za-z0-9._-]* . Continue", pos, 58));
                    }
                }
            }

            if (standalone != default(string))
            {
                // A value other than yes or no in any case raises code 59; the right word in the
                // wrong case raises code 60. Either way the value is kept.
                if (!(standalone.Equals("yes", StringComparison.OrdinalIgnoreCase) || standalone.Equals("no", StringComparison.OrdinalIgnoreCase)))
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Xml declaration need the attribut 'standalone' value equal to 'yes' or 'no'. Continue", pos, 59));
                    }
                }
                else if (!(standalone.Equals("yes", StringComparison.Ordinal) || standalone.Equals("no", StringComparison.Ordinal)))
                {
                    // When standalone="yes" or standalone="no"
                    // https://www.w3.org/TR/xml/#sec-prolog-dtd
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Xml declaration need the attribut 'standalone' value equal to 'yes' or 'no' in loweer case. Continue", pos, 60));
                    }
                }
                // Compares positions in written order: with standalone at 0 and encoding at 1 the
                // check fires. When encoding is absent indexEncoding stays -1, so there is no
                // report.
                if (indexStandalone != -1 && indexStandalone <= indexEncoding)
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Xml declaration need the attribut 'standalone' position after attribut 'encoding'. Continue", pos, 61));
                    }
                }
            }

            // Placement decides the outcome: inside an element the raw tag becomes a comment; at
            // document level the first declaration is stored even when it was not the very first
            // thing in the text (code 63), and any later one becomes a comment (code 64).
            if (parentNode.NodeType != XmlNodeType.Document)
            {
                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Xml declaration '<?xml' have to be at root level and first position, first char. Set as comment.", pos, 62));
                }
                // The comment keeps the raw text from the '<' of '<?xml' through the consumed end.
                parentNode.Add(new XComment(text.Substring(startPos, pos - startPos)));
            }
            else if (!isFirstTagAndIsFirstPosition)
            {
                // The declaration slot is still free, so the misplaced declaration is stored with
                // a report.
                if (((XDocument)parentNode).Declaration == null)
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Xml declaration have to be the first tag at first char. Continue", pos, 63));
                    }
                    ((XDocument)parentNode).Declaration = new XDeclaration(version, encoding, standalone);
                }
                else
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Xml declaration have to be the first tag at first char. Xml declaration already define. Set as comment.", pos, 64));
                    }
                    parentNode.Add(new XComment(text.Substring(startPos, pos - startPos)));
                }
            }
            else
            {
                ((XDocument)parentNode).Declaration = new XDeclaration(version, encoding, standalone);
            }

            return true;
        }

        /// <summary>
        /// Reads attributes into the list until the tag's end and leaves pos on the '&gt;' or on
        /// the '/' of '/&gt;' (the '?' of '?&gt;' in declaration mode) so the caller consumes the
        /// end itself; at the end of the text pos is left at the length. Unexpected chars are
        /// reported and skipped. A stray quote without a name triggers two trial parses, after
        /// which the method returns having already read to the tag's end.
        /// </summary>
        static void GetAttributes(Xml10 xml10, string text, ref int pos, bool isXmlDeclaration, bool isHtml, List<List<string>> attributes)
        {
            // A char directly after the tag name with no whitespace between is reported once, with
            // code 72.
            bool isFirstCharInTag = true;
            while (true)
            {
                if (pos >= text.Length)
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file in tag attributes location", pos, 70));
                    }
                    return;
                }
                char c = text[pos++];

                // Whitespace between attributes is skipped and also satisfies the separator rule
                // for the first attribute.
                if (IsS(c))
                {
                    isFirstCharInTag = false;
                    continue;
                }

                // The name start char is consumed here; GetAttribute steps back one to include it.
                if (IsNameStartChar(c) && c != ':')
                {
                    GetAttribute(xml10, text, ref pos, isXmlDeclaration, isHtml, attributes);
                    isFirstCharInTag = false;
                    continue;
                }

                // pos backs onto '>' so the caller sees and consumes it.
                if (c == '>')
                {
                    // bad char to continue, let view what append from the caller
                    pos -= 1;
                    return;
                }
                // '/' (or '?' in declaration mode) counts as the tag end only before '>' or the
                // end of the text; otherwise it falls through and is dropped as an unexpected
                // char.
                if ((!isXmlDeclaration && c == '/') || (isXmlDeclaration && c == '?'))
                {
                    if (pos >= text.Length)
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file in tag attributes location", pos, 71));
                        }
                        pos -= 1;
                        return;
                    }
                    else if (text[pos] == '>')
                    {
                        // bad char to continue, let view what append from the caller
                        pos -= 1;
                        return;
                    }
                }

                if (isFirstCharInTag)
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(
                            string.Format("Unexpected char '{0}' in attributes location. First char must be white space before first attribute name. Ignore char", c), pos, 72));
                    }
                    isFirstCharInTag = false;
                }
                // A quote with no attribute name: two readings are tried on a private Xml10 whose
                // reports are collected, not forwarded. The string reading skips the whole quoted
                // string and parses what follows; the char reading drops only the quote and parses
                // from the next char. Fewer reports win; a tie goes to the reading that stops
                // earlier and, when both stop at the same index, to the string reading if
                // countNextCharInString is even. Only the winner's reports are raised, after code
                // 73 or 74.
                if (c == '\'' || c == '"')
                {
                    // posEndValueString becomes the index just past the closing quote, or stays -1
                    // when there is none; in that case neither trial runs and the else branch
                    // below drops just the quote, leaving pos right after it.
                    int posEndValueString = text.IndexOf(c, pos);
                    int posAfterchar = pos;
                    List<ExceptionEventArgs> exceptionsAsString = new List<ExceptionEventArgs>();
                    List<ExceptionEventArgs> exceptionsAsLostChar = new List<ExceptionEventArgs>();
                    List<List<string>> attsAfterGetStringEvent = new List<List<string>>();
                    int count = attributes.Count;
                    {
                        if (posEndValueString >= 0)
                        {
                            posEndValueString += 1;

                            // Add chars after
                            Xml10 xml10String = new Xml10();
                            // Reports from the trial are captured in a list instead of being
                            // raised on xml10.
                            xml10String.ExceptionEventHandler += (sender, e) =>
                            {
                                exceptionsAsString.Add(e);
                            };
                            GetAttributes(xml10String, text, ref posEndValueString, isXmlDeclaration, isHtml, attributes);
                            xml10String.ExceptionEventHandler = null;

                            // Moves the attributes found by the string reading out of the list, so
                            // the char reading starts from the same list state of count entries.
                            while (attributes.Count > count)
                            {
                                attsAfterGetStringEvent.Add(attributes[attributes.Count - 1]);
                                attributes.RemoveAt(attributes.Count - 1);
                            }

                            // Add chars before
                            xml10String.ExceptionEventHandler += (sender, e) =>
                            {
                                exceptionsAsLostChar.Add(e);
                            };
                            // The char reading starts just after the quote.
                            GetAttributes(xml10String, text, ref posAfterchar, isXmlDeclaration, isHtml, attributes);
                            xml10String.ExceptionEventHandler = null;
                        }

                        int countNextCharInString = 1;
                        if (posEndValueString == posAfterchar)
                        {
                            for (int loop = pos; loop < posEndValueString; loop += 1)
                            {
                                if (text[pos] == c)
                                {
                                    countNextCharInString += 1;
                                }
                            }
                        }

                        // Worked example: in '<a "x" b="1">' the string reading parses ' b="1"'
                        // without reports, while the char reading takes x as a name and stumbles
                        // over the quotes, raising several reports; the string reading wins, pos
                        // moves to the '>' and the list holds only b.
                        if (posEndValueString >= 0 && (exceptionsAsString.Count < exceptionsAsLostChar.Count
                            || (exceptionsAsString.Count == exceptionsAsLostChar.Count
                                && (posEndValueString < posAfterchar || (posEndValueString == posAfterchar && countNextCharInString %2 == 0)))))
                        {
                            if (xml10 != null && xml10.ExceptionEventHandler != null)
                            {
                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(
                                    string.Format("Unexpected char '{0}' as attribute value start without attribute name. Ignore value string", c), pos, 73));
                            }
                            // count stop avant la chaine
                            pos = posEndValueString;
                            // delete the chars before
                            attributes.RemoveRange(count, attributes.Count - count);
                            // and aser chars after '"'
                            attributes.AddRange(attsAfterGetStringEvent);
                            if (xml10 != null && xml10.ExceptionEventHandler != null)
                            {
                                foreach (var exception in exceptionsAsString)
                                {
                                    xml10.ExceptionEventHandler(xml10, exception);
                                }
                            }
                        }
                        else
                        {
                            if (xml10 != null && xml10.ExceptionEventHandler != null)
                            {
                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(
                                    string.Format("Unexpected char '{0}' as attribute value start without attribute name. Ignore char", c), pos, 74));
                            }
                            // count stop second test
                            // lose the first char using start to index
                            pos = posAfterchar;
                            // The char reading keeps the attributes it left in the list and the
                            // position where it stopped.
                            if (xml10 != null && xml10.ExceptionEventHandler != null)
                            {
                                foreach (var exception in exceptionsAsLostChar)
                                {
                                    xml10.ExceptionEventHandler(xml10, exception);
                                }
                            }
                        }
                        // Returns in both cases, because the winning trial already read to the end
                        // of the attribute area.
                        return;
                    }
                }
                // Any other char is dropped with code 75 and the loop goes on.
                if (xml10 != null)
                {
                    if (xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Unexpected char '{0}' in attributes location. Ignore char", c), pos, 75));
                    }
                }
            }
        }

        /// <summary>
        /// Reads one attribute starting one char before pos, since the caller has consumed its
        /// first name char, and appends [prefix, localname, value]; the value starts empty so a
        /// name without '=' keeps ''. A repeated prefix and name is reported with code 90; its
        /// value is still read to move pos past it but is not stored. Leaves pos just past the
        /// attribute, or one back so GetAttributes rereads the char that ended it.
        /// </summary>
        static void GetAttribute(Xml10 xml10, string text, ref int pos, bool isXmlDeclaration, bool isHtml, List<List<string>> attributes)
        {
            string localname;
            string prefixe;

            // move index one char before first attribute name
            int firstPos = pos - 1;

            // Get attribute name bettwen firstPos index start to pos index stop ( exclusive )
            // and move pos after stop 
            // value localname and prefix ar updated
            GetName(xml10, text, firstPos, out pos, !isXmlDeclaration, out prefixe, out localname);

            // Prefixes are split only outside declaration mode and are resolved later by
            // GetElement. Equality is ordinal on both parts, so 'a' and 'A' are different
            // attributes.
            bool add = true;
            if (attributes.Any(att => (att[0] == prefixe && att[1] == localname)))
            {
                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Attribute name duplicated. Ignore attribute", pos, 90));
                }
                add = false;
            }
            else
            {
                attributes.Add(new List<string> { prefixe, localname, string.Empty });
            }


            // The text ended right after the name: the attribute keeps ''.
            if (pos >= text.Length)
            {
                return;
            }

            char c = text[pos++];
            var hasWhiteSpace = false;
            // Whitespace between the name and '=' is tolerated with code 91; if the text ends
            // inside it the attribute keeps ''.
            while (IsS(c))
            {
                hasWhiteSpace = true;
                if (pos >= text.Length)
                {
                    // Ignore current attribut
                    return;
                }
                c = text[pos++];
            }
            if (hasWhiteSpace && xml10 != null && xml10.ExceptionEventHandler != null)
            {
                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Attribute name and '=' are seperated with space. Ignore space", pos, 91));
            }

            // A quote right after the name is read as if '=' had been written, so 'b"1"' gives b
            // with value 1 (code 92); pos steps back so the quote is read again below.
            if (c == '\'' || c == '"')
            {
                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Attribute name hat to be followed with '=' before quots", pos, 92));
                }
                c = '=';
                pos -= 1;
            }

            // Whitespace between '=' and the value is tolerated with code 93; if the text ends
            // after '=' or inside that whitespace, the attribute keeps ''.
            if (c == '=')
            {
                if (pos >= text.Length)
                {
                    // Ignore current attribut
                    return;
                }
                c = text[pos++];
                hasWhiteSpace = false;

                while (IsS(c))
                {
                    hasWhiteSpace = true;
                    if (pos >= text.Length)
                    {
                        // Ignore current attribut
                        return;
                    }
                    c = text[pos++];
                }
                if (hasWhiteSpace && xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("'=' and attribute value are seperated with space. Ignore space", pos, 93));
                }

                StringBuilder value = new StringBuilder();

                if (c == '\'' || c == '"')
                {
                    // A quote at the very end of the text leaves the value empty.
                    if (pos >= text.Length)
                    {
                        // Ignore current attribut
                        return;
                    }

                    char delim = c;
                    // search inside attribute value string if char '<' is usefull
                    // 2 consequent char '<' aren't permitted
                    // White space chars aren't aloved at the begain of the string attribute
                    if (!isXmlDeclaration)
                    {
                        // Element values only: the value is tested against the element's text to
                        // allow its own delimiter inside. posEndattribute is the next '<', moved
                        // back over whitespace before it; for each '>' before it, the text after
                        // that '>' (whitespace skipped) up to posEndattribute is compared with the
                        // text at the value start. When all of it matches and the delimiter
                        // follows right there, the value is taken to be that whole text, inner
                        // quotes included, with code 95.
                        int searchPos = pos;
                        var posEndattribute = text.IndexOf('<', searchPos);
                        if (posEndattribute >= 0)
                        {
                            searchPos += 1;
                            while (IsS(text[posEndattribute - 1]))
                            {
                                posEndattribute -= 1;
                            }
                            while (true)
                            {
                                if (searchPos >= posEndattribute)
                                {
                                    break;
                                }
                                searchPos = text.IndexOf('>', searchPos, posEndattribute - searchPos) + 1;
                                if (searchPos <= 0)
                                {
                                    break;
                                }
                                if (searchPos >= posEndattribute)
                                {
                                    break;
                                }
                                while (IsS(text[searchPos]))
                                {
                                    searchPos += 1;
                                }
                                if (searchPos >= posEndattribute)
                                {
                                    break;
                                }
                                int loop = 0;
                                for (; (searchPos + loop < posEndattribute); loop += 1)
                                {
                                    if (text[pos + loop] != text[searchPos + loop])
                                    {
                                        break;
                                    }
                                }
                                // Example: in '<a t="say "hi"">say "hi"</a>' the text 'say "hi"'
                                // after the first '>' matches the 8 chars at the value start and a
                                // '"' follows them, so t gets 'say "hi"' and pos ends past that
                                // last quote.
                                if (searchPos + loop == posEndattribute && text[pos + loop] == delim)
                                {
                                    posEndattribute = pos + loop;
                                    bool firstReport = true;
                                    while (pos < posEndattribute)
                                    {
                                        c = text[pos++];
                                        if (c == '&')
                                        {
                                            // References inside the value are decoded;
                                            // GetReference moves pos past the whole reference.
                                            value.Append(GetReference(xml10, text, ref pos, isHtml));
                                        }
                                        else
                                        {
                                            if (!IsChar(c) && xml10 != null && xml10.ExceptionEventHandler != null)
                                            {
                                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Unexpected char '{0}' inside attribute value. Continue", c), pos, 94));
                                            }
                                            if (firstReport && c == delim)
                                            {
                                                if (xml10 != null && xml10.ExceptionEventHandler != null)
                                                {
                                                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Attribut value look to be a copy from the tag content and contain unexpected char '{0}' inside attribute value. Insert the quot char into the attribut value and continue", c), pos, 95));
                                                }
                                                firstReport = false;
                                            }
                                            value.Append(c);
                                        }
                                    }
                                    if (add)
                                    {
                                        // The value goes into the entry appended above, which is
                                        // the list's last one; with add false no entry was
                                        // appended, so nothing is written and the last attribute
                                        // keeps its own value.
                                        attributes[attributes.Count - 1][2] = value.ToString();
                                    }
                                    // Skips the closing delimiter.
                                    pos += 1;
                                    return;
                                }
                            }
                        }
                    }

                    // Plain reading: up to the matching delimiter or the end of the text, with '&'
                    // references decoded by GetReference and non-XML chars reported but kept.
                    while (true)
                    {
                        c = text[pos++];
                        if (c == delim)
                        {
                            break;
                        }
                        else if (c == '&')
                        {
                            value.Append(GetReference(xml10, text, ref pos, isHtml));
                        }
                        else
                        {
                            if (!IsChar(c) && xml10 != null && xml10.ExceptionEventHandler != null)
                            {
                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Unexpected char '{0}' inside attribute value. Continue", c), pos, 96));
                            }
                            value.Append(c);
                        }
                        // Without a closing delimiter the value ends at the last char of the text
                        // and keeps what was read.
                        if (pos >= text.Length)
                        {
                            break;
                        }
                    }
                    if (add)
                    {
                        attributes[attributes.Count - 1][2] = value.ToString();
                    }
                }
                else if (!(c == '"' || c == '\'' || c == '=' || c == '>' || c == '<' || c == '`'
                    || (isXmlDeclaration && (c == '?' && (pos >= text.Length || text[pos] == '>')))))
                {
                    // Unquoted value, as in HTML: chars are taken until a quote, '=', '>', '<' or
                    // '`' (or a '?' before '>' in declaration mode), so '<a b=c>' gives b the
                    // value c; pos then steps back so GetAttributes reads the stop char.
                    while (true)
                    {
                        if (c == '&')
                        {
                            value.Append(GetReference(xml10, text, ref pos, isHtml));
                        }
                        else
                        {
                            value.Append(c);
                        }
                        if (pos >= text.Length)
                        {
                            break;
                        }
                        c = text[pos++];
                        if ((c == '"' || c == '\'' || c == '=' || c == '>' || c == '<' || c == '`'
                            || (isXmlDeclaration && (c == '?' && (pos >= text.Length || text[pos] == '>')))))
                        {
                            break;
                        }
                    }
                    pos -= 1;
                    if (add)
                    {
                        attributes[attributes.Count - 1][2] = value.ToString();
                    }
                    return;
                }
                else
                {
                    // Ignore attribut value string
                    pos -= 1;
                    // A value starting with a stop char is not read; the attribute keeps '' and
                    // GetAttributes reads that char again.
                    return;
                }
            }
            else
            {
                // attribute name hat to be followed with '='
                // close the attribut
                // and continue attributes reading
                // Ignore char
                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Attribute name hat to be followed with '='. Set attribut to empty string and continue whit the char as a new attribut", pos, 97));
                }
                // Names without '=' are allowed, as in the HTML form '<input disabled>': the
                // attribute keeps '' and pos backs up so GetAttributes reads the next char, such
                // as '>' or another name.
                pos -= 1;
                return;
            }
        }

        /// <summary>
        /// Decodes the reference after a '&amp;' (pos is just past it) and returns its text for an
        /// attribute value or text node. On any failure it returns '&amp;' with pos reset to just
        /// after the '&amp;', so the following chars are read again as ordinary text; '&amp;x y'
        /// thus stays '&amp;x y' apart from the report.
        /// </summary>
        static string GetReference(Xml10 xml10, string text, ref int pos, bool isHtml)
        {
            // return the string, used as node value o attribute value
            const string unknowEntity = "&";

            if (pos >= text.Length)
            {
                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file in reference location.", pos, 110));
                }
                // Ignore current reference
                return unknowEntity;
            }

            // initIndex is just after the '&'; every failure path puts pos back here.
            var initIndex = pos;
            var c = text[pos++];

            // Character reference '&#…;' or '&#x…;': the first digit seeds val, each later digit
            // shifts it (times 16 or 10) before being added, and ';' ends it. '&#65;' builds 6,
            // then 65, giving 'A'; '&#x41;' builds 4, then 4*16+1 = 65, the same 'A'.
            if (c == '#')
            {
                // absolute reference
                if (pos >= text.Length)
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file in reference location.", pos, 111));
                    }
                    // Ignore current reference
                    pos = initIndex;
                    return unknowEntity;
                }

                c = text[pos++];
                bool isHexValue = false;

                // Both 'x' and 'X' select hexadecimal.
                if (c == 'x' || c == 'X')
                {
                    isHexValue = true;
                    if (pos >= text.Length)
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file in reference location.", pos, 112));
                        }
                        // Ignore current reference
                        pos = initIndex;
                        return unknowEntity;
                    }
                    c = text[pos++];
                }

                int val;
                // The first char after '#' or '#x' must be a digit of that base; '&#;' and '&#xg;'
                // fail with code 113.
                if ('0' <= c && c <= '9')
                {
                    val = c - '0';
                }
                else if (isHexValue && 'a' <= c && c <= 'f')
                {
                    val = c - 'a' + 10;
                }
                else if (isHexValue && 'A' <= c && c <= 'F')
                {
                    val = c - 'A' + 10;
                }
                else
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected char in reference location.", pos, 113));
                    }
                    // Ignore current reference
                    pos = initIndex;
                    return unknowEntity;
                }

                while (pos < text.Length)
                {
                    c = text[pos++];
                    // ';' is tested before shifting, so the returned char is built from the digits
                    // read so far.
                    if (c == ';')
                    {
                        return ((char)val).ToString(CultureInfo.InvariantCulture);
                    }

                    if (isHexValue)
                    {
                        val <<= 4;
                    }
                    else
                    {
                        val *= 10;
                    }
                    // A char that is neither ';' nor a digit of the base, as in the decimal
                    // '&#12a;', fails with code 114.
                    if ('0' <= c && c <= '9')
                    {
                        val += c - '0';
                    }
                    else if (isHexValue && 'a' <= c && c <= 'f')
                    {
                        val += c - 'a' + 10;
                    }
                    else if (isHexValue && 'A' <= c && c <= 'F')
                    {
                        val += c - 'A' + 10;
                    }
                    else
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Reference must end with ';'", pos, 114));
                        }
                        // Ignore current reference
                        pos = initIndex;
                        return unknowEntity;
                    }
                    // Checked after every digit, so val never exceeds one UTF-16 unit: '&#x10000;'
                    // fails at its fifth digit with code 115.
                    if ((val <= 0xFFFF) == false)
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Reference code value, out of range.", pos, 115));
                        }
                        // Ignore current reference
                        pos = initIndex;
                        return unknowEntity;
                    }
                }
                // The text ended before ';', so the reference fails with code 116.
                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file in reference location.", pos, 116));
                }
                // Ignore current reference
                pos = initIndex;
                return unknowEntity;
            }
            else if (IsNameStartChar(c))
            {
                // Named reference: chars are read until ';', and a non-name char met first ends
                // the loop with code 120. IsNameStartChar admits ':' as the first char here.
                do
                {
                    if (pos < text.Length)
                    {
                        c = text[pos++];
                    }
                    else
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file in reference location.", pos, 117));
                        }
                        // Ignore current reference
                        pos = initIndex;
                        return unknowEntity;
                    }
                    if (c == ';')
                    {
                        // refText spans from the '&' one before initIndex through ';', for example
                        // '&amp;'.
                        string refText = text.Substring(initIndex - 1, pos - initIndex + 1);
                        switch (refText)
                        {
                            // The &amp; escape. This is the ampersand (&)
                            case "&amp;":
                                // The five predefined XML entities are matched case-sensitively.
                                return "&";
                            // The &gt; escape. This is a right angle bracket (>)
                            case "&gt;":
                                return ">";
                            // The &lt; escape. This is a left angle bracket (<)
                            case "&lt;":
                                return "<";
                            // The &quot; escape. This is a double quote (")
                            case "&quot;":
                                return "\"";
                            // The &apos; escape. This is a single quote (')
                            case "&apos;":
                                return "'";
                            // Other names go to WebUtility.HtmlDecode: a changed result means an
                            // HTML entity such as '&copy;', returned decoded as '©' and reported
                            // in XML mode with code 118; an unchanged result means an unknown
                            // name, handled like any other failure.
                            default:
                                // in html manage different html entities
                                // http://www.w3schools.com/html/html_entities.asp
                                // https://dev.w3.org/html5/html-author/charref

                                string val = System.Net.WebUtility.HtmlDecode(refText);
                                if (refText != val)
                                {
                                    if (!isHtml)
                                    {
                                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                                        {
                                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Reference error. Html entity '{0}' used in xml", refText), pos, 118));
                                        }
                                    }
                                    return val;
                                }
                                else
                                {
                                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                                    {
                                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Reference error. Unknow entity '{0}'", refText), pos, 119));
                                    }
                                    // Ignore current reference
                                    pos = initIndex;
                                    return unknowEntity;
                                }
                        }
                    }
                } while (IsNameChar(c));
                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected char in reference name.", pos, 120));
                }
                // Ignore current reference
                pos = initIndex;
                return unknowEntity;
            }
            // Any other char after '&', such as a space or a digit, fails with code 121.
            if (xml10 != null && xml10.ExceptionEventHandler != null)
            {
                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file in reference location.", pos, 121));
            }
            // Ignore current reference
            pos = initIndex;
            return unknowEntity;
        }

        /// <summary>
        /// Reads CDATA content with pos just past '&lt;![CDATA[' up to ']]&gt;' or the end of the
        /// text. Inside an element the content becomes an XCData, at document level an XComment
        /// (code 134). Returns true when ']]&gt;' was found, false when the content ran to the end
        /// of the text.
        /// </summary>
        static bool GetCData(Xml10 xml10, string text, ref int pos,
            XContainer parentNode)
        {
            // Ignore first '[CDATA[' because all already check by source code
            int startPos = pos;
            bool endTagFind = false;
            bool isFirstChar = true;
            while (true)
            {
                if (pos >= text.Length)
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        // Unterminated CDATA keeps everything to the end of the text as content.
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file inside CDATA. End the tag", pos, 130));
                    }
                    break;
                }
                char c = text[pos++];
                // Only looks ahead for ']]>'; the content is cut from the text once the scan ends.
                if (c == ']')
                {
                    if (pos >= text.Length)
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file inside CDATA. End the tag", pos, 131));
                        }
                        break;
                    }
                    c = text[pos++];
                    if (c == ']')
                    {
                        if (pos >= text.Length)
                        {
                            if (xml10 != null && xml10.ExceptionEventHandler != null)
                            {
                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file inside CDATA CDATA. End the tag", pos, 132));
                            }
                            break;
                        }
                        c = text[pos++];
                        if (c == '>')
                        {
                            endTagFind = true;
                            break;
                        }
                        // A third ']' steps back two so the run is rescanned from its second char:
                        // in 'a]]]>' the scan restarts at the middle ']', finds ']]>' and the
                        // content is 'a]'.
                        if (c == ']')
                        {
                            pos -= 2;
                        }
                    }
                }
                // Only the first non-XML char is reported, since isFirstChar turns false only when
                // such a char appears.
                if (isFirstChar)
                {
                    if (!IsChar(c))
                    {
                        isFirstChar = false;
                        if (xml10 != null)
                        {
                            if (xml10.ExceptionEventHandler != null)
                            {
                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Unexpected char '{0}' inside CDATA. Continue", c), pos, 133));
                            }
                        }
                    }
                }
            }

            // Placement decides the node type; the content is the same either way.
            if (parentNode.NodeType == XmlNodeType.Document)
            {
                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("CDATA not allowed in document root. Set CDATA as comment", pos, 134));
                }
                if (endTagFind)
                {
                    // pos - startPos - 3 leaves out the ']]>' just consumed.
                    parentNode.Add(new XComment(text.Substring(startPos, pos - startPos - 3)));
                    return true;
                }
                else
                {
                    parentNode.Add(new XComment(text.Substring(startPos)));
                    return false;
                }
            }
            else
            {
                if (endTagFind)
                {
                    parentNode.Add(new XCData(text.Substring(startPos, pos - startPos - 3)));
                    return true;
                }
                else
                {
                    parentNode.Add(new XCData(text.Substring(startPos)));
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads comment text with pos just past '&lt;!--' up to '--&gt;' or the end of the text
        /// and adds it to parentNode as an XComment. Returns false on every path, so a comment
        /// never clears hasValidRootStart in ParseAndCorrectsFast.
        /// </summary>
        static bool GetComment(Xml10 xml10, string text, ref int pos,
            XContainer parentNode)
        {
            int startPos = pos;

            bool isFirstChar = true;
            while (true)
            {
                if (pos >= text.Length)
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file inside comment. End the tag", pos, 150));
                    }
                    // An unterminated comment keeps everything to the end of the text.
                    parentNode.Add(new XComment(text.Substring(startPos)));
                    return false;
                }
                char c = text[pos++];
                // A '--' not followed by '>' is reported (code 153) and kept as text; a third '-'
                // also steps back two, so 'a--->' still ends at its '>' with the text 'a-'.
                if (c == '-')
                {
                    if (pos >= text.Length)
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file inside comment. End the tag", pos, 151));
                        }
                        parentNode.Add(new XComment(text.Substring(startPos)));
                        return false;
                    }
                    c = text[pos++];
                    if (c == '-')
                    {
                        if (pos >= text.Length)
                        {
                            if (xml10 != null && xml10.ExceptionEventHandler != null)
                            {
                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file inside comment after '--'. End the tag", pos, 152));
                            }
                            parentNode.Add(new XComment(text.Substring(startPos)));
                            return false;
                        }
                        c = text[pos++];
                        if (c == '>')
                        {
                            // Leaves out the '-->' just read.
                            parentNode.Add(new XComment(text.Substring(startPos, pos - startPos - 3)));
                            return false;
                        }
                        if (c == '-')
                        {
                            pos -= 2;
                        }
                        if (xml10 != null)
                        {
                            if (xml10.ExceptionEventHandler != null)
                            {
                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected '--' inside comment. Continue", pos, 153));
                            }
                        }
                    }
                }
                else if (isFirstChar)
                {
                    // Only chars outside a dash pair are checked, and only the first non-XML one
                    // is reported.
                    if (!IsChar(c))
                    {
                        isFirstChar = false;
                        if (xml10 != null)
                        {
                            if (xml10.ExceptionEventHandler != null)
                            {
                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Unexpected char '{0}' inside comment. Continue", c), pos, 154));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles '&lt;!NAME' with pos just past the name's first char. Only a DOCTYPE at document
        /// level, with no earlier DOCTYPE and no root element yet, becomes an XDocumentType; every
        /// other declaration, such as ENTITY or a misplaced DOCTYPE, is kept whole as a comment.
        /// The DOCTYPE body is split into tokens: names, quoted literals with their opening quote
        /// kept, and '[...]' subsets with the '[' kept; these are checked for the external-id shape
        /// and passed to XDocumentType.
        /// </summary>
        static bool GetTypeDecleration(Xml10 xml10, string text, ref int pos,
            XContainer parentNode)
        {
            char c;

            // Move pos on end of start tag '<!' + first name char assigned to localname variable
            int startPos = pos - 1;

            string prefix;
            string localname;

            GetName(xml10, text, startPos, out pos, false, out prefix, out localname);

            // typeName is the raw text read by GetName, prefix included, so the comparisons below
            // see what was written.
            string typeName = text.Substring(startPos, pos - startPos);

            // Any of these conditions turns the declaration into a comment, and each one that
            // holds is reported separately.
            if (!typeName.Equals("DOCTYPE", StringComparison.OrdinalIgnoreCase) || parentNode.NodeType != XmlNodeType.Document || ((XDocument)parentNode).DocumentType != null || ((XDocument)parentNode).Root != null)
            {
                if (!typeName.Equals("DOCTYPE", StringComparison.OrdinalIgnoreCase) && xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Type declaration name unknown '<!{0}'. Set tag as comment", text.Substring(startPos, pos - startPos)), pos, 170));
                }
                if (parentNode.NodeType != XmlNodeType.Document && xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Type declaration has to be located at document root. Set tag as comment", pos, 171));
                }
                if (parentNode.NodeType == XmlNodeType.Document && ((XDocument)parentNode).DocumentType != null && xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Type declaration is already define. Set tag as comment", pos, 172));
                }
                if (parentNode.NodeType == XmlNodeType.Document && ((XDocument)parentNode).Root != null && xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Can't set type declaration when document root already define. Set tag as comment", pos, 173));
                }

                // Widens startPos back to the '<', so the comment holds the whole declaration: the
                // comment text of '<!ENTITY x "y">' is that same string.
                startPos = text.LastIndexOf('<', startPos);
                // subsetState is 0 before any '[', 1 inside it and 2 after its ']'. A '>' ends the
                // scan only outside the brackets, so '<!X [a>b]>' is kept up to its last '>'.
                int subsetState = 0;
                while (true)
                {
                    if (pos >= text.Length)
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file after start tag '<!'. Return content as comment", pos, 174));
                        }
                        parentNode.Add(new XComment(text.Substring(startPos)));
                        return true;
                    }
                    c = text[pos++];
                    if (c == '[' && subsetState == 0)
                    {
                        subsetState = 1;
                        continue;
                    }
                    if (c == ']' && subsetState == 1)
                    {
                        subsetState = 2;
                        continue;
                    }
                    if (c == '>' && subsetState != 1)
                    {
                        break;
                    }
                }
                parentNode.Add(new XComment(text.Substring(startPos, pos - startPos)));
                // Name of type decleration unknown. Ignore and return a comment
                return true;
            }

            // Only the case of the keyword is checked here; '<!doctype' is accepted with a report.
            if (!typeName.Equals("DOCTYPE", StringComparison.Ordinal))
            {
                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Document type declaration tag name has to be in upper case '<!DOCTYPE'. Continue", pos, 175));
                }
            }

            // The text ended right after the keyword: the partial tag becomes a comment and false
            // is returned.
            if (pos >= text.Length)
            {
                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file after start tag '<!DOCTYPE'. Set tag as comment", pos, 176));
                }
                startPos = text.LastIndexOf('<', startPos);
                parentNode.Add(new XComment(text.Substring(startPos, pos - startPos)));
                return false;
            }
            c = text[pos];
            List<string> references = new List<string>();
            // hasQuot is null until the first char inside a quoted literal, true while that
            // literal is read, and false after any literal ends, so iSPubidChars checks the chars
            // of the first literal only when it is quoted, as the public id of a PUBLIC form is.
            bool? hasQuot = null;
            bool iSPubidChars = true;
            // hasWhiteSpaceBetweenValues is true when a token or the keyword has just ended with
            // no whitespace since; whitespace clears it, and a name or quote arriving while it is
            // true is reported with code 177.
            bool hasWhiteSpaceBetweenValues = true;
            string subsetname = null;
            while (true)
            {
                if (pos >= text.Length)
                {
                    // manage by return by break
                    break;
                }
                c = text[pos++];
                if (IsS(c))
                {
                    hasWhiteSpaceBetweenValues = false;
                    continue;
                }

                if (c == '>')
                {
                    break;
                }

                if (hasWhiteSpaceBetweenValues && ((IsNameStartChar(c) && c != ':') || c == '"' || c == '\''))
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Unexpected char '{0}' in document type declaration. White space must separe each string. Continue", c), pos, 177));
                    }
                    hasWhiteSpaceBetweenValues = false;
                }

                // The first name is the document type name; later names such as SYSTEM or PUBLIC
                // go into references, in order with the literals.
                if (IsNameStartChar(c) && c != ':')
                {
                    int namePos = pos - 1;
                    GetName(xml10, text, namePos, out pos, false, out prefix, out localname);
                    if (subsetname == null)
                    {
                        subsetname = text.Substring(namePos, pos - namePos);
                    }
                    else
                    {
                        // external id name
                        references.Add(text.Substring(namePos, pos - namePos));
                    }
                    hasWhiteSpaceBetweenValues = true;
                    continue;
                }
                else if (c == '[' || c == '"' || c == '\'')
                {
                    // Quoted literals end at the same quote and a subset ends at the first ']',
                    // with no nesting. The stored text keeps the opening char and drops the
                    // closing one, so "a.dtd" in quotes is stored as '"a.dtd'. At the end of the
                    // text the literal is stored as read so far.
                    int litteralPos = pos - 1;
                    char delimString;
                    if (c == '[')
                    {
                        delimString = ']';
                    }
                    else
                    {
                        delimString = c;
                    }

                    while (true)
                    {
                        if (pos >= text.Length)
                        {
                            // manage by return by break
                            string temp = text.Substring(litteralPos, pos - litteralPos);
                            references.Add(temp);
                            break;
                        }
                        c = text[pos++];
                        if (c == delimString)
                        {
                            string temp = text.Substring(litteralPos, pos - litteralPos - 1);
                            references.Add(temp);
                            break;
                        }
                        // Subset chars are not tested against the public-id set.
                        if (delimString != ']')
                        {
                            if (hasQuot == null)
                            {
                                hasQuot = true;
                            }
                            if (hasQuot == true)
                            {
                                // In PubidLiteral case only check content
                                iSPubidChars &= IsPubidChar(c);
                            }
                        }
                        // Non-XML chars in any literal are reported but kept.
                        if (!IsChar(c))
                        {
                            if (xml10 != null)
                            {
                                if (xml10.ExceptionEventHandler != null)
                                {
                                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Unexpected char '{0}' in document type declaration. Continue", c), pos, 178));
                                }
                            }
                        }
                    }
                    hasQuot = false;
                    continue;
                }
                else
                {
                    // Any other char between tokens, such as '(' or '%', is dropped.
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Unexpected char '{0}' in document type declaration. Ignore char", c), pos, 179));
                    }
                    hasWhiteSpaceBetweenValues = false;
                }
            }

            // check references
            // PubidLiteral : External ID
            // AttValue : string value of dtd node MUST be in same case as <!ENTITY ... >, example: <pieces>3 &PIECE1;&PiEcE5;&piece9;</pieces>
            // Reference : Reference ( EntityRef | CharRef )

            bool isComment = false;

            // Without a name the whole tag is kept as a comment instead of a document type.
            if (subsetname == null)
            {
                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("'<!DOCTYPE' name missing. Set tag as comment", pos, 180));
                }
                isComment = true;
            }

            // The shape checks only report and never stop: expected are an optional SYSTEM with
            // one literal or PUBLIC with two, then at most one subset, in that order.
            if (references.Count > 0)
            {
                // A subset first means there is no external id, and nothing may follow it.
                if (references[0][0] == '[')
                {
                    if (references.Count > 1)
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("No other literal value after subset [..] in '<!DOCTYPE'. Continue", pos, 181));
                        }
                    }
                }
                else if (references[0].Equals("SYSTEM", StringComparison.OrdinalIgnoreCase) || references[0].Equals("PUBLIC", StringComparison.OrdinalIgnoreCase))
                {
                    // Lower-case 'system' or 'public' is accepted with a report.
                    if (!references[0].Equals("SYSTEM", StringComparison.Ordinal) && !references[0].Equals("PUBLIC", StringComparison.Ordinal))
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("'<!DOCTYPE' external id 'SYSTEM' or 'PUBLIS' must be in uppercase. Continue", pos, 182));
                        }
                    }
                    if (references.Count <= 1 || (references[1][0] != '"' && references[1][0] != '\''))
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("'<!DOCTYPE' external id 'SYSTEM' or 'PUBLIS' need to be followed with a literal value. Continue", pos, 183));
                        }
                    }
                    // index is where the optional subset should sit: after SYSTEM and one literal
                    // (2), or after PUBLIC and two literals (3).
                    int index = 2;
                    if (references[0].Equals("PUBLIC", StringComparison.OrdinalIgnoreCase))
                    {
                        if (references.Count <= 2 || (references[2][0] != '"' && references[2][0] != '\''))
                        {
                            if (xml10 != null && xml10.ExceptionEventHandler != null)
                            {
                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("'<!DOCTYPE' external id 'PUBLIS' need to be followed with two literal value. Continue", pos, 184));
                            }
                        }
                        index = 3;
                    }
                    if (references.Count > index)
                    {
                        if (references[index][0] != '[')
                        {
                            if (xml10 != null && xml10.ExceptionEventHandler != null)
                            {
                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("'<!DOCTYPE' only subset value can followed the external id. Continue", pos, 185));
                            }
                        }
                        else if (references.Count > (index + 1))
                        {
                            // documenttype must only contain 3 text variable
                            if (xml10 != null && xml10.ExceptionEventHandler != null)
                            {
                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("No other literal value after subset [..] in '<!DOCTYPE'. Continue", pos, 186));
                            }
                        }
                    }
                }
                else
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("'<!DOCTYPE' external id unknown. Must be 'SYSTEM' or 'PUBLIS'. Continue", pos, 187));
                    }
                }
            }

            // ids are the first two quoted literals, and Substring(1) below strips the opening
            // quote or '[' kept in each token. One id is used as the system id, two as the public
            // and system ids.
            var ids = references.Where(ct => ct[0] == '\'' || ct[0] == '"').Take(2).ToArray();
            if (ids.Count() == 2 && hasQuot.HasValue && !iSPubidChars)
            {
                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("'<!DOCTYPE' public id literal value contain unespected char. Continue", pos, 188));
                }
            }
            // c holds the last char read; unless it is '>', the end of the text came first.
            if (pos >= text.Length && c != '>')
            {
                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file after start tag '<!DOCTYPE'. Continue", pos, 189));
                }
            }

            // The comment starts at the '<' before '!DOCTYPE'.
            if (isComment)
            {
                startPos = text.LastIndexOf('<', startPos);
                parentNode.Add(new XComment(text.Substring(startPos, pos - startPos)));
                return true;
            }

            var subset = references.FirstOrDefault(ct => ct[0] == '[');
            // For '<!DOCTYPE note SYSTEM "note.dtd">' references are SYSTEM and '"note.dtd', so
            // one id is found and the node is XDocumentType(note, null, note.dtd, null).
            if (ids.Count() == 1)
            {
                if (subset != null)
                {
                    parentNode.Add(new XDocumentType(subsetname, null, ids[0].Substring(1), subset.Substring(1)));
                }
                else
                {
                    parentNode.Add(new XDocumentType(subsetname, null, ids[0].Substring(1), null));
                }
            }
            else if (ids.Count() == 2)
            {
                if (subset != null)
                {
                    parentNode.Add(new XDocumentType(subsetname, ids[0].Substring(1), ids[1].Substring(1), subset.Substring(1)));
                }
                else
                {
                    parentNode.Add(new XDocumentType(subsetname, ids[0].Substring(1), ids[1].Substring(1), null));
                }
            }
            else
            {
                if (subset != null)
                {
                    parentNode.Add(new XDocumentType(subsetname, null, null, subset.Substring(1)));
                }
                else
                {
                    parentNode.Add(new XDocumentType(subsetname, null, null, null));
                }
            }
            // Returns true for a document type and for a comment alike; only the end of the text
            // right after the keyword returns false.
            return true;
        }

        /// <summary>
        /// Reads name chars from start, sets pos just past them and splits a qualified name. An
        /// empty name yields null for both outputs (code 191). A name with a leading or trailing
        /// colon or several colons is repaired with code 190: colons are trimmed and doubled ones
        /// collapsed, and when three or more parts remain only the last two are kept, so 'a:b:c'
        /// gives prefix 'b' and local name 'c'. With isElement false a colon is not split: the
        /// prefix is '' and the local name keeps it (code 192).
        /// </summary>
        static void GetName(Xml10 xml10, string text, int start, out int pos, bool isElement, out string prefixe, out string localname)
        {
            // read char bettwen range start, stop (exclusive) if it's allowed and check char
            pos = start;

            int qualifiedNameCharCount = 0;
            char c;
            // Every char, the first included, is tested with IsNameChar; callers check for a name
            // start before calling.
            while (pos < text.Length && IsNameChar(c = text[pos]))
            {
                pos += 1;
                if (c == ':')
                {
                    qualifiedNameCharCount += 1;
                }
            }

            localname = text.Substring(start, pos - start);
            // localname is empty when first char is not valid
            if (string.IsNullOrEmpty(localname))
            {
                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Tag name invalide '{0}'. Ignore name", text.Substring(start, pos - start)), pos, 191));
                }
                prefixe = null;
                localname = null;
                return;
            }

            // if is there ':' char inside localname
            if (localname[0] == ':' || localname[localname.Length - 1] == ':' || qualifiedNameCharCount > 1)
            {
                // repair localname
                localname = localname.Trim(':');
                while (localname.Contains("::"))
                {
                    localname = localname.Replace("::", ":");
                }
                var index1 = localname.LastIndexOf(':');
                if (index1 >= 0)
                {
                    var index2 = localname.LastIndexOf(':', index1 - 1);
                    if (index2 >= 0)
                    {
                        localname = localname.Substring(index2 + 1);
                    }
                    else
                    {
                        localname = localname.Substring(index1 + 1);
                    }
                    qualifiedNameCharCount = 1;
                }
                else
                {
                    qualifiedNameCharCount = 0;
                }

                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Tag name invalide '{0}'. Keep tag with sub name '{1}'", text.Substring(start, pos - start), localname), pos, 190));
                }
            }

            // No colon: the prefix is '' rather than null.
            if (qualifiedNameCharCount == 0)
            {
                prefixe = string.Empty;
                return;
            }

            if (!isElement)
            {
                // report problem
                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Tag name invalide '{0}', prefixe not allowed. Ignore prefixe", text.Substring(start, pos - start)), pos, 192));
                }
                prefixe = string.Empty;
                return;
            }

            // One colon is left: the name is split at it, so 'x:a' gives prefix 'x' and local name
            // 'a'.
            prefixe = localname.Substring(0, localname.IndexOf(':'));
            localname = localname.Substring(prefixe.Length + 1);
        }

        /// <summary>
        /// Reads a start or end tag with pos on its first name char, or on '&gt;' for an unnamed
        /// tag: name, attributes, namespace declarations, then the tag end. A start tag becomes an
        /// XElement added to parentNode whose content is read here until its end tag, an end tag
        /// closing an ancestor, or the end of the text; an end tag only reports in nClosedTag how
        /// many open elements it closes. Each return path first calls RestoreAttributes so
        /// declarations made by this tag do not reach its siblings.
        /// </summary>
        static bool GetElement(Xml10 xml10, string text, ref int pos,
            bool isHtml, XContainer parentNode,
            List<string> lPrefixes, List<XNamespace> lNamespaces,
            bool xmlSpacePreserve,
            bool isEndTag, out int nClosedTag)
        {
            nClosedTag = 0;

            // 1st char is letter or '_' or ':' or '>'
            int startPostionNumber = pos;

            string prefixe; string localname;
            GetName(xml10, text, startPostionNumber, out pos, true, out prefixe, out localname);

            List<List<string>> attributes = new List<List<string>> { };
            GetAttributes(xml10, text, ref pos, false, isHtml, attributes);

            // countNamespace marks where this tag's scope starts; lIndexReplace and
            // lNamespacesReplace record which existing bindings the tag overrides and their old
            // values, for RestoreAttributes.
            int countNamespace = lPrefixes.Count;
            List<int> lIndexReplace = new List<int>();
            List<XNamespace> lNamespacesReplace = new List<XNamespace>();
            for (int index = 0; index < attributes.Count; index += 1)
            {
                List<string> attribut = attributes[index];
                // An unprefixed 'xmlns' is rewritten to prefix 'xmlns' with an empty local name,
                // so default and prefixed declarations share one path and the default namespace is
                // bound to the prefix ''.
                if (string.IsNullOrEmpty(attribut[0]) && attribut[1] == "xmlns")
                {
                    attribut[0] = attribut[1];
                    attribut[1] = string.Empty;
                }

                if (attribut[0] == "xmlns")
                {
                    // Binding 'xml' to another URI or declaring the 'xmlns' prefix is dropped with
                    // code 210; index-- keeps the loop on the entry that moved into the removed
                    // slot.
                    if ((attribut[1] == "xml" && attribut[2] != XmlTool.XmlXNamespace.NamespaceName) || attribut[1] == "xmlns")
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Attribute '{0}:{1}=\"{2}\"' is not allowed. Ignore attribute", attribut[0], attribut[1], attribut[2]), pos, 210));
                        }
                        attributes.RemoveAt(index--);
                    }
                    else
                    {
                        // A prefix already in scope with a different URI is overwritten in place
                        // with its old value saved; a new prefix is appended. Default declarations
                        // are then removed from the attribute list, so the binding is carried only
                        // by the lists and by the element's XName.
                        var countPrefixe = lPrefixes.IndexOf(attribut[1]);
                        if (countPrefixe >= 0)
                        {
                            if (lNamespaces[countPrefixe].NamespaceName != attribut[2])
                            {
                                // replace in list of name of name for exclude copy on write
                                lIndexReplace.Add(countPrefixe);
                                lNamespacesReplace.Add(lNamespaces[countPrefixe]);
                                lNamespaces[countPrefixe] = XNamespace.Get(attribut[2]);
                            }
                        }
                        else
                        {
                            lPrefixes.Add(attribut[1]);
                            lNamespaces.Add(XNamespace.Get(attribut[2]));
                        }
                        if (string.IsNullOrEmpty(attribut[1]))
                        {
                            attributes.RemoveAt(index--);
                        }
                    }
                }
            }

            // get namespace for localname
            XNamespace attributNamespace = XNamespace.None;
            // prefixe is '' for an unprefixed name and null only when no name was read; '' maps to
            // the default namespace when one is in scope and otherwise to no namespace.
            if (prefixe != null)
            {
                var indexPrefixe = lPrefixes.IndexOf(prefixe);
                if (indexPrefixe < 0)
                {
                    // node tag prefixe unknown !
                    if (!string.IsNullOrEmpty(prefixe))
                    {
                        // An undeclared prefix gets a made-up namespace 'unknown_prefixe_N', N
                        // being the number of such namespaces in scope, so the first is
                        // 'unknown_prefixe_0'; the prefix is bound to it and a matching xmlns
                        // attribute is added to the element.
                        var counter = lNamespaces.Count(n => n.NamespaceName.StartsWith("unknown_prefixe_"));
                        attributNamespace = XNamespace.Get("unknown_prefixe_" + counter);

                        // add xmlns prefixe and add to tag namespace
                        lPrefixes.Add(prefixe);
                        lNamespaces.Add(attributNamespace);
                        attributes.Add(new List<string> { "xmlns", prefixe, attributNamespace.NamespaceName });

                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Tag '<{0}:{1}' use an unknown prefixe. Assigne to the prefixe the new namespace '{2}'", prefixe, localname, attributNamespace.NamespaceName), pos, 211));
                        }
                    }
                }
                else
                {
                    attributNamespace = lNamespaces[indexPrefixe];
                }
            }

            // Attribute prefixes get the same treatment. Unprefixed attributes get no namespace,
            // even under a default namespace. xmlns entries appended here extend the list while it
            // is walked and are passed over by the first test.
            for (int index = 0; index < attributes.Count; index += 1)
            {
                List<string> attribut = attributes[index];
                if (string.IsNullOrEmpty(attribut[0]) || attribut[0] == "xmlns")
                {
                    continue;
                }
                var countPrefixe = lPrefixes.IndexOf(attribut[0]);
                if (countPrefixe < 0)
                {
                    var counter = lNamespaces.Count(n => n.NamespaceName.StartsWith("unknown_prefixe_"));
                    var attributNamespaceInner = XNamespace.Get("unknown_prefixe_" + counter);
                    lPrefixes.Add(attribut[0]);
                    lNamespaces.Add(attributNamespaceInner);
                    attributes.Add(new List<string> { "xmlns", attribut[0], attributNamespaceInner.NamespaceName });

                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs(string.Format("Attribute '{0}:{1}' use an unknown prefixe. Assigne to the prefixe the new namespace '{2}'",
                            attribut[0], localname, attributNamespaceInner.NamespaceName), pos, 212));
                    }
                }
            }

            // GetAttributes left pos on the '/' of '/>' or on '>'; these steps move pos past the
            // whole tag end. When the text ended inside the tag, pos stays at the length.
            bool hasEndSlash = pos < text.Length && text[pos] == '/';
            if (hasEndSlash)
            {
                pos += 1;
            }

            // move pos on chat '>'
            if (pos < text.Length)
            {
                pos += 1;
            }

            // An end tag is handled as a start tag when it carries attributes or ends with '/>';
            // at document level a named end tag becomes an empty element, so a stray '</a>' before
            // the root adds an empty a.
            if (isEndTag && attributes.Count != 0)
            {
                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("End tag '</' contain unexpeced attribute. Continue as an open tag '<'", pos, 213));
                }
                isEndTag = false;
            }
            if (isEndTag & hasEndSlash)
            {
                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("End tag '</' is autoclosed '/>'. Continue as a normal autoclosed tag", pos, 214));
                }
                isEndTag = false;
            }
            if (isEndTag && parentNode.NodeType == XmlNodeType.Document)
            {
                // An unnamed end tag at document level closes nothing and is dropped; this is the
                // only path that returns false.
                if (localname == null)
                {
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("End tag '</ >' is unnamed and found in document root. Ignore tag", pos, 215));
                    }
                    // Ignore current tag because document kill
                    RestoreAttributes(countNamespace, lIndexReplace, lNamespacesReplace, lPrefixes, lNamespaces);
                    return false;
                }
                if (xml10 != null && xml10.ExceptionEventHandler != null)
                {
                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("End tag '</' found in document root. Continue as an autoclose tag", pos, 216));
                }
                isEndTag = false;
                hasEndSlash = true;
            }

            // An unnamed '</ >', or a name whose local name and namespace match the parent, closes
            // one level; nClosedTag = 1 makes the parent's GetElement return.
            if (isEndTag)
            {
                // unnamed mean </>

                if (localname == null || ((XElement)parentNode).Name.LocalName == localname && ((XElement)parentNode).Name.Namespace == attributNamespace)
                {
                    // tag have same name end tag
                    nClosedTag = 1;
                    RestoreAttributes(countNamespace, lIndexReplace, lNamespacesReplace, lPrefixes, lNamespaces);
                    return true;
                }
                else
                {
                    // search ancéster name same as end tag name
                    // The </container> close 4 parent tags !
                    // <container> <tag> <tag1> <tag2> </container>
                    for (XElement node = (XElement)parentNode; node != null; node = node.Parent)
                    {
                        // Walks up from the parent counting levels; the first element whose name
                        // matches exactly, or ignoring case with the same namespace, leaves
                        // nClosedTag at its depth (parent 1, grandparent 2, and so on). For
                        // '<a><b><c></a>' the end tag read inside c gives 3, and c, b and a each
                        // subtract one while returning.
                        nClosedTag += 1;
                        bool isSave = node.Name.LocalName == localname && node.Name.Namespace == attributNamespace;
                        if (isSave)
                        {
                            if (xml10 != null && xml10.ExceptionEventHandler != null)
                            {
                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("End tag '</' close a ancester element. Close tags to the ancestor", pos, 217));
                            }
                        }
                        else
                        {
                            isSave = node.Name.LocalName.Equals(localname, StringComparison.OrdinalIgnoreCase) && node.Name.Namespace == attributNamespace;
                            if (isSave)
                            {
                                if (xml10 != null && xml10.ExceptionEventHandler != null)
                                {
                                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("End tag '</' close a ancester where name has different case. Close tags to the ancestor", pos, 218));
                                }
                            }
                        }
                        if (isSave)
                        {
                            RestoreAttributes(countNamespace, lIndexReplace, lNamespacesReplace, lPrefixes, lNamespaces);
                            return true;
                        }
                    }
                    // No enclosing element matches: the end tag is dropped, nClosedTag goes back
                    // to 0 and true is returned, so the enclosing element keeps reading its
                    // content.
                    if (xml10 != null && xml10.ExceptionEventHandler != null)
                    {
                        xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("End tag '</' close nothing. Ignore tag", pos, 219));
                    }
                    nClosedTag = 0;

                    // Ignore current tag terminated with '</xxx >'. Because ancéster has not the same name
                    RestoreAttributes(countNamespace, lIndexReplace, lNamespacesReplace, lPrefixes, lNamespaces);
                    return true;
                }
            }
            else
            {
                // A tag without a name, from '<>' or '</>' downgraded to a start tag, becomes an
                // element named UnamedTag.
                if (localname == null)
                {
                    localname = "UnamedTag";
                }
                // The element name joins the namespace resolved above with the local name.
                XElement node = new XElement(attributNamespace + localname);
                // Attributes are created from the final list: 'xmlns' entries go into the xmlns
                // namespace, prefixed ones into the namespace now bound to their prefix, including
                // the made-up ones bound above.
                foreach (List<string> attribut in attributes)
                {
                    attributNamespace = XNamespace.None;
                    if (!string.IsNullOrEmpty(attribut[0]))
                    {
                        if (attribut[0] == "xmlns")
                        {
                            attributNamespace = XmlTool.XmlnsXNamespace;
                        }
                        else
                        {
                            var countPrefixe = lPrefixes.IndexOf(attribut[0]);
                            attributNamespace = lNamespaces[countPrefixe];
                        }
                    }
                    node.Add(new XAttribute(attributNamespace + attribut[1], attribut[2]));
                }

                XContainer countainer = parentNode;
                // At document level a second top-level element goes inside the existing root with
                // code 220.
                if (parentNode.NodeType == XmlNodeType.Document)
                {
                    if (((XDocument)parentNode).Root != null)
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Two tag element at document root. Add into 1st element the 2nd element", pos, 220));
                        }
                        countainer = ((XDocument)parentNode).Root;
                    }
                }

                countainer.Add(node);

                // xml:space sets xmlSpacePreserve for the text gathered in this call; each child
                // is read by GetTag with its own flag starting false.
                var xmlSpace = (string)node.Attribute(XmlTool.XmlXNamespace + "space");
                if (xmlSpace != null)
                {
                    if (xmlSpace.Equals("preserve", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!xmlSpace.Equals("preserve", StringComparison.Ordinal))
                        {
                            if (xml10 != null && xml10.ExceptionEventHandler != null)
                            {
                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("xml:space attribute value 'preserve' must be in lowercase. Continue", pos, 221));
                            }
                        }
                        xmlSpacePreserve = true;
                    }
                    else if (xmlSpace.Equals("default", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!xmlSpace.Equals("default", StringComparison.Ordinal))
                        {
                            if (xml10 != null && xml10.ExceptionEventHandler != null)
                            {
                                xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("xml:space attribute value 'default' must be in lowercase. Continue", pos, 222));
                            }
                        }
                        xmlSpacePreserve = false;
                    }
                    else
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("xml:space attribute accept only 'default or 'preserve'. Ignore value", pos, 223));
                        }
                    }
                }

                // A self-closing tag has no content to read.
                if (hasEndSlash)
                {
                    // tag is terminated with '/>'
                    RestoreAttributes(countNamespace, lIndexReplace, lNamespacesReplace, lPrefixes, lNamespaces);
                    return true;
                }

                // get element in space node inner if spaceborder = false and textNoEmpty = false, ignore space around
                StringBuilder space = new StringBuilder();
                // space collects the current text run, and textBorder stays true while the run
                // holds only whitespace and no reference. A run is kept as an XText when xml:space
                // preserve is on or textBorder is false, so in '<a> <b/> x</a>' the first space is
                // dropped and ' x' is kept; '&#32;' alone is kept because it came from a
                // reference.
                bool textBorder = true;
                bool isFirstChar = true;
                while (true)
                {
                    // The text ended before the end tag: the pending run is flushed under the same
                    // rule and the element counts as closed.
                    if (pos >= text.Length)
                    {
                        if (xml10 != null && xml10.ExceptionEventHandler != null)
                        {
                            xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected end of file in content element. Close tag", pos, 224));
                        }
                        if (space.Length > 0)
                        {
                            if (xmlSpacePreserve || !textBorder)
                            {
                                node.Add(new XText(space.ToString()));
                            }
                        }
                        RestoreAttributes(countNamespace, lIndexReplace, lNamespacesReplace, lPrefixes, lNamespaces);
                        return true;
                    }

                    var c = text[pos++];
                    // A '<' ends the current run, which is flushed before the child is read so
                    // text and children keep document order.
                    if (c == '<')
                    {
                        // Get start tag

                        if (space.Length > 0)
                        {
                            // text must have minimum 1 char
                            if (xmlSpacePreserve || !textBorder)
                            {
                                node.Add(new XText(space.ToString()));
                            }
                        }

                        // In inner element nClosedTag is 0 or negativ: mount of close tags missing
                        GetTag(xml10, text, ref pos, node, false, isHtml, lPrefixes, lNamespaces, out nClosedTag);

                        // Is max closeTag signeled by one or more inner elements
                        if (nClosedTag > 0)
                        {
                            // A positive count means an end tag closed this element and perhaps
                            // ancestors: this level takes one and returns, passing the rest
                            // upward.
                            nClosedTag -= 1;
                            RestoreAttributes(countNamespace, lIndexReplace, lNamespacesReplace, lPrefixes, lNamespaces);
                            return true;
                        }

                        // After a child that did not close this element, a new text run starts.
                        space.Clear();
                        textBorder = true;
                    }
                    else if (c == '&')
                    {

                        // A reference marks the run as real text even when it decodes to
                        // whitespace.
                        space.Append(GetReference(xml10, text, ref pos, isHtml));
                        textBorder = false;
                    }
                    else
                    {
                        // Only the first non-XML char in the content is reported.
                        textBorder &= IsS(c);

                        space.Append(c);
                        if (isFirstChar)
                        {
                            if (!IsChar(c))
                            {
                                if (xml10 != null && xml10.ExceptionEventHandler != null)
                                {
                                    xml10.ExceptionEventHandler(xml10, new ExceptionEventArgs("Unexpected char in xml file. Continue", pos, 225));
                                }
                                isFirstChar = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends a tag's scope: removes the prefixes and namespaces appended since the tag began,
        /// keeping countNamespace entries, then writes back the bindings it overrode from
        /// lIndexReplace and lNamespacesReplace in the same order.
        /// </summary>
        static void RestoreAttributes(int countNamespace, List<int> lIndexReplace, List<XNamespace> lNamespacesReplace, List<string> lPrefixes, List<XNamespace> lNamespaces)
        {
            lPrefixes.RemoveRange(countNamespace, lPrefixes.Count - countNamespace);
            lNamespaces.RemoveRange(countNamespace, lNamespaces.Count - countNamespace);
            for (int index = 0; index < lIndexReplace.Count; index += 1)
            {
                lNamespaces[lIndexReplace[index]] = lNamespacesReplace[index];
            }
        }

        /// <summary>
        /// Tests the public-id char set: CR and LF, then the ranges below, which together give
        /// space, letters, digits and -'()+,./:=?;!*#@$_% and nothing else, so '"', '&amp;', '&lt;'
        /// and '&gt;' fail.
        /// </summary>
        public static bool IsPubidChar(char c)
        {
            switch (c)
            {
                // Ref https://www.w3.org/TR/xml/#NT-PublicID
                // #x20 | #xD | #xA | [a-zA-Z0-9] | [-'()+,./:=?;!*#@$_%]
                case '\x000D':
                case '\x000A':
                    return true;
            }
            // ' '..'!' is space and '!'; '#'..'%' is '#', '$' and '%'; the apostrophe through ';'
            // covers ' ( ) * + , - . / the digits, ':' and ';'; '?'..'Z' covers '?', '@' and the
            // capitals.
            if (c >= ' ' && c <= '!')
            {
                return true;
            }
            if (c >= '#' && c <= '%')
            {
                return true;
            }
            if (c >= '\'' && c <= ';')
            {
                return true;
            }
            if (c == '=')
            {
                return true;
            }
            if (c >= '?' && c <= 'Z')
            {
                return true;
            }
            if (c == '_')
            {
                return true;
            }
            if (c >= 'a' && c <= 'z')
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tests one UTF-16 unit against the name start ranges. Supplementary chars arrive as
        /// surrogate units, which lie outside every range tested, so they return false.
        /// </summary>
        public static bool IsNameStartChar(char c)
        {
            // ref https://www.w3.org/TR/xml/#sec-common-syn
            // NameStartChar ::= ":" | [A-Z] | "_" | [a-z] | [#xC0-#xD6] | [#xD8-#xF6] | [#xF8-#x2FF] | [#x370-#x37D] | [#x37F-#x1FFF] | [#x200C-#x200D] | [#x2070-#x218F] | [#x2C00-#x2FEF] | [#x3001-#xD7FF] | [#xF900-#xFDCF] | [#xFDF0-#xFFFD] | [#x10000-#xEFFFF]
            if (c == ':')
            {
                return true;
            }
            if (c >= 'A' && c <= 'Z')
            {
                return true;
            }
            if (c == '_')
            {
                return true;
            }
            if (c >= 'a' && c <= 'z')
            {
                return true;
            }
            if (c >= '\u00c0' && c <= '\u00d6')
            {
                return true;
            }
            if (c >= '\u00d8' && c <= '\u00f6')
            {
                return true;
            }
            if (c >= '\u00F8' && c <= '\u02ff')
            {
                return true;
            }
            if (c >= '\u0370' && c <= '\u037d')
            {
                return true;
            }
            if (c >= '\u037f' && c <= '\u1fff')
            {
                return true;
            }
            if (c >= '\u200c' && c <= '\u200d')
            {
                return true;
            }
            if (c >= '\u2070' && c <= '\u218f')
            {
                return true;
            }
            if (c >= '\u2c00' && c <= '\u2fef')
            {
                return true;
            }
            if (c >= '\u3001' && c <= '\ud7ff')
            {
                return true;
            }
            if (c >= '\uf900' && c <= '\ufdcf')
            {
                return true;
            }
            if (c >= '\ufdf0' && c <= '\ufffd')
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds to IsNameStartChar the digits, '-', '.', the middle dot U+00B7, combining marks
        /// U+0300 to U+036F and U+203F to U+2040.
        /// </summary>
        public static bool IsNameChar(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return true;
            }
            if (c == '-' || c == '.' || c == '\u00B7')
            {
                return true;
            }
            if (c >= '\u0300' && c <= '\u036f')
            {
                return true;
            }
            if (c >= '\u203f' && c <= '\u2040')
            {
                return true;
            }
            return IsNameStartChar(c);
        }

        /// <summary>
        /// XML whitespace is only space, LF, CR and tab; other spaces such as U+00A0 count as
        /// content.
        /// </summary>
        public static bool IsS(char c)
        {
            return (c == ' ' || c == '\n' || c == '\r' || c == '\t');
        }

        /// <summary>
        /// Tests the XML Char set for one UTF-16 unit: tab, LF, CR, U+0020 to U+D7FF and U+E000 to
        /// U+FFFD. Surrogate units return false, so text with supplementary chars draws 'unexpected
        /// char' reports although those chars are kept.
        /// </summary>
        public static bool IsChar(char c)
        {
            if (c == '\t' || c == '\n' || c == '\r')
            {
                return true;
            }
            if (c < 0x20)
            {
                return false;
            }
            if (c <= 0xD7FF)
            {
                return true;
            }
            if (c < 0xE000)
            {
                return false;
            }
            if (c <= 0xFFFD)
            {
                return true;
            }
            return false;
        }
    }
}
