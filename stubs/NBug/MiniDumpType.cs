/*
 * Stand-in for the NBug crash reporting library, which no package registry serves: only the
 * mini-dump kinds that the settings name.
 */
namespace NBug.Enums
{
    public enum MiniDumpType
    {
        None,
        Tiny,
        Normal,
        Full
    }
}
