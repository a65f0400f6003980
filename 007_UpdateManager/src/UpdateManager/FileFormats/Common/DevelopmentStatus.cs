/*
 * Maturity stages of a version in ascending order; Na (0) is the value GetVersion keeps when no
 * stage prefix is recognised.
 */
namespace UpdateManager.FileFormats.Common
{
    public enum DevelopmentStatus
    {
        Na = 0,
        Alpha = 1,
        Alpha2 = 2,
        Beta = 3,
        Beta2 = 4,
        ReleaseCandidate = 5,
        ReleaseCandidate2 = 6,
        Release = 7,
        Release2 = 8,
        Stable = 9,
        Stable2 = 10
    }
}
