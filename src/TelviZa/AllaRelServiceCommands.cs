/*
 * Internal command codes with the explicit values 0x80 and 0x81.
 */
namespace TelviZa
{
	internal enum AllaRelServiceCommands
	{
		StartMSIInstallation = 0x80,
		LaunchSelfUpdate = 0x81
	}
}
