/*
 * Walks an arbitrary object graph by reflection for diagnostic display, turning each container
 * into a lazy sequence of named child nodes. Each node pairs a name with a type and a value.
 * Children come from three sources, in this order: the items of an enumerable container, then
 * fields and properties, then parameterless methods that return enumerables. The traversal object
 * passed in supplies the binding flags, the depth limit check and a set of already visited
 * objects; this set stops a container from being expanded twice. Three traversers feed this logic:
 * one takes a raw object, one takes a node's value, and one lists enumerable items directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZALRIVO.Common.Traversal;
using ZALRIVO.Common.Ui.WindowsForms.Controls;

namespace ZALRIVO.Common.Ui.WindowsForms.Diagnostics
{
    /// <summary>
    /// One child in the displayed tree. Type is the declared type for fields, properties and method
    /// results, but the runtime type for enumerated items, where it is null for null items.
    /// </summary>
    internal class ReflectObjectTraversalNode
    {

        public readonly string Name;
        public readonly Type Type;
        public readonly object Value;

        public ReflectObjectTraversalNode(string name, Type type, object value)
        {
            this.Name = name;
            this.Type = type;
            this.Value = value;
        }

    }

    internal abstract class AbstractReflectObjectTraverser : ITraverser<IVisitor>
    {

        /// <summary>
        /// Strings and char arrays are enumerable, but listing them character by character would
        /// only add noise, so their items are not listed.
        /// </summary>
        private static readonly HashSet<Type> TypesForWhichEnumerationShouldBeSkipped = new HashSet<Type> { typeof(string), typeof(char[]) };
        /// <summary>
        /// Properties named here are never yielded, whatever type declares them.
        /// </summary>
        private static readonly HashSet<string> PropertiesToSkip = new HashSet<string> { "DeclaringMethod" };
        /// <summary>
        /// Methods with these names are never invoked, even when they pass the other method
        /// filters.
        /// </summary>
        private static readonly HashSet<string> MethodsToSkip = new HashSet<string> { "ToString", "Clone", "GetHashCode", "GetType" };
        /// <summary>
        /// Objects, fields, properties and method results of exactly these types are skipped. A
        /// container of one of these types yields no children at all.
        /// </summary>
        private static readonly HashSet<Type> TypesToSkip = new HashSet<Type> { typeof(Type), typeof(Assembly) };

        public abstract IEnumerable<object> TraverseObjects(ITraversal<IVisitor> traversal, IVisitor visitor, object container);

        /// <summary>
        /// Runs lazily as an iterator: the depth check, the visited-set insert and every reflective
        /// read happen only when the caller enumerates the result, not when this method is called.
        /// </summary>
        protected IEnumerable<object> TraverseObjectsInternal(ITraversal<IVisitor> traversal, IVisitor visitor, object container)
        {

            ReflectObjectTraversal reflectObjectTraversal = (ReflectObjectTraversal)traversal;
            BindingFlags bindingFlags = reflectObjectTraversal.BindingFlags;
            // Expansion stops when Depth is above 10 or the container is null. It also stops when
            // the container is already in TraversedObjects, so cycles and shared references are
            // expanded only once. In any of these cases the sequence is empty.
            if ((reflectObjectTraversal.Depth <= 10) && (container != null) && reflectObjectTraversal.TraversedObjects.Add(container))
            {

                // Public and non-public members are read in separate passes so that all public
                // members come first. For example, Public|NonPublic|Instance becomes the passes
                // Public|Instance, then NonPublic|Instance. If neither accessibility flag is set,
                // the list is empty and only enumerated items are yielded.
                List<BindingFlags> bindingFlagsList = new List<BindingFlags>();
                if (bindingFlags.HasFlag(BindingFlags.Public))
                    bindingFlagsList.Add(BindingFlags.Public);
                if (bindingFlags.HasFlag(BindingFlags.NonPublic))
                    bindingFlagsList.Add(BindingFlags.NonPublic);
                // Strips both accessibility bits so that each pass adds back exactly one of them.
                bindingFlags = bindingFlags & (~BindingFlags.Public) & (~BindingFlags.NonPublic);

                Type containerType = container.GetType();
                if (!TypesToSkip.Contains(containerType))
                {

                    #region enumeration

                    // Items are listed before any members, and are named by position: "[0]", "[1]"
                    // and so on. Null items are still yielded.
                    if ((typeof(System.Collections.IEnumerable).IsAssignableFrom(containerType)) && (!TypesForWhichEnumerationShouldBeSkipped.Contains(containerType)))
                    {
                        System.Collections.IEnumerable containerAsIEnumerable = container as System.Collections.IEnumerable;
                        if (containerAsIEnumerable != null)
                        {
                            int counter = 0;
                            foreach (object value in containerAsIEnumerable)
                            {
                                Type valueType = (value != null ? value.GetType() : null);
                                yield return new ReflectObjectTraversalNode(string.Format("[{0}]", counter), valueType, value);
                                ++counter;
                            }
                        }
                    }

                    #endregion

                    #region fields and properties

                    foreach (BindingFlags flags in bindingFlagsList)
                    {

                        BindingFlags bindingFlagsWithAccessibility = flags | bindingFlags;

                        FieldInfo[] fieldInfos = containerType.GetFields(bindingFlagsWithAccessibility);
                        for (int fieldInfoCounter = 0; (fieldInfoCounter < fieldInfos.Length); ++fieldInfoCounter)
                        {
                            FieldInfo fieldInfo = fieldInfos[fieldInfoCounter];
                            // Only the declared field type is checked here, so a field declared as
                            // object that holds a Type is still yielded.
                            if (!TypesToSkip.Contains(fieldInfo.FieldType))
                            {
                                object value = null;
                                // A field that cannot be read is still yielded, with a null value,
                                // so that it stays visible in the tree.
                                try
                                {
                                    value = fieldInfo.GetValue(container);
                                }
                                catch (Exception)
                                {
                                    // do nothing...
                                }
                                yield return new ReflectObjectTraversalNode(fieldInfo.Name, fieldInfo.FieldType, value);
                            }
                        }

                        PropertyInfo[] propertyInfos = containerType.GetProperties(bindingFlagsWithAccessibility);
                        for (int propertyInfoCounter = 0; (propertyInfoCounter < propertyInfos.Length); ++propertyInfoCounter)
                        {
                            PropertyInfo propertyInfo = propertyInfos[propertyInfoCounter];
                            if ((!PropertiesToSkip.Contains(propertyInfo.Name)) && (!TypesToSkip.Contains(propertyInfo.PropertyType)))
                            {
                                object value = null;
                                try
                                {
                                    // Indexers and write-only properties are yielded with a null
                                    // value, because they have no single value to read.
                                    if (propertyInfo.CanRead && propertyInfo.GetIndexParameters().Length == 0)
                                        value = propertyInfo.GetValue(container, null);
                                }
                                catch (Exception)
                                {
                                    // do nothing...
                                }
                                yield return new ReflectObjectTraversalNode(propertyInfo.Name, propertyInfo.PropertyType, value);
                            }
                        }

                        #endregion

                        #region methods

                        MethodInfo[] methodInfos = containerType.GetMethods(bindingFlagsWithAccessibility);
                        for (int methodInfoCounter = 0; (methodInfoCounter < methodInfos.Length); ++methodInfoCounter)
                        {
                            MethodInfo methodInfo = methodInfos[methodInfoCounter];
                            // Only parameterless methods whose return type is assignable to
                            // IEnumerable qualify. Invoking them runs their code, so any side
                            // effects happen during traversal.
                            if ((!MethodsToSkip.Contains(methodInfo.Name)) && !TypesToSkip.Contains(methodInfo.ReturnType) && (typeof(System.Collections.IEnumerable).IsAssignableFrom(methodInfo.ReturnType)) && (methodInfo.GetParameters().Length == 0))
                            {
                                // As with fields and properties, a method that cannot be called is
                                // still yielded, with a null value.
                                System.Collections.IEnumerable value = null;
                                try
                                {
                                    value = (System.Collections.IEnumerable)methodInfo.Invoke(container, new object[0]);
                                }
                                catch (Exception)
                                {
                                    // do nothing...
                                }
                                // Method nodes get "()" after their name, so a method Items shows
                                // as "Items()". This keeps them apart from a property with the
                                // same name.
                                yield return new ReflectObjectTraversalNode(string.Format("{0}()", methodInfo.Name), methodInfo.ReturnType, value);
                            }
                        }

                        #endregion

                    }

                }

            }
        }

    }

    /// <summary>
    /// Expands the object it is given directly; it is used for the root of a traversal.
    /// </summary>
    internal class ReflectObjectTraverser : AbstractReflectObjectTraverser
    {

        #region AbstractReflectObjectTraverser Members

        public override IEnumerable<object> TraverseObjects(ITraversal<IVisitor> traversal, IVisitor visitor, object container)
        {
            return TraverseObjectsInternal(traversal, visitor, container);
        }

        #endregion

    }

    /// <summary>
    /// Expands the Value wrapped in a node, so that nodes yielded earlier can be opened in turn. A
    /// container that is not a ReflectObjectTraversalNode throws InvalidCastException.
    /// </summary>
    internal class ReflectObjectTraversalNodeTraverser : AbstractReflectObjectTraverser
    {

        #region AbstractReflectObjectTraverser Members

        public override IEnumerable<object> TraverseObjects(ITraversal<IVisitor> traversal, IVisitor visitor, object container)
        {
            ReflectObjectTraversalNode node = (ReflectObjectTraversalNode)container;
            return TraverseObjectsInternal(traversal, visitor, node.Value);
        }

        #endregion

    }

    /// <summary>
    /// Lists only the items of an enumerable container. It has no depth limit, no visited set and
    /// no member reflection.
    /// </summary>
    internal class ReflectObjectTraversalEnumerableTraverser : ITraverser<IVisitor>
    {

        #region ITraverser Members

        public IEnumerable<object> TraverseObjects(ITraversal<IVisitor> traversal, IVisitor visitor, object container)
        {
            uint counter = 0;
            foreach (object value in (System.Collections.IEnumerable)container)
            {
                // Null items are skipped, but the counter still advances, so names keep the
                // original positions. For example, [a, null, b] yields "[0]" and "[2]".
                if (value != null)
                    yield return new ReflectObjectTraversalNode(string.Format("[{0}]", counter), value.GetType(), value);
                ++counter;
            }
        }

        #endregion

    }

}
