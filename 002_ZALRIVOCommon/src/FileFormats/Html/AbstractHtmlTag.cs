/*
 * Base for HTML tag objects that holds a name and a child tag list, leaving attributes, content
 * and indentation to subclasses; child tags are added and enumerated through ListHelper.
 */
using System.Collections.Generic;
using ZALRIVO.Common.Helpers;

namespace ZALRIVO.Common.FileFormats.Html {
    public abstract class AbstractHtmlTag : IHtmlTag {
        protected AbstractHtmlTag(string name) {
            Name = name;
        }
        public string Name { get; set; }
        public abstract void AddAttribute(string name, string value);
        public abstract void AppendContent(string textContent);
        public abstract void AppendContentLine(string textContent);
        public abstract void BeginIndentation();
        public abstract void EndIndentation();
        public void AddTag(IHtmlTag tag) { Tags = ListHelper.Add(Tags, tag); }
        /// <summary>
        /// The constructor does not set this, so it stays null until the first AddTag stores the
        /// list that ListHelper.Add returns.
        /// </summary>
        public List<IHtmlTag> Tags { get; private set; }
        public IEnumerable<IHtmlTag> EnumerateTags() { return ListHelper.Enumerate(Tags); }
    }
}
