/*
 * Walks an object graph recursively, using per-type handlers from GetObjectHandlers: traversers
 * yield sub-objects, type visitors observe an object, and modifiers run after its subtree. Without
 * an IVisitor, TraverseInternal runs type visitors, pushes, recurses, pops and then modifies. With
 * an IVisitor, TraversalMode picks where the visitor's Visit falls relative to its Enter and
 * Leave, and the command Visit returns can skip type visitors, skip descent or abort the walk.
 * PushObject and PopObject bracket the sub-objects of every entered object. The Single methods
 * expose each step so a caller can drive one level by hand.
 */
using System.Collections.Generic;
using ZALRIVO.Common.Logging;

namespace ZALRIVO.Common.Traversal
{
    public class Traversal : AbstractTraversal<ITraverser<IVisitor>, ITypeVisitor, IModifier>, ITraversal
    {
        public TraversalMode TraversalMode { get; set; }

        /// <summary>
        /// The mode is read on every visitor-based call, so changing it affects later traversals
        /// only.
        /// </summary>
        public Traversal(TraversalMode traversalMode = TraversalMode.VisitEnterLeave)
        {
            TraversalMode = traversalMode;
        }

        /// <summary>
        /// Objects whose type has no handlers are skipped together with their whole subtree; type
        /// visitors run before the push and modifiers after the pop, so modifiers see the object
        /// only after all its descendants were handled.
        /// </summary>
        private void TraverseInternal(object theObject)
        {
            List<ITraverser<IVisitor>> traversers;
            List<ITypeVisitor> typeVisitors;
            HashSet<IModifier> modifiers;

            if (GetObjectHandlers(theObject.GetType(), out traversers, out typeVisitors, out modifiers))
            {
                foreach (var typeVisitor in typeVisitors)
                {
                    typeVisitor.Visit(this, theObject);
                }

                PushObject(theObject);

                foreach (var traverser in traversers)
                {
                    // No visitor exists on this path, so traversers receive null.
                    foreach (var subObject in traverser.TraverseObjects(this, null, theObject))
                    {
                        TraverseInternal(subObject);
                    }
                }

                PopObject(theObject);

                foreach (var modifier in modifiers)
                {
                    modifier.Modify(this, theObject);
                }
            }
        }

        /// <summary>
        /// Visit comes first and its command decides whether type visitors run and whether the
        /// object is entered. The result is Abort only when an abort happened somewhere below;
        /// otherwise Skip is returned whatever Visit said, so a parent only reacts to Abort.
        /// </summary>
        private TraversalControlCommand TraverseInternalVisitEnterLeave(object theObject, IVisitor visitor)
        {
            List<ITraverser<IVisitor>> traversers;
            List<ITypeVisitor> typeVisitors;
            HashSet<IModifier> modifiers;

            if (GetObjectHandlers(theObject.GetType(), out traversers, out typeVisitors, out modifiers))
            {
                var command = visitor.Visit(this, theObject);
                // Only a command exactly equal to Abort stops here; any other command falls
                // through to the flag checks below.
                if (command == TraversalControlCommand.Abort)
                {
                    return TraversalControlCommand.Abort;
                }

                // Do we have to run the type visitors?
                if (command.HasFlag(TraversalControlCommand.Visit))
                {
                    foreach (var typeVisitor in typeVisitors)
                    {
                        typeVisitor.Visit(this, theObject);
                    }
                }

                // Do we have to enter sub objects?
                if (command.HasFlag(TraversalControlCommand.Enter) && visitor.Enter(this, theObject))
                {
                    PushObject(theObject);

                    foreach (var traverser in traversers)
                    {
                        foreach (var subObject in traverser.TraverseObjects(this, visitor, theObject))
                        {
                            // On abort this returns before Leave, PopObject and the modifiers of
                            // this object and of every enclosing object.
                            if (TraverseInternalVisitEnterLeave(subObject, visitor).HasFlag(TraversalControlCommand.Abort))
                            {
                                return TraversalControlCommand.Abort;
                            }
                        }
                    }    

                    visitor.Leave(this, theObject);
                    PopObject(theObject);
                }

                // Modifiers run even when the object was not entered or its type visitors were
                // skipped.
                foreach (var modifier in modifiers)
                {
                    modifier.Modify(this, theObject);
                }
            }

            return TraversalControlCommand.Skip;
        }

        /// <summary>
        /// The visitor's Enter decides first and the object is pushed before Visit, so an object
        /// that is not entered is never visited and only its modifiers run. An Abort from Visit
        /// returns after the push with no matching pop or Leave.
        /// </summary>
        private TraversalControlCommand TraverseInternalEnterVisitLeave(object theObject, IVisitor visitor)
        {
            List<ITraverser<IVisitor>> traversers;
            List<ITypeVisitor> typeVisitors;
            HashSet<IModifier> modifiers;

            if (GetObjectHandlers(theObject.GetType(), out traversers, out typeVisitors, out modifiers))
            {
                if (visitor.Enter(this, theObject))
                {
                    PushObject(theObject);

                    var command = visitor.Visit(this, theObject);
                    if (command == TraversalControlCommand.Abort)
                    {
                        return TraversalControlCommand.Abort;
                    }

                    // Do we have to run the type visitors?
                    if (command.HasFlag(TraversalControlCommand.Visit))
                    {
                        foreach (var typeVisitor in typeVisitors)
                        {
                            typeVisitor.Visit(this, theObject);
                        }
                    }

                    // Do we have to enter sub objects?
                    if (command.HasFlag(TraversalControlCommand.Enter))
                    {
                        // Here the Enter flag only controls descent; Leave and the pop below run
                        // either way.
                        foreach (var traverser in traversers)
                        {
                            foreach (var subObject in traverser.TraverseObjects(this, visitor, theObject))
                            {
                                if (TraverseInternalEnterVisitLeave(subObject, visitor).HasFlag(TraversalControlCommand.Abort))
                                {
                                    return TraversalControlCommand.Abort;
                                }
                            }
                        }
                    }

                    visitor.Leave(this, theObject);
                    PopObject(theObject);
                }

                foreach (var modifier in modifiers)
                {
                    modifier.Modify(this, theObject);
                }
            }

            return TraversalControlCommand.Skip;
        }

        /// <summary>
        /// Sub-objects are finished before the parent is visited. For A with one child B the order
        /// is Enter A, push A, Enter B, push B, Leave B, pop B, Visit B, type visitors and
        /// modifiers of B, Leave A, pop A, Visit A, then type visitors and modifiers of A. Visit
        /// runs even when Enter returned false, and the Enter flag of its command has no effect.
        /// </summary>
        private TraversalControlCommand TraverseInternalEnterLeaveVisit(object theObject, IVisitor visitor)
        {
            List<ITraverser<IVisitor>> traversers;
            List<ITypeVisitor> typeVisitors;
            HashSet<IModifier> modifiers;

            if (GetObjectHandlers(theObject.GetType(), out traversers, out typeVisitors, out modifiers))
            {
                if (visitor.Enter(this, theObject))
                {
                    PushObject(theObject);

                    foreach (var traverser in traversers)
                    {
                        foreach (var subObject in traverser.TraverseObjects(this, visitor, theObject))
                        {
                            if (TraverseInternalEnterLeaveVisit(subObject, visitor).HasFlag(TraversalControlCommand.Abort))
                            {
                                return TraversalControlCommand.Abort;
                            }
                        }
                    }

                    visitor.Leave(this, theObject);
                    PopObject(theObject);
                }

                var command = visitor.Visit(this, theObject);
                if (command == TraversalControlCommand.Abort)
                {
                    return TraversalControlCommand.Abort;
                }
                
                // Do we have to run the type visitors?
                if (command.HasFlag(TraversalControlCommand.Visit))
                {
                    foreach (var typeVisitor in typeVisitors)
                    {
                        typeVisitor.Visit(this, theObject);
                    }
                }

                foreach (var modifier in modifiers)
                {
                    modifier.Modify(this, theObject);
                }
            }

            return TraversalControlCommand.Skip;
        }

        /// <summary>
        /// The root is pushed and popped but gets no type visitors or modifiers; each sub-object
        /// gets the full TraverseInternal.
        /// </summary>
        private void TraverseSubObjectsInternal(object theObject)
        {
            List<ITraverser<IVisitor>> traversers;
            List<ITypeVisitor> typeVisitors;
            HashSet<IModifier> modifiers;

            // Get the traversers and visitors for the given type
            if (GetObjectHandlers(theObject.GetType(), out traversers, out typeVisitors, out modifiers))
            {
                PushObject(theObject);

                foreach (var traverser in traversers)
                {
                    foreach (var subObject in traverser.TraverseObjects(this, null, theObject))
                    {
                        TraverseInternal(subObject);
                    }
                }

                PopObject(theObject);
            }
        }

        /// <summary>
        /// The root itself gets no Enter, push, Leave or pop here, and the first Abort from a
        /// sub-object stops the remaining siblings.
        /// </summary>
        private void TraverseSubObjectsInternalVisitEnterLeave2(object theObject, IVisitor visitor)
        {
            List<ITraverser<IVisitor>> traversers;
            List<ITypeVisitor> typeVisitors;
            HashSet<IModifier> modifiers;

            // Get the traversers and visitors for the given type
            if (GetObjectHandlers(theObject.GetType(), out traversers, out typeVisitors, out modifiers))
            {
                foreach (var traverser in traversers)
                {
                    foreach (var subObject in traverser.TraverseObjects(this, visitor, theObject))
                    {
                        if (TraverseInternalVisitEnterLeave(subObject, visitor).HasFlag(TraversalControlCommand.Abort))
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The root is entered and left but not visited. Each sub-object's result is discarded, so
        /// an Abort ends only that sub-object's subtree and its siblings are still walked.
        /// </summary>
        private void TraverseSubObjectsInternalVisitEnterLeave(object theObject, IVisitor visitor)
        {
            List<ITraverser<IVisitor>> traversers;
            List<ITypeVisitor> typeVisitors;
            HashSet<IModifier> modifiers;

            // Get the traversers and visitors for the given type
            if (GetObjectHandlers(theObject.GetType(), out traversers, out typeVisitors, out modifiers))
            {
                if (visitor.Enter(this, theObject))
                {
                    PushObject(theObject);

                    foreach (var traverser in traversers)
                    {
                        foreach (var subObject in traverser.TraverseObjects(this, visitor, theObject))
                        {
                            TraverseInternalVisitEnterLeave(subObject, visitor);
                        }
                    }

                    visitor.Leave(this, theObject);
                    PopObject(theObject);
                }
            }
        }
        
        /// <summary>
        /// Same shape as the VisitEnterLeave variant, with sub-objects walked in EnterVisitLeave
        /// order and their Abort results discarded.
        /// </summary>
        private void TraverseSubObjectsInternalEnterVisitLeave(object theObject, IVisitor visitor)
        {
            List<ITraverser<IVisitor>> traversers;
            List<ITypeVisitor> typeVisitors;
            HashSet<IModifier> modifiers;

            // Get the traversers and visitors for the given type
            if (GetObjectHandlers(theObject.GetType(), out traversers, out typeVisitors, out modifiers))
            {
                if (visitor.Enter(this, theObject))
                {
                    PushObject(theObject);

                    foreach (var traverser in traversers)
                    {
                        foreach (var subObject in traverser.TraverseObjects(this, visitor, theObject))
                        {
                            TraverseInternalEnterVisitLeave(subObject, visitor);
                        }
                    }

                    visitor.Leave(this, theObject);
                    PopObject(theObject);
                }
            }
        }

        private void TraverseSubObjectsInternalEnterLeaveVisit(object theObject, IVisitor visitor)
        {
            List<ITraverser<IVisitor>> traversers;
            List<ITypeVisitor> typeVisitors;
            HashSet<IModifier> modifiers;

            // Get the traversers and visitors for the given type
            if (GetObjectHandlers(theObject.GetType(), out traversers, out typeVisitors, out modifiers))
            {
                if (visitor.Enter(this, theObject))
                {
                    PushObject(theObject);

                    foreach (var traverser in traversers)
                    {
                        foreach (var subObject in traverser.TraverseObjects(this, visitor, theObject))
                        {
                            TraverseInternalEnterLeaveVisit(subObject, visitor);
                        }
                    }

                    visitor.Leave(this, theObject);
                    PopObject(theObject);
                }
            }
        }

        /// <summary>
        /// TraversalMode is not consulted without a visitor.
        /// </summary>
        public virtual void Traverse(object theObject)
        {
            TraverseInternal(theObject);
        }

        public virtual void TraverseSubObjects(object theObject)
        {
            TraverseSubObjectsInternal(theObject);
        }

        public virtual void Traverse(object theObject, IVisitor visitor)
        {
            // A mode outside these three cases does nothing, and the recursive result, including
            // Abort, is discarded.
            switch (TraversalMode)
            {
                case TraversalMode.VisitEnterLeave:
                    TraverseInternalVisitEnterLeave(theObject, visitor);
                    break;

                case TraversalMode.EnterVisitLeave:
                    TraverseInternalEnterVisitLeave(theObject, visitor);
                    break;

                case TraversalMode.EnterLeaveVisit:
                    TraverseInternalEnterLeaveVisit(theObject, visitor);
                    break;
            }
        }

        public virtual void TraverseSubObjects(object theObject, IVisitor visitor)
        {
            switch (TraversalMode)
            {
                case TraversalMode.VisitEnterLeave:
                    TraverseSubObjectsInternalVisitEnterLeave(theObject, visitor);
                    break;

                case TraversalMode.EnterVisitLeave:
                    TraverseSubObjectsInternalEnterVisitLeave(theObject, visitor);
                    break;

                case TraversalMode.EnterLeaveVisit:
                    TraverseSubObjectsInternalEnterLeaveVisit(theObject, visitor);
                    break;
            }
        }

        /// <summary>
        /// This differs from TraverseSubObjects only for VisitEnterLeave, where the root is not
        /// entered or pushed and an Abort stops the remaining sub-objects.
        /// </summary>
        public virtual void TraverseSubObjects2(object theObject, IVisitor visitor)
        {
            switch (TraversalMode)
            {
                case TraversalMode.VisitEnterLeave:
                    TraverseSubObjectsInternalVisitEnterLeave2(theObject, visitor);
                    break;

                case TraversalMode.EnterVisitLeave:
                    TraverseSubObjectsInternalEnterVisitLeave(theObject, visitor);
                    break;

                case TraversalMode.EnterLeaveVisit:
                    TraverseSubObjectsInternalEnterLeaveVisit(theObject, visitor);
                    break;
            }
        }


        /// <summary>
        /// Runs only the visit step for one object. With a null visitor the command stays
        /// VisitAndEnter, and that value decides whether type visitors run and is what gets
        /// returned.
        /// </summary>
        public TraversalControlCommand VisitSingle(object theObject, IVisitor visitor)
        {
            var command = TraversalControlCommand.VisitAndEnter;

            List<ITraverser<IVisitor>> traversers;
            List<ITypeVisitor> typeVisitors;
            HashSet<IModifier> modifiers;

            if (GetObjectHandlers(theObject.GetType(), out traversers, out typeVisitors, out modifiers))
            {
                if (visitor != null)
                {
                    command = visitor.Visit(this, theObject);
                }

                if (command.HasFlag(TraversalControlCommand.Visit))
                {
                    foreach (var typeVisitor in typeVisitors)
                    {
                        typeVisitor.Visit(this, theObject);
                    }
                }
            }
            else if(visitor != null)
            {
                command = visitor.Visit(this, theObject);
            }

            return command;
        }
        
        /// <summary>
        /// Pushes only when there is no visitor or its Enter accepts; a true result should later be
        /// paired with LeaveSingle so pushes and pops balance.
        /// </summary>
        public bool EnterSingle(object theObject, IVisitor visitor)
        {
            if (visitor != null)
            {
                if (!visitor.Enter(this, theObject))
                {
                    return false;
                }
            }

            PushObject(theObject);
            return true;
        }

        /// <summary>
        /// Walks only the sub-objects, without pushing the object itself. With a visitor, the
        /// VisitEnterLeave order is always used regardless of TraversalMode and abort results are
        /// ignored; without one each sub-object gets TraverseInternal.
        /// </summary>
        public void TraverseSingle(object theObject, IVisitor visitor)
        {
            List<ITraverser<IVisitor>> traversers;
            List<ITypeVisitor> typeVisitors;
            HashSet<IModifier> modifiers;

            if (GetObjectHandlers(theObject.GetType(), out traversers, out typeVisitors, out modifiers))
            {
                if (visitor != null)
                {
                    foreach (var traverser in traversers)
                    {
                        foreach (var subObject in traverser.TraverseObjects(this, visitor, theObject))
                        {
                            TraverseInternalVisitEnterLeave(subObject, visitor);
                        }
                    }
                }
                else
                {
                    foreach (var traverser in traversers)
                    {
                        foreach (var subObject in traverser.TraverseObjects(this, null, theObject))
                        {
                            TraverseInternal(subObject);
                        }
                    }
                }
            }
        }
        
        public void LeaveSingle(object theObject, IVisitor visitor)
        {
            // Unlike the recursive paths, the pop happens before the visitor's Leave. VisitSingle,
            // EnterSingle, TraverseSingle and LeaveSingle called in turn otherwise follow the
            // VisitEnterLeave order for one object.
            PopObject(theObject);

            if (visitor != null)
            {
                visitor.Leave(this, theObject);
            }

            List<ITraverser<IVisitor>> traversers;
            List<ITypeVisitor> typeVisitors;
            HashSet<IModifier> modifiers;

            if (GetObjectHandlers(theObject.GetType(), out traversers, out typeVisitors, out modifiers))
            {
                foreach (var modifier in modifiers)
                {
                    modifier.Modify(this, theObject);
                }
            }
        }

        /// <summary>
        /// Empty hook for subclasses; it is called after an object is entered, before its
        /// sub-objects are walked.
        /// </summary>
        public virtual void PushObject(object theObject)
        {
        }

        /// <summary>
        /// Empty hook for subclasses, matching PushObject once an entered object's sub-objects are
        /// done.
        /// </summary>
        public virtual void PopObject(object theObject)
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
