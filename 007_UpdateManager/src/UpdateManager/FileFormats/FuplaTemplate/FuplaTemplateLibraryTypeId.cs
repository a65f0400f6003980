/*
 * Library categories for Fupla templates, numbered from 1, with no zero member.
 */
namespace UpdateManager.FileFormats.FuplaTemplate
{
    public enum FuplaTemplateLibraryTypeId
    {
        StandardLibrary = 1,
        ApplicationLibrary = 2,
        UserLibrary = 3
    }
}
