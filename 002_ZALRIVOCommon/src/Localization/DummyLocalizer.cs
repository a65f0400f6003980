/*
 * Fallback localizer that translates nothing: the key is returned as the text, formatted with
 * string.Format when parameters are given.
 */
namespace ZALRIVO.Common.Localization
{
    public class DummyLocalizer : AbstractLocalizer
    {
        public static readonly DummyLocalizer Instance = new DummyLocalizer();

        public override string GetString(string translationKey)
        {
            return translationKey;
        }

        public override string GetString(string translationKey, params object[] parameters)
        {
            return string.Format(translationKey, parameters);
        }

        public override string GetPluralString(string singular, string plural, uint number, params object[] parameters)
        {
            // The plural form is chosen only when number exceeds 1, so both 0 and 1 take the
            // singular form.
            return string.Format((number > 1 ? plural : singular), parameters);
        }
    }
}
