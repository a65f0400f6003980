using System;
using System.Globalization;
using System.Windows.Forms;

namespace SharedLibrary.IO
{
    /// <summary>
    /// Contains methods to get user help.
    /// </summary>
    public static class Help
    {
        // File format strings
        private const string TopicFormat = "{0}.htm";
        /// <summary>
        /// The anchor follows the '#' so a topic "homepage" with anchor "DOWNLOAD" becomes
        /// "homepage.htm#DOWNLOAD".
        /// </summary>
        private const string TopicAnchorFormat = "{0}.htm#{1}";

        /// <summary>
        /// Displays help.
        /// </summary>
        /// <param name="url">The URL of the help file to display.</param>
        public static void ShowHelp(string url)
        {
            // A fresh Label stands in as the parent so that callers without a form can still open
            // help; the same pattern is used by every overload that takes no parent.
            ShowHelp(new Label(), url);
        }

        /// <summary>
        /// Displays help.
        /// </summary>
        /// <param name="url">The URL of the help file to display.</param>
        /// <param name="parent">The Control that is the parent of the help window.</param>
        public static void ShowHelp(Control parent, string url)
        {
            System.Windows.Forms.Help.ShowHelp(parent, url);
        }

        /// <summary>
        /// Displays a ToolTip that has the specified text at the location specified within the Control specified.
        /// </summary>
        /// <param name="parent">The Control that is the parent of the help window.</param>
        /// <param name="caption">The text of the ToolTip.</param>
        /// <param name="location">The location to display the ToolTip.</param>
        public static void ShowPopup(Control parent, string caption, System.Drawing.Point location)
        {
            System.Windows.Forms.Help.ShowPopup(parent, caption, location);
        }

        /// <summary>
        /// Displays a Help topic using Help keyword search mode.  
        /// </summary>
        /// <param name="url">The URL of the help file to display.</param>
        public static void ShowHelpFind(string url)
        {
            ShowHelpFind(new Label(), url);
        }

        /// <summary>
        /// Displays a Help topic using Help keyword search mode.  
        /// </summary>
        /// <param name="url">The URL of the help file to display.</param>
        /// <param name="parent">The Control that is the parent of the help window.</param>
        public static void ShowHelpFind(Control parent, string url)
        {
            // Find mode ignores the parameter, so an empty string is passed rather than null.
            System.Windows.Forms.Help.ShowHelp(parent, url, HelpNavigator.Find, string.Empty);
        }

        /// <summary>
        /// Displays a Help topic using Help table of contents mode.  
        /// </summary>
        /// <param name="url">The URL of the help file to display.</param>
        public static void ShowHelpContent(string url)
        {
            ShowHelpContent(new Label(), url);
        }

        /// <summary>
        /// Displays a Help topic using Help table of contents mode.  
        /// </summary>
        /// <param name="url">The URL of the help file to display.</param>
        /// <param name="parent">The Control that is the parent of the help window.</param>
        public static void ShowHelpContent(Control parent, string url)
        {
            // The empty parameter keeps this on the navigator overload; the table of contents
            // needs no extra argument.
            System.Windows.Forms.Help.ShowHelp(parent, url, HelpNavigator.TableOfContents, string.Empty);
        }

        /// <summary>
        /// Displays a Help topic using Help topic mode.  
        /// </summary>
        /// <param name="url">The URL of the help file to display.</param>
        public static void ShowHelpTopic(string url)
        {
            ShowHelpTopic(new Label(), url);
        }

        /// <summary>
        /// Displays a Help topic using Help topic mode.  
        /// </summary>
        /// <param name="url">The URL of the help file to display.</param>
        /// <param name="parent">The Control that is the parent of the help window.</param>
        public static void ShowHelpTopic(Control parent, string url)
        {
            // No parameter is given, so the help file opens at its default topic in topic mode.
            System.Windows.Forms.Help.ShowHelp(parent, url, HelpNavigator.Topic);
        }

        /// <summary>
        /// Displays the topic in the compiled Help file specified in the HTM topic file (using Default.htm as the HTM topic file name). 
        /// </summary>
        /// <param name="url">The URL of the help file to display.</param>
        /// <param name="topic">A string which specifies the default HTM topic file.</param>
        public static void ShowHelpTopic(string url, string topic)
        {
            ShowHelpTopic(new Label(), url, topic);
        }

        /// <summary>
        /// Displays the topic in the compiled Help file specified in the HTM topic file (using Default.htm as the HTM topic file name). 
        /// </summary>
        /// <param name="parent">The Control that is the parent of the help window.</param>
        /// <param name="url">The URL of the help file to display.</param>
        /// <param name="topic">A string which specifies the default HTM topic file.</param>
        public static void ShowHelpTopic(Control parent, string url, string topic)
        {
            if (topic == null)
            {
                throw new ArgumentNullException("topic");
            }

            // The topic is passed without its extension; "Default" becomes "Default.htm". A null
            // topic is rejected above rather than formatted into ".htm".
            System.Windows.Forms.Help.ShowHelp(parent, url, string.Format(TopicFormat, topic));
        }

        /// <summary>
        /// Displays the topic in the compiled Help file, using the specified HTM topic file (such as the Default.htm file). 
        /// </summary>
        /// <param name="url">The URL of the help file to display.</param>
        /// <param name="topic">A string which specifies the default HTM topic file.</param>
        /// <param name="anchor">The anchor to HTML destination(such as homepage.htm#DOWNLOAD).</param>
        public static void ShowHelpTopic(string url, string topic, string anchor)
        {
            ShowHelpTopic(new Label(), url, topic, anchor);
        }

        /// <summary>
        /// Displays the topic in the compiled Help file, using the specified HTM topic file (such as the Default.htm file). 
        /// </summary>
        /// <param name="parent">The Control that is the parent of the help window.</param>
        /// <param name="url">The URL of the help file to display.</param>
        /// <param name="topic">A string which specifies the default HTM topic file.</param>
        /// <param name="anchor">The anchor to HTML destination(such as homepage.htm#DOWNLOAD).</param>
        public static void ShowHelpTopic(Control parent, string url, string topic, string anchor)
        {
            if (topic == null)
            {
                throw new ArgumentNullException("topic");
            }

            if (anchor == null)
            {
                throw new ArgumentNullException("anchor");
            }

            // Both parts are required: a null anchor would otherwise format to "topic.htm#" with
            // an empty fragment.
            System.Windows.Forms.Help.ShowHelp(parent, url, string.Format(TopicAnchorFormat, topic, anchor));
        }

        /// <summary>
        /// Displays a Help topic. When an .htm file has been compiled using the Help compiler (hhctx.exe) with a [MAP] section, display the topic with the 
        /// specified identifier defined in the [MAP] section(instead of displaying the table of contents).
        /// </summary>
        /// <param name="url">The URL of the help file to display.</param>
        /// <param name="topicId">The map topic ID defined in the [MAP] section.</param>
        public static void ShowHelpTopic(string url, int topicId)
        {
            ShowHelpTopic(new Label(), url, topicId);
        }

        /// <summary>
        /// Displays a Help topic. When an .htm file has been compiled using the Help compiler (hhctx.exe) with a [MAP] section, display the topic with the 
        /// specified identifier defined in the [MAP] section(instead of displaying the table of contents).
        /// </summary>
        /// <param name="parent">The Control that is the parent of the help window.</param>
        /// <param name="url">The URL of the help file to display.</param>
        /// <param name="topicId">The map topic ID defined in the [MAP] section.</param>
        public static void ShowHelpTopic(Control parent, string url, int topicId)
        {
            // The id is boxed as the navigator parameter and looked up in the file's [MAP]
            // section.
            System.Windows.Forms.Help.ShowHelp(parent, url, HelpNavigator.TopicId, topicId);
        }

        /// <summary>
        /// Displays Help index mode.
        /// </summary>
        /// <param name="url">The URL of the help file to display.</param>
        public static void ShowHelpIndex(string url)
        {
            ShowHelpIndex(new Label(), url);
        }

        /// <summary>
        /// Displays Help index mode.
        /// </summary>
        /// <param name="url">The URL of the help file to display.</param>
        /// <param name="parent">The Control that is the parent of the help window.</param>
        public static void ShowHelpIndex(Control parent, string url)
        {
            System.Windows.Forms.Help.ShowHelpIndex(parent, url);
        }

        /// <summary>
        /// Displays the Help topic selected in the keyword specified. 
        /// </summary>
        /// <param name="url">The URL of the help file to display.</param>
        /// <param name="firstLetter">The keyword to view help on.</param>
        public static void ShowHelpIndex(string url, char firstLetter)
        {
            ShowHelpIndex(new Label(), url, firstLetter);
        }

        /// <summary>
        /// Displays the Help topic selected in the keyword specified. 
        /// </summary>
        /// <param name="parent">The Control that is the parent of the help window.</param>
        /// <param name="url">The URL of the help file to display.</param>
        /// <param name="firstLetter">The keyword to view help on.</param>
        public static void ShowHelpIndex(Control parent, string url, char firstLetter)
        {
            // Only a single character is sent to the associative index; the invariant culture
            // keeps the character from being altered by the current culture.
            System.Windows.Forms.Help.ShowHelp(parent, url, HelpNavigator.AssociateIndex, firstLetter.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Displays the Help topic associated with the keyword. 
        /// </summary>
        /// <param name="url">The URL of the help file to display.</param>
        /// <param name="keyword">The keyword to view help on.</param>
        public static void ShowHelpIndex(string url, string keyword)
        {
            ShowHelpIndex(new Label(), url, keyword);
        }

        /// <summary>
        /// Displays the Help topic associated with the keyword. 
        /// </summary>
        /// <param name="parent">The Control that is the parent of the help window.</param>
        /// <param name="url">The URL of the help file to display.</param>
        /// <param name="keyword">The keyword to view help on.</param>
        public static void ShowHelpIndex(Control parent, string url, string keyword)
        {
            // The keyword is looked up in the keyword index; an unmatched keyword leaves the index
            // open at the closest entry.
            System.Windows.Forms.Help.ShowHelp(parent, url, HelpNavigator.KeywordIndex, keyword);
        }
    }
}
