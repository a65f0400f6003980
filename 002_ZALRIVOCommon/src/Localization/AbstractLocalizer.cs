namespace ZALRIVO.Common.Localization
{
    public abstract class AbstractLocalizer
    {
        /// <summary>
        /// Default localizer that is used, unless a different localizer is passed to the method.
        /// May not be null, will be set to a DummyLocalizer by default.
        /// </summary>
        [System.Obsolete("Use Localizer.Default instead")]
        public static AbstractLocalizer Default { get { return Localizer.Default; } }

        /// <summary>
        /// You must have a function with the exact same name in ZALRIVO.Common.Localization.TextTranslation which refers to Localizer.Default
        /// </summary>
        public abstract string GetString(string translationKey);

        public abstract string GetString(string translationKey, params object[] parameters);
        public abstract string GetPluralString(string singular, string plural, uint number, params object[] parameters);
    }
}
