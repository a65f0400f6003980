/*
 * Update severity levels, ordered from None (0) up to Important.
 */
namespace UpdateManager.DataModel
{
    public enum UpdateSeverity
    {
        None,
        Optional,
        Recommended,
        Important
    }
}
