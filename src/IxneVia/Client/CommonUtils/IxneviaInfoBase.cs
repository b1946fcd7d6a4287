using Microsoft.Win32;

namespace IxneVia.Client.CommonUtils
{
    /// <summary>
    /// What every kind of Ixnevia info shares: the machine's unique id, kept in HKLM\Software\Ixnevia.
    /// </summary>
    public class IxneviaInfoBase
    {
        /// <summary>
        /// The MUID value, or null when the key or the value is missing or cannot be read.
        /// </summary>
        public static string ReadMachineUniqueIdFromRegistry()
        {
            try
            {
                using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(@"Software\Ixnevia\", false))
                {
                    return subKey?.GetValue("MUID")?.ToString();
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
