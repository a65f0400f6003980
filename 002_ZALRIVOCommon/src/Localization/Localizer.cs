namespace ZALRIVO.Common.Localization
{
    public static class Localizer
    {
        /// <summary>
        /// Default localizer that is used, unless a different localizer is passed to the method.
        /// May not be null, will be set to a DummyLocalizer by default.
        /// </summary>
        public static AbstractLocalizer Default { get; set; }

        static Localizer()
        {
            Default = DummyLocalizer.Instance;
        }

        public static string GetString(string translationKey)
        {
            return Default.GetString(translationKey);
        }

        public static string GetString(string translationKey, params object[] parameters)
        {
            return Default.GetString(translationKey, parameters);
        }

        /// <summary>
        /// The number picks singular or plural in the localizer; the parameters are still passed to
        /// the format.
        /// </summary>
        public static string GetPluralString(string singular, string plural, uint number, params object[] parameters)
        {
            return Default.GetPluralString(singular, plural, number, parameters);
        }
    }
}
