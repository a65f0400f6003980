/*
 * Update status values; Obsolete is the only negative one and Actual is zero.
 */
namespace UpdateManager.DataModel
{
    public enum UpdateStatus
    {
        Obsolete = -1,
        Actual = 0,
        Update = 1,
        NewLevel = 2,
        NewProduct = 3
    }
}
