/*
 * Plain holder for one language's name, description, help file name and license text.
 */
namespace UpdateManager.FileFormats.Common
{
    public class LanguageEntry
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string HelpFileName { get; set; }
        public string License { get; set; }
    }
}
