/*
 * Loads a machine-wide INI settings file into fields when an instance is built, and writes single
 * settings back through property setters and the installed and revoked version lists. Static
 * properties build folder paths under common program files, common and local application data and
 * the Start Menu. The ProgramData-based folders and the icon folder are created the first time
 * they are read. The constructor opens the IniFile, reads each key with fallbacks for flags,
 * numbers and dates, then scans numbered version slots until the first empty one. Every write goes
 * through WriteValue or WriteDate, which raise WriteValueError when the IniFile reports a failed
 * write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;

namespace AllaRel
{
    /// <summary>
    /// Fields are filled only in the constructor and changed only by this instance's setters, so
    /// changes that other processes make to the file after construction are not seen until a new
    /// instance is created.
    /// </summary>
    public class IxneviaInfo : IxneviaInfoBase
    {       
        /// <summary>
        /// Section and key names as stored on disk; renaming one makes values already written under
        /// the old name unreadable.
        /// </summary>
        private const string k_GENERALSECTION = "General";
        private const string k_INSTALLEDVERSIONSSECTION = "InstalledVersions";
        private const string k_REVOKEDVERSIONSSECTION = "RevokedVersions";
        private const string kLastKnownUsername = "LastKnownUsername";
        private const string kUserDataFolder = "UserData";
        private const string k_UPDATESECTION = "Update";
        private const string k_INSTALLERSECTION = "Installer";

        /// <summary>
        /// Assigned to PartnerId before parsing; int.TryParse sets its output to 0 when the text is
        /// missing or not a number.
        /// </summary>
        private const int kDefaultPartnerId = 0;

        /// <summary>
        /// Least number of numbered slots each version save touches, so slots past the list's end
        /// up to this count are cleared.
        /// </summary>
        private const int kNumberOfReleaseVersionsWritten = 5;

        /// <summary>
        /// Ixnevia info file, located in "/Setup/IxneviaSetup/SetupInfo.ini"
        /// </summary>
        public static string IxneviaInfoFile
        {
            get
            {
                // Reading this creates the setup folder as a side effect, because
                // IxneviaSetupsFolder creates it on demand.
                return Path.Combine(IxneviaSetupsFolder, "SetupInfo.ini");
            }
        }

        /// <summary>
        /// Builds the path without creating the folder; any exception is logged and turned into an
        /// empty string, so callers must handle an empty result.
        /// </summary>
        public static string IxneviaCommonProgramFiles
        {
            get
            {
                try
                {
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "Ixnevia");
                }
                catch (Exception e)
                {
                    s_Logger.LogErrorEx("Special folder folder error", e);
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// When the ProgramFiles(x86) variable is not set, GetEnvironmentVariable returns null,
        /// Path.Combine throws, and the getter returns an empty string.
        /// </summary>
        public static string IxneviaCommonProgramFilesX86
        {
            get
            {
                try
                {
                    return Path.Combine(Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles(x86)"), "Common Files"), "Ixnevia");
                }
                catch (Exception e)
                {
                    s_Logger.LogErrorEx("Special folder x86 error", e);
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// Base for the setup, log, temp and updater folders below; an empty result here makes each
        /// of those a relative path under the working directory.
        /// </summary>
        public static string IxneviaCommonApplicationData
        {
            get
            {
                try
                {
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ixnevia");
                }
                catch (Exception e)
                {
                    s_Logger.LogErrorEx("Special folder folder error", e);
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// Base for the icon folder; like the others it returns an empty string after logging if
        /// resolving the special folder throws.
        /// </summary>
        public static string IxneviaLocalApplicationData
        {
            get
            {
                try
                {
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixnevia");
                }
                catch (Exception e)
                {
                    s_Logger.LogErrorEx("Special folder folder error", e);
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// Points at an Ixnevia folder inside the per-user Start Menu's Programs folder; the folder
        /// is not created here.
        /// </summary>
        public static string IxneviaStartMenuFolder
        {
            get
            {
                try
                {
                    return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs"), "Ixnevia");
                }
                catch (Exception e)
                {
                    s_Logger.LogErrorEx("Get Special folder folder error", e);
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// Ixnevia setup folder, located in "ProgramData\Ixnevia\Setup"
        /// </summary>
        public static string IxneviaSetupsFolder
        {
            get
            {
                // If IxneviaCommonApplicationData came back empty, this resolves to "Setup"
                // relative to the working directory, and that folder is the one created.
                string setupsFolder = Path.Combine(IxneviaCommonApplicationData, "Setup");

                // Directory.CreateDirectory does not fail when the folder already exists, so
                // another process creating it between the check and the call does no harm.
                if (!Directory.Exists(setupsFolder))
                {
                    Directory.CreateDirectory(setupsFolder);
                }

                return setupsFolder;
            }
        }

        /// <summary>
        /// Ixnevia logs folder, located in "ProgramData\Ixnevia\Log"
        /// </summary>
        public static string IxneviaCommonLogFolder
        {
            get
            {
                // Same create-on-read pattern as IxneviaSetupsFolder, so every read may touch the
                // file system.
                string logsFolder = Path.Combine(IxneviaCommonApplicationData, "Log");

                if (!Directory.Exists(logsFolder))
                {
                    Directory.CreateDirectory(logsFolder);
                }

                return logsFolder;
            }
        }

        /// <summary>
        /// Ixnevia temp folder, located in "ProgramData\Ixnevia\Temp"
        /// </summary>
        public static string IxneviaTempFolder
        {
            get
            {
                // Created on demand because GenerateTempFileName relies on this folder existing.
                string tempFolder = Path.Combine(IxneviaCommonApplicationData, "Temp");

                if (!Directory.Exists(tempFolder))
                {
                    Directory.CreateDirectory(tempFolder);
                }

                return tempFolder;
            }
        }

        /// <summary>
        /// Allarel folder, located in "ProgramData\Ixnevia\AllaRel"
        /// </summary>
        public static string IxneviaCommonUpdaterFolder
        {
            get
            {
                // Same create-on-read pattern, under common application data.
                string updaterFolder = Path.Combine(IxneviaCommonApplicationData, "AllaRel");

                if (!Directory.Exists(updaterFolder))
                {
                    Directory.CreateDirectory(updaterFolder);
                }

                return updaterFolder;
            }
        }

        public static string IxneviaAppShortcutIconsFolder
        {
            get
            {
                // Lives under per-user local application data, unlike the machine-wide folders
                // above.
                string folder = Path.Combine(IxneviaLocalApplicationData, "AppShortcutIcons");

                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                return folder;
            }
        }

        /// <summary>
        /// Returns a path only; no file is created. The "N" format gives 32 hex digits without
        /// hyphens, so names stay unique across calls and processes.
        /// </summary>
        public static string GenerateTempFileName()
        {
            Guid guid = Guid.NewGuid();
            string uniqueId = guid.ToString("N");
            return Path.Combine(IxneviaTempFolder, uniqueId);
        }
                
        /// <summary>
        /// Current version
        /// </summary>
        private string m_CurrentVersion;
        /// <summary>
        /// Only code in the same assembly can set this; each set writes the value to the General
        /// section at once.
        /// </summary>
        public string CurrentVersion
        {
            get { return m_CurrentVersion; }
            internal set 
            { 
                m_CurrentVersion = value;
                // Clears the cache so ShorterCurrentVersion is rebuilt from the new value on its
                // next read.
                m_ShorterCurrentVersion = null;
                WriteValue(k_GENERALSECTION, "CurrentVersion", m_CurrentVersion);
            }
        }

        public Version CurrentVersionObj
        {
            get
            {
                try
                {
                    return new Version(CurrentVersion);
                }
                catch (Exception)
                {
                    return new Version(0, 0, 0, 0);
                }
            }
        }
        
        private string m_ShorterCurrentVersion;
        public string ShorterCurrentVersion
        {
            get
            {
                // Computed once and cached; setting CurrentVersion clears the cache.
                if (string.IsNullOrEmpty(m_ShorterCurrentVersion))
                {
                    string[] versionArray = CurrentVersion.Split('.');
                    if (versionArray.Length >= 3)
                    {
                        m_ShorterCurrentVersion = versionArray[0] + "." + versionArray[1] + "." + versionArray[2];
                    }
                    else if (versionArray.Length == 2)
                    {
                        m_ShorterCurrentVersion = versionArray[0] + "." + versionArray[1];
                    }
                    else
                    {
                        m_ShorterCurrentVersion = versionArray[0];
                    }
                }

                return m_ShorterCurrentVersion;
            }
        }

        /// <summary>
        /// Last run version
        /// </summary>
        private string m_LastRunVersion;
        public string LastRunVersion
        {
            get { return m_LastRunVersion; }
        }

        /// <summary>
        /// MinValue stands for a time that was never stored or could not be parsed.
        /// </summary>
        private DateTime m_LastUserActiveTime = DateTime.MinValue;
        public  DateTime LastUserActiveTime
        {
            get
            {
                return m_LastUserActiveTime;
            }
        }

        private DateTime m_LastIxneviaLaunchTime = DateTime.MinValue;
        public  DateTime LastIxneviaLaunchTime
        {
            get
            {
                return m_LastIxneviaLaunchTime;
            }
        }

        public Version LastRunVersionObj
        {
            get
            {
                try
                {
                    return new Version(LastRunVersion);
                }
                catch (Exception)
                {
                    return new Version(0, 0, 0, 0);
                }
            }
        }
        
        
        /// <summary>
        /// User Id
        /// </summary>
        private string m_Uid;
        public string UID
        {
            get { return m_Uid; }            
        }

        private string m_lastKnownUsername;
        public string LastKnownUsername
        {
            get { return m_lastKnownUsername; }
        }

        private string m_userDataFolder;
        public string UserDataFolder
        {
            get { return m_userDataFolder; }
        }

        /// <summary>
        /// Default used when the file has no usable PrivacyMode value.
        /// </summary>
        private IxneVia.Client.CommonUtils.IxneviaAPI.Privacy.PrivacyMode m_PrivacyMode = IxneVia.Client.CommonUtils.IxneviaAPI.Privacy.PrivacyMode.Essential | IxneVia.Client.CommonUtils.IxneviaAPI.Privacy.PrivacyMode.Usage;
        public IxneVia.Client.CommonUtils.IxneviaAPI.Privacy.PrivacyMode PrivacyMode
        {
            get 
            {
                // Essential is ORed in on every read, so this flag is always reported whatever was
                // stored.
                return m_PrivacyMode | IxneVia.Client.CommonUtils.IxneviaAPI.Privacy.PrivacyMode.Essential;
            }
        }

        /// <summary>
        /// Install folder
        /// </summary>
        private string m_InstallFolder;
        public string InstallFolder
        {
            get { return m_InstallFolder; }
        }

        /// <summary>
        /// Update Channel
        /// </summary>
        private string m_Channel;
        public string Channel
        {
            get { return m_Channel; }
            // Every assignment is written to the file, even when the value is unchanged.
            set 
            { 
                m_Channel = value; 
                WriteValue(k_GENERALSECTION, "Channel", m_Channel);
            }
        }

        /// <summary>
        /// Current Culture
        /// </summary>
        private string m_CurrentCulture;
        public string CurrentCulture
        {
            get { return m_CurrentCulture; }
            set
            {
                m_CurrentCulture = value;
                WriteValue(k_INSTALLERSECTION, "CurrentCulture", m_CurrentCulture);
            }
        }

        /// <summary>
        /// Partner Id
        /// </summary>
        private int m_PartnerId;
        public int PartnerId
        {
            get { return m_PartnerId; }
            // The number is stored as text and parsed back with int.TryParse on the next load.
            set
            {
                m_PartnerId = value;
                WriteValue(k_INSTALLERSECTION, "PartnerId", m_PartnerId.ToString());
            }
        }

        /// <summary>
        /// First Time User Experience value
        /// </summary>
        private string m_FTUE;

        /// <summary>
        /// Google Analytics Id
        /// </summary>
        private string m_GAId;

        private bool m_NoAds;
        public bool NoAds
        {
            get { return m_NoAds; }
        }

        private string m_SkinId;

        private bool m_OfflineInstallationComplete;
        public bool OfflineInstallationComplete
        {
            get { return m_OfflineInstallationComplete; }
            set
            {
                m_OfflineInstallationComplete = value;
                // Stores lowercase "true" or "false", which bool.TryParse accepts on reload.
                WriteValue(k_INSTALLERSECTION, "OfflineInstallationComplete", m_OfflineInstallationComplete ? "true" : "false");
            }
        }

        private bool m_InGameUpdatesSuspender;
        public bool InGameUpdatesSuspender
        {
            get { return m_InGameUpdatesSuspender; }
        }

        private bool m_AllowInsider;
        public bool AllowInsider
        {
            get { return m_AllowInsider; }
            set
            {
                m_AllowInsider = value;
                WriteValue(k_GENERALSECTION, "AllowInsider", m_AllowInsider ? "true" : "false");
            }
        }

        /// <summary>
        /// Should updates be disabled on this machine
        /// </summary>
        private bool m_DisableUpdates;
        public bool DisableUpdates
        {
            get { return m_DisableUpdates; }
        }

        private bool m_InactiveUserReported;
        public bool InactiveUserReported
        {
            get { return m_InactiveUserReported; }
        }

        private uint m_IdleTime;
        public uint IdleTime
        {
            get { return m_IdleTime; }
        }

        private bool m_PerformedRebranding;
        public bool PerformedRebranding
        {
            get { return m_PerformedRebranding; }
        }

        private DateTime m_Last32BitUpdateReport = DateTime.MinValue;
        public DateTime Last32BitUpdateReport
        {
            get 
            {
                return m_Last32BitUpdateReport; 
            }
        }

        private bool m_UpdateRequireUAC;
        public bool UpdateRequireUAC
        {
            get
            {
                return m_UpdateRequireUAC;
            }
        }

        private string m_UpgradeVersion;
        public string UpgradeVersion
        {
            get
            {
                return m_UpgradeVersion;
            }
        }

        private string m_UpgradeFile;
        public string UpgradeFile
        {
            get
            {
                return m_UpgradeFile;
            }
        }

        /// <summary>
        /// An unset DateTime equals DateTime.MinValue, so a missing or unparsable sync time reads
        /// as MinValue.
        /// </summary>
        private DateTime m_LastServerSyncTime;
        public DateTime LastServerSyncTime
        {
            get { return m_LastServerSyncTime; }
        }

        private DateTime m_LastInstallVersionAttemptTime;
        public DateTime LastInstallVersionAttemptTime
        {
            get { return m_LastInstallVersionAttemptTime; }
            set 
            {
                m_LastInstallVersionAttemptTime = value;
                // WriteDate stores the time in invariant-culture format, which the first attempt
                // in ParseDateTime reads back.
                WriteDate(k_UPDATESECTION, "LastInstallVersionAttemptTime", value);
            }
        }

        /// <summary>
        /// Filled by the constructor only with versions whose folder exists under InstallFolder.
        /// </summary>
        private List<Version> m_InstalledVersions = new List<Version>();
        public IEnumerable<Version> InstalledVersions
        {
            get
            {
                // Returns the list itself, so callers see later Add and Remove calls.
                return m_InstalledVersions;
            }
        }

        public void AddInstalledVersion(Version versionToAdd)
        {
            // Duplicates are not checked; the whole section is rewritten after each change.
            m_InstalledVersions.Add(versionToAdd);

            SaveInstalledVersions();
        }

        public void RemoveInstalledVersion(Version versionToRemove)
        {
            // Removes only the first equal entry; if none matches the list is unchanged, yet the
            // section is still rewritten.
            m_InstalledVersions.Remove(versionToRemove);

            SaveInstalledVersions();
        }

        private void SaveInstalledVersions()
        {
            for (int i = 0; i < m_InstalledVersions.Count; i++)
            {
                if (!m_InstalledVersions[i].Equals(new Version(0, 0, 0, 0)))
                {
                    WriteValue(k_INSTALLEDVERSIONSSECTION, (i + 1).ToString(), m_InstalledVersions[i].ToString());
                }
            }

            // Clears trailing slots up to kNumberOfReleaseVersionsWritten, and always the slot after
            // the last entry, so that removed entries do not reappear on the next load. Example:
            // with 3 entries, slots 4 and 5 are written as null.
            for (int i = m_InstalledVersions.Count; i < Math.Max(kNumberOfReleaseVersionsWritten, m_InstalledVersions.Count + 1); i++)
            {
                WriteValue(k_INSTALLEDVERSIONSSECTION, (i + 1).ToString(), null);
            }
        }

        /// <summary>
        /// Loaded without any folder check, unlike the installed list.
        /// </summary>
        private List<Version> m_RevokedVersions = new List<Version>();
        public IEnumerable<Version> RevokedVersions
        {
            get
            {
                return m_RevokedVersions;
            }
        }

        public void AddRevokedVersion(Version versionToAdd)
        {
            // Duplicates are not checked; the whole section is rewritten after each change.
            m_RevokedVersions.Add(versionToAdd);

            SaveRevokedVersions();
        }

        public void RemoveRevokedVersion(Version versionToRemove)
        {
            m_RevokedVersions.Remove(versionToRemove);

            SaveRevokedVersions();
        }

        private void SaveRevokedVersions()
        {
            for (int i = 0; i < m_RevokedVersions.Count; i++)
            {
                if (!m_RevokedVersions[i].Equals(new Version(0, 0, 0, 0)))
                {
                    WriteValue(k_REVOKEDVERSIONSSECTION, (i + 1).ToString(), m_RevokedVersions[i].ToString());
                }
            }

            // Clears trailing slots by the same rule as SaveInstalledVersions.
            for (int i = m_RevokedVersions.Count; i < Math.Max(kNumberOfReleaseVersionsWritten, m_RevokedVersions.Count + 1); i++)
            {
                WriteValue(k_REVOKEDVERSIONSSECTION, (i + 1).ToString(), null);
            }
        }

        private IxneVia.Client.CommonUtils.IniFile mIniFile;
        public IxneVia.Client.CommonUtils.IniFile MyIniFile
        {
            get { return mIniFile; }
        }

        /// <summary>
        /// Static, so the static folder getters can log without an instance.
        /// </summary>
        private static ILogger s_Logger = IxneVia.Client.CommonUtils.Logging.LogHelper.GetLogger(false);

        /// <summary>
        /// Safe creation of ixnevia Info, returns it if successful, null otherwise
        /// </summary>
        public static IxneviaInfo SafeGet(string i_Filename = null)
        {
            // Any exception from the constructor, such as failing to create the setup folder or
            // open the file, is logged and turned into null, so callers must check the result.
            try
            {
                return new IxneviaInfo(i_Filename);
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("Failed initializing IxneviaInfo", e);
            }

            return null;
        }

        /// <summary>
        /// reads the given ini file and populates class members
        /// </summary>
        public IxneviaInfo(string i_Filename = null)
        {
            if (String.IsNullOrEmpty(i_Filename))
            {
                // A null or empty argument falls back to the shared settings file, and reading
                // IxneviaInfoFile creates the setup folder.
                i_Filename = IxneviaInfoFile;
            }

            if (LogHelper.LogVerboseEnabled)
            {
                s_Logger.LogVerbose("Loading ixnevia info from file: {0}", i_Filename);
            }

            // All later reads and writes use this IniFile. Fields are assigned directly, not
            // through the setters, so loading never writes back to the file.
            mIniFile = new IxneVia.Client.CommonUtils.IniFile(i_Filename);

            m_CurrentVersion = MyIniFile.IniReadValue(k_GENERALSECTION, "CurrentVersion", true);
            m_LastRunVersion = MyIniFile.IniReadValue(k_GENERALSECTION, "LastRunVersion", true);
            m_InstallFolder = MyIniFile.IniReadValue(k_GENERALSECTION, "InstallFolder", true);
            m_Uid = MyIniFile.IniReadValue(k_GENERALSECTION, "UID", true);
            m_lastKnownUsername = MyIniFile.IniReadValue(k_GENERALSECTION, kLastKnownUsername, true);
            m_userDataFolder = MyIniFile.IniReadValue(k_GENERALSECTION, kUserDataFolder, true);
            m_Channel = MyIniFile.IniReadValue(k_GENERALSECTION, "Channel", true);
            m_CurrentCulture = MyIniFile.IniReadValue(k_INSTALLERSECTION, "CurrentCulture", true);

            // Any exception while reading or converting the privacy value is swallowed, leaving
            // the field's default of Essential | Usage.
            try
            {
                string privacyModeStr = MyIniFile.IniReadValue(k_GENERALSECTION, "PrivacyMode", true);
                int privacyModeVal;
                // Text that is not an integer, such as "abc", falls back to Essential | Usage; a
                // number is cast to the enum as is, then Essential is added.
                if (!int.TryParse(privacyModeStr, out privacyModeVal))
                {
                    privacyModeVal = (int)(IxneVia.Client.CommonUtils.IxneviaAPI.Privacy.PrivacyMode.Essential | IxneVia.Client.CommonUtils.IxneviaAPI.Privacy.PrivacyMode.Usage);
                }

                m_PrivacyMode = (IxneVia.Client.CommonUtils.IxneviaAPI.Privacy.PrivacyMode)privacyModeVal | IxneVia.Client.CommonUtils.IxneviaAPI.Privacy.PrivacyMode.Essential;
            }
            catch{}

            m_PartnerId = kDefaultPartnerId;
            // If parsing fails, TryParse writes 0 over the default assigned just above.
            int.TryParse(MyIniFile.IniReadValue(k_INSTALLERSECTION, "PartnerId", true), out m_PartnerId);
            m_FTUE = MyIniFile.IniReadValue(k_INSTALLERSECTION, "FTUE", true);
            m_GAId = MyIniFile.IniReadValue(k_INSTALLERSECTION, "GAID", true);

            m_NoAds = false;
            bool noAds;

            // bool.TryParse accepts "true" or "false" in any case; anything else, including a
            // missing key, leaves the output false.
            bool.TryParse(MyIniFile.IniReadValue(k_INSTALLERSECTION, "NoAds", true), out noAds);
            m_NoAds = noAds;

            m_SkinId = MyIniFile.IniReadValue(k_INSTALLERSECTION, "SkinId", true);

            m_OfflineInstallationComplete = false;
            bool offlineInstallationComplete;

            bool.TryParse(MyIniFile.IniReadValue(k_INSTALLERSECTION, "OfflineInstallationComplete", true), out offlineInstallationComplete);
            m_OfflineInstallationComplete = offlineInstallationComplete;

            m_InGameUpdatesSuspender = false;
            bool inGamesUpdateSpender;

            bool.TryParse(MyIniFile.IniReadValue(k_GENERALSECTION, "InGameUpdatesSuspender", true), out inGamesUpdateSpender);
            m_InGameUpdatesSuspender = inGamesUpdateSpender;

            m_AllowInsider = false;
            bool allowInsider;
            bool.TryParse(MyIniFile.IniReadValue(k_GENERALSECTION, "AllowInsider", true), out allowInsider);
            m_AllowInsider = allowInsider;

            m_UpgradeVersion = MyIniFile.IniReadValue(k_UPDATESECTION, "UpgradeVersion", true);
            m_UpgradeFile = MyIniFile.IniReadValue(k_UPDATESECTION, "UpgradeFile", true);           

            bool disableUpdates;
            // The field is set only when parsing succeeds; otherwise it keeps its default of
            // false.
            if (bool.TryParse(MyIniFile.IniReadValue(k_GENERALSECTION, "DisableUpdates", true), out disableUpdates))
            {
                m_DisableUpdates = disableUpdates;
            }

            bool inactiveUserReported;
            if (bool.TryParse(MyIniFile.IniReadValue(k_GENERALSECTION, "InactiveUserReported", true), out inactiveUserReported))
            {
                m_InactiveUserReported = inactiveUserReported;
            }

            uint idleTime;
            // uint.TryParse rejects negative and non-numeric text, so IdleTime stays 0 in those
            // cases.
            if (uint.TryParse(MyIniFile.IniReadValue(k_GENERALSECTION, "IdleTime", true), out idleTime))
            {
                m_IdleTime = idleTime;
            }

            bool performedRebranding;
            if (bool.TryParse(MyIniFile.IniReadValue(k_GENERALSECTION, "PerformedRebranding", true), out performedRebranding))
            {
                m_PerformedRebranding = performedRebranding;
            }

            bool updateRequireUAC;
            if (bool.TryParse(MyIniFile.IniReadValue(k_UPDATESECTION, "UpdateRequireUAC", true), out updateRequireUAC))
            {
                m_UpdateRequireUAC = updateRequireUAC;
            }

            DateTime lastServerSyncTime;
            // ParseDateTime tries several formats; on failure the field stays at its default.
            if (ParseDateTime(MyIniFile.IniReadValue(k_UPDATESECTION, "LastServerSyncTime", true), out lastServerSyncTime))
            {
                m_LastServerSyncTime = lastServerSyncTime;
            }

            DateTime lastIxneviaLaunchTime;
            if (ParseDateTime(MyIniFile.IniReadValue(k_GENERALSECTION, "LastOWLaunchTime", true), out lastIxneviaLaunchTime))
            {
                m_LastIxneviaLaunchTime = lastIxneviaLaunchTime;
            }

            DateTime lastUserActiveTime;
            if (ParseDateTime(MyIniFile.IniReadValue(k_GENERALSECTION, "LastUserActiveTime", true), out lastUserActiveTime))
            {
                m_LastUserActiveTime = lastUserActiveTime;
            }

            // Read with false as the last IniReadValue argument, unlike the other keys.
            string last32bitUpdate = MyIniFile.IniReadValue(k_UPDATESECTION, "LastReport32BitSkipUpdate", false);
            DateTime last32bitUpdateDate;
            if (!string.IsNullOrEmpty(last32bitUpdate) && ParseDateTime(last32bitUpdate, out last32bitUpdateDate))
            {
                m_Last32BitUpdateReport = last32bitUpdateDate;
            }

            string lastInstallVersionAttempt = MyIniFile.IniReadValue(k_UPDATESECTION, "LastInstallVersionAttemptTime", true);
            DateTime lastInstallVersionAttemptTime;
            if (!string.IsNullOrEmpty(lastInstallVersionAttempt) && ParseDateTime(lastInstallVersionAttempt, out lastInstallVersionAttemptTime))
            {
                m_LastInstallVersionAttemptTime = lastInstallVersionAttemptTime;
            }

            // Reads slots "1", "2", ... and stops at the first empty one. With slot 1 valid, slot
            // 2 naming a folder that does not exist and slot 3 empty, only slot 1 is loaded and
            // the scan ends after slot 3.
            int index = 1;
            string iniVersion;

            do
            {
                iniVersion = MyIniFile.IniReadValue(k_INSTALLEDVERSIONSSECTION, index.ToString(), true);
                // A version is kept only if a folder of that name exists under InstallFolder; a
                // version without one is dropped, but the scan goes on because the value was not
                // empty.
                if (!string.IsNullOrEmpty(iniVersion) && Directory.Exists(Path.Combine(m_InstallFolder, iniVersion)))
                {
                    try
                    {
                        m_InstalledVersions.Add(new Version(iniVersion));
                    }
                    catch (Exception ex)
                    {
                        // A value that does not parse as a Version is logged and skipped; the scan
                        // continues.
                        s_Logger.LogWarning("Couldnt parse version from ini: {0}, {1}", iniVersion, ex.ToString());
                    }
                }

                index++;

            } while (!string.IsNullOrEmpty(iniVersion));

            index = 1;

            // Same stopping rule as the installed scan, with no folder check.
            do
            {
                iniVersion = MyIniFile.IniReadValue(k_REVOKEDVERSIONSSECTION, index.ToString(), true);
                if (!string.IsNullOrEmpty(iniVersion))
                {
                    try
                    {
                        m_RevokedVersions.Add(new Version(iniVersion));                        
                    }
                    catch (Exception ex)
                    {
                        s_Logger.LogWarning("Couldnt parse version from ini: {0}, {1}", iniVersion, ex.ToString());
                    }
                }
                index++;

            } while (!string.IsNullOrEmpty(iniVersion));
        }

        /// <summary>
        /// Returns false for null or empty text. Otherwise it tries the invariant culture, then
        /// CultureHelper.OriginalCulture, then the exact day-first pattern, stopping at the first
        /// that parses.
        /// </summary>
        public static bool ParseDateTime(string dateStr, out DateTime dateTime)
        {
            dateTime = DateTime.MinValue;
            if (string.IsNullOrEmpty(dateStr))
            {
                return false;
            }

            try
            {
                dateTime = DateTime.Parse(dateStr, CultureInfo.InvariantCulture);
            }
            catch
            {
                try
                {
                    // Reached only when invariant parsing throws, for example when day and month
                    // are in an order the invariant culture rejects.
                    dateTime = DateTime.Parse(dateStr, CultureHelper.OriginalCulture);
                }
                catch
                {
                    try
                    {
                        dateTime = DateTime.ParseExact(dateStr, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex)
                    {
                        // When all three attempts fail, only a warning is logged; the message
                        // names LastServerSyncTime whichever key was being parsed.
                        s_Logger.LogWarningEx("Couldn't parse init LastServerSyncTime with Culture: " + dateStr, ex);
                    }
                }
            }

            // Success is judged by the result, so a stored value that parses to DateTime.MinValue
            // also returns false.
            return dateTime != DateTime.MinValue;
        }

        private void WriteDate(string section, string key, DateTime date)
        {
            if (MyIniFile == null)
            {
                return;
            }

            // Invariant-culture formatting keeps the stored text independent of the machine's
            // culture.
            if (!MyIniFile.IniWriteValue(section, key, date.ToString(CultureInfo.InvariantCulture)))
            {
                NotifyWriteValueError(section, key);
            }

        }

        /// <summary>
        /// Writes are skipped when no IniFile is set. A false return from IniWriteValue raises
        /// WriteValueError, but nothing is thrown and the in-memory field keeps the new value.
        /// </summary>
        private void WriteValue(string section, string key, string val)
        {
            if (MyIniFile == null)
            {
                return;
            }
            
            if (!MyIniFile.IniWriteValue(section, key, val))
            {
                NotifyWriteValueError(section, key);
            }
        }

        private void NotifyWriteValueError(string section, string key)
        {
            // The null check skips raising when there are no subscribers.
            if (WriteValueError != null)
            {
                WriteValueError(this, EventArgs.Empty);
            }

        }

        /// <summary>
        /// Raised on the thread that made the write, with EventArgs.Empty, so handlers cannot tell
        /// which section or key failed.
        /// </summary>
        public event EventHandler WriteValueError;
    }

}
