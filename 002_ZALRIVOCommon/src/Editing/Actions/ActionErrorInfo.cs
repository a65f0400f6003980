/*
 * Immutable code and message that an action reports to its manager through SetError.
 */
namespace ZALRIVO.Common.Editing.Actions
{
	public class ActionErrorInfo
	{
		public uint Code { get; private set; }
		public string Message { get; private set; }

		public ActionErrorInfo( uint code, string message )
		{
			Code = code;
			Message = message;
		}
	}
}
