using Microsoft.Win32;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Settings;
using GarleTro.OWCommandLine;
using System;

namespace GarleTro.Installers
{
    /// <summary>
    /// Keeps the machine id consistent across settings, the HKLM Software\Ixnevia key and, for
    /// Electron, the HKCU Software\IxneviaElectron key.
    /// </summary>
    public sealed class MUIDSyncer
    {

        private static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Precedence: the HKLM value wins. Otherwise an existing settings value is kept. Otherwise
        /// the HKCU Electron value is used, then the tagged GUID, then a new GUID.
        /// </summary>
        public static void SyncMUID(SettingsCommon settings, Options options)
        {
            try
            {
                var registry_key = ReadMachineUniqueIdFromRegistry();
                var settings_muid = settings.Basic.MachineUID.Value;
                // sync muid from registry
                if (!String.IsNullOrEmpty(registry_key))
                {
                    /*
                     * case 2 from the specs:
                     * muid exist, registry muid exist, but they do not match 
                     */

                    if (settings_muid != registry_key)
                    {
                        settings.Basic.MachineUID.Value = registry_key;
                        // The save is started and not awaited.
                        settings.Basic.SaveAsync();
                    }

                    /* case 1 from the specs:
                     * muid exist, registry muid exist and they do match
                     * 
                     * nothing to do in this case
                     */
                }
                else if (String.IsNullOrEmpty(settings_muid))
                {
                    /* case 3 from the specs:
                     * registry muid does not exist, ixnevia muid exist and registry has a saved muid from previous installation
                     * 
                     * the registry key was already written in the previous step so no need to do anything on this case
                     */

                    /*
                     * case 4 from the specs:
                     * neither the registry or overwwolf have muid.
                     */

                    /* set the app store guid
                    case 5:
                    if app store gave a guid, use it.
                    */

                    var electron_muis = ReadMachineUniqueIdFromRegistryElectron();

                    if (!String.IsNullOrEmpty(electron_muis))
                    {
                        settings.Basic.MachineUID.Value = electron_muis;
                    }
                    else
                    {
                        settings.Basic.MachineUID.Value = !String.IsNullOrEmpty(options.TaggedData.GUID) ? options.TaggedData.GUID : Guid.NewGuid().ToString();
                    }

                    settings.Basic.SaveAsync();
                }

                // make sure muid are synced to registry - 
                WriteMachineUniqueIdToRegistry(settings);

                if (options.IsZenleNex)
                {
                    // Unlike HKLM, the Electron key is always overwritten with the current
                    // settings value.
                    WriteElectronMachineUniqueIdIfNeeded(settings);
                }
            }
            catch (Exception syncExc)
            {
                // Any failure stops the remaining steps, and the installer constructor continues
                // with whatever value settings hold at that point.
                _logger.LogErrorEx("error syncing muid", syncExc);
            }
        }

        private static void WriteElectronMachineUniqueIdIfNeeded(SettingsCommon settings)
        {
            try
            {
                var subKey = Registry.CurrentUser.OpenSubKey(@"Software\IxneviaElectron\", true);

                if (subKey == null)
                {
                    // CreateSubKey also opens an existing key; the first open just avoids it when
                    // the key exists.
                    subKey = Registry.CurrentUser.CreateSubKey(@"Software\IxneviaElectron\");
                }

                using (subKey)
                {
                    subKey.SetValue("MUID", settings.Basic.MachineUID.Value);
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("error writing electron muid", e);
            }
        }

        private static void WriteMachineUniqueIdToRegistry(SettingsCommon settings)
        {
            RegistryKey subKey = null;

            try
            {
                // try and get key if it exists
                subKey = Registry.LocalMachine.OpenSubKey(@"Software\Ixnevia\", true);

                // create key if it doesn't exist
                if (subKey == null)
                {
                    // May return null. GetValue on a null key then throws, and the outer catch
                    // logs it.
                    subKey = SafeGetIxneviaRegistryKey(Registry.LocalMachine, true);
                }

                using (subKey)
                {
                    // verify key exists

                    var value = subKey.GetValue("MUID");
                    // verify value does not exist and then add it
                    if (value == null)
                    {
                        subKey.SetValue("MUID", settings.Basic.MachineUID.Value);
                    }
                }
            }
            catch (Exception syncExc)
            {
                _logger.LogErrorEx("Unable to set MUID value in local machine registry key", syncExc);
            }
        }

        private static string ReadMachineUniqueIdFromRegistry()
        {
            try
            {
                var subKey = Registry.LocalMachine.OpenSubKey(@"Software\Ixnevia\", false);

                using (subKey)
                {
                    // verify key exists
                    if (subKey == null)
                    {
                        return null;
                    }

                    // Non-string values are returned through ToString; a missing value gives null.
                    return subKey.GetValue("MUID")?.ToString() ?? null;
                }
            }
            catch
            {
                return null;
            }
        }

        private static string ReadMachineUniqueIdFromRegistryElectron()
        {
            try
            {
                // Opened writable though only read, so a key without write access yields null
                // through the catch.
                var subKey = Registry.CurrentUser.OpenSubKey(@"Software\IxneviaElectron\", true);
                using (subKey)
                {
                    // verify key exists
                    if (subKey == null)
                    {
                        return null;
                    }

                    return subKey.GetValue("MUID")?.ToString() ?? null;
                }
            }
            catch
            {
                return null;
            }
        }

        private static RegistryKey SafeGetIxneviaRegistryKey(RegistryKey baseKey, bool writable = false)
        {
            try
            {
                // Open Ixnevia's Subkey 64,32
                var registryKey = baseKey.OpenSubKey(@"Software\Ixnevia\", writable);

                // Verify Ixnevia Subkey Exists
                if (registryKey != null)
                {
                    return registryKey;
                }

                registryKey = baseKey.CreateSubKey(@"Software\Ixnevia\");
                return registryKey;
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed getting/creating registry key", e);
            }

            return null;
        }



    }
}
