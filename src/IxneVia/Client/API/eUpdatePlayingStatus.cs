/*
 * Names three playing-status stages an update can report: starting, continuing, ending.
 */
namespace IxneVia.Client.API
{
    public enum eUpdatePlayingStatus
    {
        StartPlaying,
        StillPlaying,
        EndPlaying,
    }
}
