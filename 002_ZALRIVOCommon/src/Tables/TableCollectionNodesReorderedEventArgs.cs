/*
 * Carries the new order of node keys after a reorder. The keys are copied into an array once, so
 * later changes to the source do not show; a null source means no order is available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.Common.Helpers;

namespace ZALRIVO.Common.Tables
{
	/// <summary>
	/// 集合节点重新排序事件访问器
	/// </summary>
	public class TableCollectionNodesReorderedEventArgs<TKey> : EventArgs
	{
		private readonly TKey[] orderedNodeKeys;

		/// <summary>
		/// 构造
		/// </summary>
		public TableCollectionNodesReorderedEventArgs(IEnumerable<TKey> orderedNodeKeys)
		{
			this.orderedNodeKeys = orderedNodeKeys == null ? null : orderedNodeKeys.ToArray();
		}

		/// <summary>
		/// 获取可枚举的排序后的子节点Key
		/// </summary>
		public IEnumerable<TKey> GetEnumerableOrderedSubNodeKeys()
		{
			return orderedNodeKeys != null ? orderedNodeKeys.EnumerateEnumerable() : null;
		}

		/// <summary>
		/// 是否有可用顺序
		/// </summary>
		public bool IsNewOrderAvailable
		{
			get { return orderedNodeKeys != null; }
		}

		/// <summary>
		/// 枚举排序后的节点Key
		/// </summary>
		public IEnumerable<TKey> EnumerateOrderedNodeKeys()
		{
			// A missing order yields an empty sequence here, while GetEnumerableOrderedSubNodeKeys
			// returns null.
			if (orderedNodeKeys == null)
				yield break;
			foreach (var key in orderedNodeKeys)
				yield return key;
		}
	}
}
