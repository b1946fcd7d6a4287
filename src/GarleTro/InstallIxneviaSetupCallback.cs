namespace GarleTro
{
    /// <summary>
    /// Callback given the client setup's installation result when installing finishes.
    /// </summary>
    public delegate void InstallIxneviaSetupCallback(eIxneviaInstallationResult i_InstallationResult);

}
