namespace GarleTro
{
    /// <summary>
    /// Callback given the Windows Installer package's installation result when installing finishes.
    /// </summary>
    public delegate void InstallIxneviaMsiCallback(eIxneviaInstallationResult i_InstallationResult);

}
