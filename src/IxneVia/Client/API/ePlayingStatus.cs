/*
 * Whether something is playing now, was played last, or was never played.
 */
namespace IxneVia.Client.API
{
	public enum ePlayingStatus
	{
		CurrentlyPlaying,
		LastPlayed,
		NeverPlayed
	}
}
