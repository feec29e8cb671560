/*
 * Names five configuration levels, declared in order from Default to Local.
 */
namespace GenLib.Configuration
{
    public enum ConfigLevel
    {
        Default,
        Global,
        Tenant,
        Device,
        Local
    }
}
