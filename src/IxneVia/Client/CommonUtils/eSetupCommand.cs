/*
 * Setup commands. None is 0, the default, and ten named commands follow it.
 */
namespace IxneVia.Client.CommonUtils
{
    public enum eSetupCommand
    {
        None,
        Register,
        Unregister,
        Update,
        Benchmark,
        RunAsAdmin,
        GameListDelta,
        WriteIdleTime,
        UpdateFirewallRules,
        RemoveControlFolder,
        RegisterCrashDump
    }
}
