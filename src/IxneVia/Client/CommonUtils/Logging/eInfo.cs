namespace IxneVia.Client.CommonUtils.Logging
{
    /// <summary>
    /// Keys for system-info fields attached to logs, with implicit values from 0. Appending keeps
    /// existing keys stable.
    /// </summary>
    public enum eInfo
    {
        //! User name
        UserName,
        //! Screen resolution
        ScreenResolution,
        //! Operating system build
        OSVersion,
        //! Operating system language
        OSLanguage,
        //! Flash version
        FlashVersion,
        //! Google page view
        GooglePageView,
        //! Google event
        GoogleEvent,
        //! OS DPI
        OSDPI,
        //! Ixnevia version
        IxneviaVersion,
        //! Channel
        Channel,
        //! GPU line
        Graphics,
        //! Graphics Driver version
        GraphicsDriverVersion,
        //! Build number
        OSBuild,
        //! DisplayVersionOrReleaseId
        OSReleaseId,
        //! Supported .Net Framework versions
        NetFramework,
        //! CPU Name+Speed
        CPU,
        //! Total physical memory
        MemorySize,
        //! Monitors connected to system
        Monitors,
        /// <summary>
        /// The members from here on have no description; their names are the only guide.
        /// </summary>
        NumberOfScreens,
        IsLaptop,
        AccountID,
        MUID,
        SelectedApp,
        InstalledApps
    }
}
