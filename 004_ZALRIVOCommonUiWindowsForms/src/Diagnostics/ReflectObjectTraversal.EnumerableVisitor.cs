/*
 * Traversers that list the elements of a container as child nodes named by position, "[0]", "[1]"
 * and so on. Each one casts the container to its interface and enumerates it lazily. Null elements
 * are skipped, or default elements in the generic enumerable case, but they are still counted, so
 * every name matches the element's real position. For example, {a, null, b} yields "[0]" and
 * "[2]".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALRIVO.Common.Traversal;

namespace ZALRIVO.Common.Ui.WindowsForms.Diagnostics
{
	internal class ReflectObjectTraversalEnumerableTraverser<T> : ITraverser<IVisitor>
	{
		private readonly IEqualityComparer<T> equalityComparer;

		public ReflectObjectTraversalEnumerableTraverser()
			: this(null)
		{}

		public ReflectObjectTraversalEnumerableTraverser(IEqualityComparer<T> equalityComparer)
		{
			// A null comparer falls back to the default equality for T.
			this.equalityComparer = equalityComparer ?? EqualityComparer<T>.Default;
		}

		#region ITraverser<IVisitor> Members

		public IEnumerable<object> TraverseObjects(ITraversal<IVisitor> traversal, IVisitor visitor, object container)
		{
			var collection = (IEnumerable<T>) container;

			uint elemIndex = 0;
			foreach (T item in collection)
			{
				// For a value type such as Guid, default is Guid.Empty, so empty values are
				// skipped just like nulls.
				if (!equalityComparer.Equals(item, default(T)))
				{
					// Each node records the element's runtime type, not T.
					yield return new ReflectObjectTraversalNode(string.Format("[{0}]", elemIndex), item.GetType(), item);
				}
				++elemIndex;
			}
		}

		#endregion
	}


	internal class ReflectObjectTraversalCollectionTraverser : ITraverser<IVisitor>
	{
		#region ITraverser<IVisitor> Members

		public IEnumerable<object> TraverseObjects(ITraversal<IVisitor> traversal, IVisitor visitor, object container)
		{
			var collection = (ICollection) container;

			uint elemIndex = 0;
			foreach (object item in collection)
			{
				if (item != null)
				{
					yield return new ReflectObjectTraversalNode(string.Format("[{0}]", elemIndex), item.GetType(), item);
				}
				++elemIndex;
			}
		}

		#endregion
	}


	internal class ReflectObjectTraversalCollectionTraverser<T> : ITraverser<IVisitor>
	{
		#region ITraverser<IVisitor> Members

		public IEnumerable<object> TraverseObjects(ITraversal<IVisitor> traversal, IVisitor visitor, object container)
		{
			var collection = (ICollection<T>) container;

			uint elemIndex = 0;
			foreach (T item in collection)
			{
				// A boxed value type is never reference-null, so value-type elements are all
				// listed here, including zeros.
				if (!ReferenceEquals(item, null))
				{
					yield return new ReflectObjectTraversalNode(string.Format("[{0}]", elemIndex), item.GetType(), item);
				}
				++elemIndex;
			}
		}

		#endregion
	}
}
