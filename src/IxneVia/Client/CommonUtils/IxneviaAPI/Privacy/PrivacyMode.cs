using System;

namespace IxneVia.Client.CommonUtils.IxneviaAPI.Privacy
{
    /// <summary>
    /// What the user allows to be collected; Essential is always on.
    /// </summary>
    [Flags]
    public enum PrivacyMode
    {
        None = 0,
        Essential = 1,
        Usage = 2
    }
}
