/*
 * Event arguments that carry the info object built by an added/removed accumulator as a read-only
 * field.
 */
using System;

namespace ZALRIVO.Common.Events {
	public class AddedRemovedEventArgs<TItem, TEventInfo> : EventArgs
		where TEventInfo : AddedRemovedEventInfo<TItem>
	{
		public readonly TEventInfo EventInfo;

		public AddedRemovedEventArgs(TEventInfo eventInfo) {
			EventInfo = eventInfo;
		}
	}
}
