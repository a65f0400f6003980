namespace ZALRIVO.Common.Localization
{
    /// <summary>
    /// This class is used as a base when generating the .\Localization\ZALRIVO.Common.Localization.TextTranslation.cs file with the:
    /// [ROOT]\DevTools\Localization\Tools\GenerateCsTextTranslation_AssemblyAware.exe tool
    /// All functions on this class except those referring to Localizer will be automatically generated based on the source code.
    /// If you add a function here which refers to Localizer.Default you must also add a corresponding function in ZALRIVO.Common.Localization.AbstractLocalizer
    /// </summary>
    public class TextTranslation
    {
        /// <summary>
        /// Returns the key unchanged; any generated members are expected to follow this pattern.
        /// </summary>
        public static string GetString(string translationKey) => translationKey;
    }
}
