/*
 * Records which tree nodes are expanded, keyed by TKey, using one HashSet and an inversion flag,
 * so that expanding or collapsing everything only changes the flag and clears the set. With the
 * flag off, the set holds the expanded keys. With it on, the set holds the collapsed keys, and
 * IsExpanded combines the two with XOR. The per-node and batch methods add or remove keys
 * according to the flag. They raise ExpandedChanged only with keys whose membership actually
 * changed.
 */
using System;
using System.Collections.Generic;


namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
	public class TableTreeViewMetadata<TKey>
	{
		public delegate void ExpandedChangedHandler(IEnumerable<TKey> nodeKeys);
		public event ExpandedChangedHandler ExpandedChanged;


		/// <summary>
		/// Set only by ExpandAll (to true) and CollapseAll (to false).
		/// </summary>
		public bool ExpandedStateInverted { get; private set; }
		/// <summary>
		/// Holds expanded keys while ExpandedStateInverted is false and collapsed keys while it is
		/// true.
		/// </summary>
		private readonly HashSet<TKey> expandedStates = new HashSet<TKey>();


		/// <summary>
		/// Yields the keys stored in the set, lazily; changing expansion during the loop makes the
		/// HashSet enumerator throw.
		/// </summary>
		public IEnumerable<TKey> EnumerateExpandedNodeKeys()
		{
			foreach (TKey nodeKey in expandedStates)
			{
				yield return nodeKey;
			}
		}


		public bool ExpandNode(TKey nodeKey)
		{
			if (ExpandedStateInverted)
				{
					if (expandedStates.Remove(nodeKey))
					{
						OnExpandedChanged(new[] { nodeKey });
						return true;
					}
				}
				else
				{
					if (expandedStates.Add(nodeKey))
					{
						OnExpandedChanged(new[] { nodeKey });
						return true;
					}
				}
			return false;
		}

		/// <summary>
		/// A key repeated in nodeKeys changes the set only once, so it appears at most once in the
		/// single ExpandedChanged event. An input that changes nothing raises no event and returns
		/// false.
		/// </summary>
		public bool ExpandNodes(IEnumerable<TKey> nodeKeys)
		{
			List<TKey> modifiedNodeKeys = new List<TKey>();
			if (ExpandedStateInverted)
				{
					foreach (TKey nodeKey in nodeKeys)
					{
						if (expandedStates.Remove(nodeKey))
						{
							modifiedNodeKeys.Add(nodeKey);
						}
					}
				}
				else
				{
					foreach (TKey nodeKey in nodeKeys)
					{
						if (expandedStates.Add(nodeKey))
						{
							modifiedNodeKeys.Add(nodeKey);
						}
					}
				}
			if (modifiedNodeKeys.Count > 0)
			{
				OnExpandedChanged(modifiedNodeKeys);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true when some node's state changes: a non-empty set means some nodes differ
		/// from the flag's default, and an empty set with the flag off means every node was
		/// collapsed. No ExpandedChanged event is raised here.
		/// </summary>
		public bool ExpandAll()
		{
			if (expandedStates.Count > 0)
                {
                    ExpandedStateInverted = true;
                    expandedStates.Clear();
                    return true;
                }
			else if (!ExpandedStateInverted)
                {
                    ExpandedStateInverted = true;
                    return true;
                }
			return false;
		}

		public bool CollapseNode(TKey nodeKey)
		{
			if (ExpandedStateInverted)
				{
					if (expandedStates.Add(nodeKey))
						{
							OnExpandedChanged(new [] { nodeKey });
							return true;
						}
				}
				else
				{
					if (expandedStates.Remove(nodeKey))
						{
							OnExpandedChanged(new [] { nodeKey });
							return true;
						}
				}
			return false;
		}

		public bool CollapseNodes(IEnumerable<TKey> nodeKeys)
		{
			List<TKey> modifiedNodeKeys = new List<TKey>();
			if (ExpandedStateInverted)
				{
					foreach (TKey nodeKey in nodeKeys)
					{
						if (expandedStates.Add(nodeKey))
						{
							modifiedNodeKeys.Add(nodeKey);
						}
					}
				}
				else
				{
					foreach (TKey nodeKey in nodeKeys)
					{
						if (expandedStates.Remove(nodeKey))
						{
							modifiedNodeKeys.Add(nodeKey);
						}
					}
				}
			if (modifiedNodeKeys.Count > 0)
			{
				OnExpandedChanged(modifiedNodeKeys);
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Mirrors ExpandAll: with the flag off, an empty set means every node is collapsed.
		/// Returns false only when that was already the case.
		/// </summary>
		public bool CollapseAll()
		{
			if (expandedStates.Count > 0)
                {
                    ExpandedStateInverted = false;
                    expandedStates.Clear();
			        return true;
                }
			if (ExpandedStateInverted)
                {
                    ExpandedStateInverted = false;
			        return true;
                }
			return false;
		}

		/// <summary>
		/// Flipping membership always flips IsExpanded because of the XOR, whatever the flag, so no
		/// branch on ExpandedStateInverted is needed; the event is always raised.
		/// </summary>
		public void ToggleNodeExpanded(TKey nodeKey)
		{
			if (expandedStates.Contains(nodeKey))
			{
				expandedStates.Remove(nodeKey);
			}
			else
			{
				expandedStates.Add(nodeKey);
			}
			OnExpandedChanged(new [] { nodeKey });
		}

		/// <summary>
		/// Example: with the flag on and set {A}, IsExpanded(A) is true XOR true = false and
		/// IsExpanded(B) is false XOR true = true.
		/// </summary>
		public bool IsExpanded(TKey nodeKey)
		{
			return expandedStates.Contains(nodeKey) ^ ExpandedStateInverted;
		}

		private void OnExpandedChanged(IEnumerable<TKey> nodeKeys)
		{
			// Copying the delegate to a local first means a handler removed by another thread
			// between the null check and the call cannot cause a NullReferenceException.
			ExpandedChangedHandler expandedChangedHandler = ExpandedChanged;
			if (expandedChangedHandler != null)
			{
				expandedChangedHandler(nodeKeys);
			}
		}
	}
}
