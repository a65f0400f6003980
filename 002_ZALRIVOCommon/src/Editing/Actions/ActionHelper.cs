/*
 * Treats every result other than Success or Skipped as an error, undefined values included.
 */
namespace ZALRIVO.Common.Editing.Actions
{
	public static class ActionHelper
	{
		public static bool IsError(ActionResult actionResult)
		{
			return (actionResult != ActionResult.Success) && (actionResult != ActionResult.Skipped);
		}
	}
}
