namespace IxneVia.Client.CommonUtils.Settings
{
    /// <summary>
    /// The installer's settings pages, kept in one folder.
    /// </summary>
    public class SettingsCommon
    {
        public SettingsCommon(string i_Folder)
        {
            Basic = new BasicSettings(i_Folder);
        }

        public BasicSettings Basic { get; private set; }

        /// <summary>
        /// Reads every page from the folder before returning.
        /// </summary>
        public void LoadPagesSync()
        {
            Basic.Load();
        }
    }
}
