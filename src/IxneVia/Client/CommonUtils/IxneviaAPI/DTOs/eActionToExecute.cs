/*
 * Requested actions: None, GenerateManualCrashReport or Restart. None is 0.
 */
namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs
{
	public enum eActionToExecute
	{
		None,
		GenerateManualCrashReport,
		Restart
	}
}
