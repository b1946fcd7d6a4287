namespace GarleTro.Enums
{
    /// <summary>
    /// The exit codes of the client's NSIS setup.
    /// </summary>
    public enum eNsisExitCode
    {
        Success = 0,
        Cancelled = 1,
        Aborted = 2
    }
}
