/*
 * Swap states numbered 0 to 5, with Panic set to 0xFF.
 */
namespace nHubLib
{
    public enum McuBootSwapType
    {
        Unknown = 0,
        None = 1,
        Test = 2,
        Permanent = 3,
        Revert = 4,
        Fail = 5,
        Panic = 0xFF,
    }
}
