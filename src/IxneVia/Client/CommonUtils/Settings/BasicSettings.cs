/*
 * Keeps six named values of a settings page in memory and moves them to and from an XML file in a
 * given folder. SaveAsync takes a snapshot of the current values on the calling thread and chains
 * the write onto the previous pending save, so writes reach disk in the order they were asked for.
 * Before each write, the existing file is copied to a bak sub-folder. Load first waits for that
 * chain, then reads the file, falls back to the copy, and sets only the values whose elements are
 * present and readable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace IxneVia.Client.CommonUtils.Settings
{
    /// <summary>
    /// The basic settings page, kept as SettingsPageBasic.xml in the settings folder; the file it
    /// replaces on each save is kept in the folder's bak sub-folder.
    /// </summary>
    public class BasicSettings
    {
        public const string k_FileName = "SettingsPageBasic.xml";
        private const string k_BackupFolderName = "bak";

        private readonly string m_Folder;
        private readonly object m_SaveLock = new object();
        /// <summary>
        /// Tail of the save chain. It starts as an already completed task so the first SaveAsync
        /// has something to continue from. It is read and replaced only under m_SaveLock.
        /// </summary>
        private Task m_PendingSave = Task.FromResult(0);

        public Setting<string> AnalyticsParameters { get; } = new Setting<string>("AnalyticsParameters", string.Empty);
        public Setting<string> MachineUID { get; } = new Setting<string>("MachineUID", string.Empty);
        public Setting<string> GAnalytics_timestamp_of_current_visit { get; } = new Setting<string>("GAnalytics_timestamp_of_current_visit", string.Empty);
        public Setting<string> GAnalytics_timestamp_of_first_visit { get; } = new Setting<string>("GAnalytics_timestamp_of_first_visit", string.Empty);
        public Setting<string> GAnalytics_timestamp_of_previous_visit { get; } = new Setting<string>("GAnalytics_timestamp_of_previous_visit", string.Empty);
        public Setting<int> GA_Visit_count { get; } = new Setting<int>("GA_Visit_count", 0);

        internal BasicSettings(string i_Folder)
        {
            m_Folder = i_Folder;
        }

        private string FilePath
        {
            get { return Path.Combine(m_Folder, k_FileName); }
        }

        private string BackupPath
        {
            get { return Path.Combine(m_Folder, k_BackupFolderName, k_FileName); }
        }

        private IEnumerable<Setting<string>> StringSettings
        {
            get
            {
                // Only the string settings go through this list, and GA_Visit_count is an int
                // handled on its own in SaveAsync and Load. A new string setting must be added
                // here to be saved and loaded.
                return new[] { AnalyticsParameters, MachineUID, GAnalytics_timestamp_of_current_visit,
                               GAnalytics_timestamp_of_first_visit, GAnalytics_timestamp_of_previous_visit };
            }
        }

        /// <summary>
        /// Writes the page in the background; saves run one after another in the order asked.
        /// </summary>
        public void SaveAsync()
        {
            // The document is built before the lock, so it holds the values as they are at the
            // time of the call. Later changes to the settings do not alter a save already queued.
            // A null string value is written as an empty element.
            XDocument page = new XDocument(new XElement("Settings",
                StringSettings.Select(setting => new XElement(setting.Name, setting.Value ?? string.Empty)),
                new XElement(GA_Visit_count.Name, GA_Visit_count.Value.ToString(CultureInfo.InvariantCulture))));
            lock (m_SaveLock)
            {
                // ContinueWith without options runs the next Save whether the previous one
                // finished or threw. Example: calls A then B write A's page and then B's, so the
                // file ends with B's values.
                m_PendingSave = m_PendingSave.ContinueWith(previous => Save(page));
            }
        }

        private void Save(XDocument i_Page)
        {
            Directory.CreateDirectory(m_Folder);
            if (File.Exists(FilePath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(BackupPath));
                // The copy overwrites, so bak holds only the page as it was just before the latest
                // save. Load reads that copy when the main file cannot be read.
                File.Copy(FilePath, BackupPath, true);
            }
            i_Page.Save(FilePath);
        }

        /// <summary>
        /// Waits for the saves asked so far, then reads the page; a missing or broken page falls
        /// back to its backup, and values it lacks keep their defaults.
        /// </summary>
        internal void Load()
        {
            lock (m_SaveLock)
            {
                // Holding the lock while waiting keeps new saves from being chained during the
                // wait. This means Load reads the file after every save asked for before it.
                m_PendingSave.Wait();
            }

            // The backup is read only when TryLoad gives null for the main file. If both give
            // null, every setting keeps its current value.
            XDocument page = TryLoad(FilePath) ?? TryLoad(BackupPath);
            if (page == null)
                return;

            foreach (Setting<string> setting in StringSettings)
            {
                XElement element = page.Root.Element(setting.Name);
                // A missing element leaves that setting unchanged, so a page with fewer elements
                // still loads.
                if (element != null)
                    setting.Value = element.Value;
            }

            int visits;
            XElement count = page.Root.Element(GA_Visit_count.Name);
            // A count that is missing or is not an invariant-culture integer, such as "abc" or
            // "12.5", leaves GA_Visit_count as it was. A count of "42" sets it to 42.
            if (count != null && int.TryParse(count.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out visits))
                GA_Visit_count.Value = visits;
        }

        private static XDocument TryLoad(string i_Path)
        {
            try
            {
                // Only I/O, XML parse and access errors become null; other exceptions reach the
                // caller.
                return File.Exists(i_Path) ? XDocument.Load(i_Path) : null;
            }
            catch (Exception ex) when (ex is IOException || ex is System.Xml.XmlException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
