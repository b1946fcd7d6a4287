using System.Diagnostics;

namespace GarleTro
{
    /// <summary>
    /// Called with the running client's process when an install finds the client running.
    /// </summary>
    public delegate void ClientRunningCallback(Process ixneviaClientProcess);
}
