/*
 * Named group that collects template pages in insertion order. AddPage appends without checking
 * for duplicates or null. EnumeratePages yields the stored pages lazily, so the list must not
 * change while it is being enumerated.
 */
namespace UpdateManager.FileFormats.FuplaTemplate
{
    using System.Collections.Generic;
    public class FuplaTemplatePageGroup
    {
        private readonly List<FuplaTemplatePage> pages = new List<FuplaTemplatePage>();
        public FuplaTemplatePageGroup(string name)
        {
            this.Name = name;
        }
        public string Name { get; private set; }
        public void AddPage(FuplaTemplatePage page)
        {
            this.pages.Add(page);
        }
        public IEnumerable<FuplaTemplatePage> EnumeratePages()
        {
            foreach (FuplaTemplatePage page in this.pages)
            {
                yield return page;
            }
        }
    }
}
