/*
 * Writes a small JSON settings file for one uid under the current user's roaming ApplicationData,
 * inside the kZenleNexFolderName folder. WriteZenleNexConfig is the entry point. It makes sure the
 * shared folder exists, then the uid subfolder, then serializes the consent data from the
 * installer parameters into kZenleNexConfigFile. Each step logs its own exception and returns
 * false, and the first false stops the chain, so the caller gets one success flag and no
 * exception.
 */
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using System;
using System.IO;

namespace GarleTro.Installers
{
    public class ElectronConfigurationHelper
    {
        const string kZenleNexConfigFile = "ow-electron.json";
        const string kZenleNexFolderName = "ow-electron";
       
        
        /// <summary>
        /// Serialized shape of the file. cmp is typed object so it can hold the anonymous consent
        /// object, and it stays null when there is no consent data.
        /// </summary>
        private struct ZenleNexJson
        {
            public object cmp;
        }

        static readonly ILogger _logger = LogHelper.GetLogger();

        private readonly InstallerParamters _paramters;
        private readonly string _uid;
        public ElectronConfigurationHelper(InstallerParamters paramters, string uid)
        {
            _uid = uid;
            _paramters = paramters;
        }

        /// <summary>
        /// The file is written into AppConfigFolder, so both folders are created first. A failure
        /// at any step skips the steps after it.
        /// </summary>
        public bool WriteZenleNexConfig()
        {
            if (!AssureZenleNexFolder())
            {
                return false;
            }

                if (!CreateAppConfigFolder())
            {
                return false;
            }


            return WriteConfig();
        }

        /// <summary>
        /// The only call here uses the default, so an existing file is replaced; with false, an
        /// existing file is kept and false is returned.
        /// </summary>
        private bool WriteConfig(bool overrideIfExist = true)
        {
            try
            {
                ZenleNexJson zenleNexJson = new ZenleNexJson();
                // Consent is written when either field is set. Time 0 with CmpString null leaves
                // cmp null, while time 0 with CmpString "abc" gives { CmpString = "abc",
                // UserConsentTime = 0 }.
                if (_paramters.UserConsentTime != 0 || !String.IsNullOrEmpty(_paramters.CmpString))
                {
                    zenleNexJson.cmp = new
                    {
                        CmpString = _paramters.CmpString ?? "",
                        UserConsentTime = _paramters.UserConsentTime
                    };
                }

                var filepath = Path.Combine(AppConfigFolder, kZenleNexConfigFile);

                if (File.Exists(filepath) && !overrideIfExist)
                {
                    return false;
                }

                var overlayConfig = JsonUtils.Serialize(zenleNexJson);
                File.WriteAllText(filepath, overlayConfig);

                return true;
            }
            catch(Exception ex)
            {
                _logger.LogErrorEx($"error creating config app file", ex);
                return false;
            }
        }

        static private bool AssureZenleNexFolder()
        {
            try
            {
                if (Directory.Exists(ZenleNexFolder))
                {
                    return true;
                }

                Directory.CreateDirectory(ZenleNexFolder);
                return true;
            }
            catch(Exception ex)
            {
                _logger.LogErrorEx($"error creating ow-electron '{ZenleNexFolder}' folder", ex);
                return false;
            }
        }

        /// <summary>
        /// Recomputed on each read as ZenleNexFolder plus the uid, so folder creation and file
        /// writing use the same path.
        /// </summary>
        private string AppConfigFolder
        {
            get
            {
                return Path.Combine(ZenleNexFolder, _uid);
            }
        }
        private static string ZenleNexFolder
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), kZenleNexFolderName);
            }
        }

        private bool CreateAppConfigFolder()
        {
            try
            {
                var folderPath = AppConfigFolder;
                if (Directory.Exists(folderPath))
                {
                    return true;
                }

                Directory.CreateDirectory(folderPath);
                return true;
            }
            catch(Exception ex)
            {
                _logger.LogErrorEx($"error creating app '{AppConfigFolder}' folder", ex);
                return false;
            }
        }

    }
}
