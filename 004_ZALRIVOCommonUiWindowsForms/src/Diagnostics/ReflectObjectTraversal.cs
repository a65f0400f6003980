/*
 * Turns an object graph into a table tree. ReflectObjectTraversal runs in visit-enter-leave mode,
 * selects a traverser by object type (general objects, node wrappers, enumerables, Guid
 * sequences), tracks depth through PushObject and PopObject, and keeps a shared set of visited
 * objects. ReflectObjectVisitor enters every object; for each ReflectObjectTraversalNode it adds a
 * tree row built by createNodeFunc under the current parent. On Leave it returns to that parent,
 * so the tree nesting mirrors the traversal stack.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using ZALRIVO.Common.Comparers;
using ZALRIVO.Common.Traversal;

namespace ZALRIVO.Common.Ui.WindowsForms.Diagnostics
{
	/// <summary>
	/// Traversal that inspects a <see cref="object"/>.
	/// </summary>
	internal class ReflectObjectTraversal : ZALRIVO.Common.Traversal.Traversal
	{
		/// <summary>
		/// Defaults to public instance members; ReflectedObjectContentsTreeView overwrites it
		/// before traversing.
		/// </summary>
		public BindingFlags BindingFlags = BindingFlags.Public | BindingFlags.Instance;

		public uint Depth { get; private set; }

		/// <summary>
		/// Objects already visited, shared by the traversers of this traversal. They are compared
		/// by reference, so distinct objects that are equal are each listed; only strings compare
		/// by value, since their methods (ToLower, Trim, ...) return fresh equal copies.
		/// </summary>
		public readonly HashSet<object> TraversedObjects = new HashSet<object>(new GenericEqualityComparer<object>(
			(x, y) => (x is string) ? object.Equals(x, y) : ReferenceEquals(x, y),
			obj => (obj is string) ? obj.GetHashCode() : RuntimeHelpers.GetHashCode(obj)));

		public ReflectObjectTraversal()
			: base(TraversalMode.VisitEnterLeave)
		{
			AddTraverser(typeof (object), new ReflectObjectTraverser());
			AddTraverser(typeof (ReflectObjectTraversalNode), new ReflectObjectTraversalNodeTraverser());
			AddTraverser(typeof (IEnumerable), new ReflectObjectTraversalEnumerableTraverser());
			AddTraverser(typeof (IEnumerable<System.Guid>), new ReflectObjectTraversalEnumerableTraverser<System.Guid>());
		}

		public override void PushObject(object theObject)
		{
			// Depth rises before the base push and falls after the base pop, so it counts the
			// objects currently on the stack.
			++Depth;
			base.PushObject(theObject);
		}

		public override void PopObject(object theObject)
		{
			base.PopObject(theObject);
			--Depth;
		}
	}


	internal class ReflectObjectVisitor<TNode> : IVisitor
	{
		private readonly System.Func<string, object, TNode> createNodeFunc;

		/// <summary>
		/// Starts at 0 and is used as the parent key for rows added before any node is entered.
		/// </summary>
		private uint currentNodeKey;
		private readonly Stack<uint> nodeKeyStack = new Stack<uint>();

		public readonly Tables.TableTree<uint> ReflectionTree = new Tables.TableTree<uint>(new Tables.KeyGenerators.AutoIncrementKeyGenerator(), typeof(TNode));

		public ReflectObjectVisitor(System.Func<string, object, TNode> createNodeFunc)
		{
			this.createNodeFunc = createNodeFunc;
		}

		#region IVisitor Members

		public TraversalControlCommand Visit(ITraversal traversal, object visitedObject)
		{
			// Every visited object is entered; this visitor never prunes.
			return TraversalControlCommand.Enter;
		}

		public bool Enter(ITraversal traversal, object enteredObject)
		{
			// The parent key is saved for every entered object, node or not, so each Leave pops
			// exactly one key.
			nodeKeyStack.Push(currentNodeKey);

			var node = enteredObject as ReflectObjectTraversalNode;
			if (node != null)
			{
				// Objects that are not nodes add no row, so their children attach to the nearest
				// node ancestor.
				currentNodeKey = ReflectionTree.AddNode(currentNodeKey, createNodeFunc(node.Name, node.Value));
			}

			return true;
		}

		public void Leave(ITraversal traversal, object leftObject)
		{
			currentNodeKey = nodeKeyStack.Pop();
		}

		#endregion
	}
}
