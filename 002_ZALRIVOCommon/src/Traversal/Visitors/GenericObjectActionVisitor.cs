using System;

namespace ZALRIVO.Common.Traversal.Visitors
{
    /// <summary>
    /// Invokes the given action for every object of the given generic type.
    /// The class can be used to implement behaviors that do not have to deal with the type of the given object because it is implicit.
    /// If the behavior has to deal with the explicit or implicit type it can be implmented using a generic lambda expression.
    /// </summary>
    public class GenericObjectActionVisitor<TObject> : ITypeVisitor
    {
        private readonly Action<ITraversal, TObject> action;

        public GenericObjectActionVisitor(Action<ITraversal, TObject> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            this.action = action;
        }

        /// <summary>
        /// Objects that are not TObject are ignored. A null object never matches, so the action is
        /// not called for it.
        /// </summary>
        public void Visit(ITraversal traversal, object visitedObject)
        {
            if (visitedObject is TObject)
            {
                action(traversal, (TObject)visitedObject);
            }
        }
    }
}
