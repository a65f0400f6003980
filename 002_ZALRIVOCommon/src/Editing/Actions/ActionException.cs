/*
 * Exception that carries a numeric ErrorCode identifying the action-manager failure, for example
 * an attempt to open a second transaction or a missing transaction or context. ErrorCode is
 * written out and read back during serialization, so the code survives a round trip.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace ZALRIVO.Common.Editing.Actions
{
	[Serializable]
	public class ActionException : Exception
	{
		public const uint MULTIPLE_TRANSACTIONS_ERROR = 1;
		public const uint NO_ACTIVE_TRANSACTION = 2;
		public const uint INVALID_ACTION_RESULT = 3;
		public const uint INVALID_ACTION_STATE = 4;

		public const uint REQUESTED_CONTEXT_DOESNT_EXIST = 0x10001;

		public uint ErrorCode { get; private set; }

		public ActionException(uint errorCode)
		{
			ErrorCode = errorCode;
		}

		[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter=true)]
		protected ActionException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The key must match the one written in GetObjectData, or deserialization fails.
			ErrorCode = info.GetUInt32("ErrorCode");
		}

		[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new ArgumentNullException("info");

			info.AddValue("ErrorCode", ErrorCode);
			base.GetObjectData(info, context);
		}
	}
}
