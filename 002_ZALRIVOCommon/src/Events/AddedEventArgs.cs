/*
 * Event data carrying added items as an array; the array constructor stores the caller's array
 * itself, while the other two build a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALRIVO.Common.Events
{
	public class AddedEventArgs<T> : EventArgs
	{
		public readonly T[] Items;

		public AddedEventArgs(T item)
		{
			Items = new [] { item };
		}

		public AddedEventArgs(IEnumerable<T> items)
		{
			Items = items.ToArray();
		}

		public AddedEventArgs(T[] items)
		{
			Items = items;
		}
	}
}
