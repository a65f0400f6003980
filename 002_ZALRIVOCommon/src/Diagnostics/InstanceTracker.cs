/*
 * Counts live instances per runtime type in DEBUG builds: OnCreated and OnDestroyed raise and
 * lower a per-type count held in one shared dictionary, which also serves as the lock object for
 * the other state. For types registered with EnableCallStackTracking, OnCreated also stores each
 * new instance's creation stack trace until OnDestroyed removes it. Between BeginIgnore and
 * EndIgnore, new instances are remembered instead of counted, and OnDestroyed skips them so the
 * counts stay balanced. The [Conditional("DEBUG")] methods vanish from call sites in other builds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ZALRIVO.Common.Comparers;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Logging;

namespace ZALRIVO.Common.Diagnostics
{
    public static class InstanceTracker
    {
        #region Fields

        /// <summary>
        /// Created before first use, so the lock statements always have a monitor.
        /// </summary>
        private static Dictionary<Type, uint> numberOfInstancesPerType = new Dictionary<Type, uint>();

        /// <summary>
        /// Types registered by EnableCallStackTracking; OnCreated checks each type yielded by
        /// EnumerateTypePathTopToBottom for an instance's runtime type against this set.
        /// </summary>
        private static readonly HashSet<Type> callStackTrackingInstanceTypes = new HashSet<Type>();
        /// <summary>
        /// Creation stack traces keyed first by runtime type, then by instance; a type's inner
        /// dictionary is dropped once its last traced instance is destroyed.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<object, string>> callStacksByType = new Dictionary<Type, Dictionary<object, string>>();
        /// <summary>
        /// Instances created while ignoring is active; reference equality keeps objects that
        /// override Equals or GetHashCode from colliding or being matched by value.
        /// </summary>
        private static readonly HashSet<object> ignoredInstances = new HashSet<object>(ReferenceEqualityComparer<object>.Instance);

        /// <summary>
        /// Nesting depth of BeginIgnore calls; any value above zero makes OnCreated skip counting,
        /// so nested pairs stop ignoring only at the outermost EndIgnore.
        /// </summary>
        private static uint ignoreDepth;

        /// <summary>
        /// Not conditional, so registrations happen in every build, but only the DEBUG-only
        /// OnCreated reads them.
        /// </summary>
        public static void EnableCallStackTracking(Type type)
        {
            lock (numberOfInstancesPerType)
            {
                callStackTrackingInstanceTypes.Add(type);
            }
        }

        public static void DisableCallStackTracking(Type type)
        {
            lock (numberOfInstancesPerType)
            {
                callStackTrackingInstanceTypes.Remove(type);
            }
        }
        #endregion

        #region Private Methods

        [Conditional("DEBUG")]
        private static void Initialize()
        {
            numberOfInstancesPerType = new Dictionary<Type, uint>();

            AppDomain.CurrentDomain.ProcessExit += CurrentDomainOnProcessExit;
        }

        private static void CurrentDomainOnProcessExit(object sender, EventArgs eventArgs)
        {
            AppDomain.CurrentDomain.ProcessExit -= CurrentDomainOnProcessExit;
            Logger.RemoveAllLoggers();
        }

        [Conditional("DEBUG")]
        public static void OnCreated(object instance)
        {
            // Ignored instances are only recorded, not counted or traced, so OnDestroyed can
            // recognise them and skip the decrement.
            if (ignoreDepth > 0)
            {
                ignoredInstances.Add(instance);
                return;
            }

            var instanceType = instance.GetType();
            lock (numberOfInstancesPerType)
            {
                if (callStackTrackingInstanceTypes.Count > 0)
                {
                    // The walk stops at the first registered type, and the trace is filed under
                    // the instance's own runtime type rather than under the registered type that
                    // matched.
                    foreach (var type in instanceType.EnumerateTypePathTopToBottom())
                    {
                        if (callStackTrackingInstanceTypes.Contains(type))
                        {
                            Dictionary<object, string> values;
                            if (!callStacksByType.TryGetValue(instanceType, out values))
                            {
                                values = new Dictionary<object, string>(ReferenceEqualityComparer<object>.Instance);
                                callStacksByType.Add(instanceType, values);
                            }

                            var stackTrace = Environment.StackTrace;
                            // Dictionary.Add throws ArgumentException if the same instance is
                            // reported created twice while its trace is still held.
                            values.Add(instance, stackTrace);
                            break;
                        }
                    }
                }

                uint numberOfInstances;
                // The first OnCreated for a type adds the entry with 1; three calls for one type
                // leave a count of 3.
                if (numberOfInstancesPerType.TryGetValue(instanceType, out numberOfInstances))
                {
                    numberOfInstancesPerType[instanceType] = numberOfInstances + 1;
                }
                else
                {
                    numberOfInstancesPerType.Add(instanceType, 1);
                }
            }
        }

        [Conditional("DEBUG")]
        public static void OnDestroyed(object instance)
        {
            // An instance created while ignoring was never counted, so it is dropped from the
            // ignored set and nothing is decremented.
            if (ignoredInstances.Remove(instance))
            {
                return;
            }

            var instanceType = instance.GetType();
            lock (numberOfInstancesPerType)
            {
                Dictionary<object, string> values;
                if (callStacksByType.TryGetValue(instanceType, out values))
                {
                    // Only instances with a stored trace are removed, and the inner dictionary
                    // goes when it empties, so callStacksByType holds only types with live traced
                    // instances.
                    if (values.ContainsKey(instance))
                    {
                        values.Remove(instance);
                        if (values.Count == 0)
                        {
                            callStacksByType.Remove(instanceType);
                        }
                    }
                }

                uint numberOfInstances;
                // A type with no count is left alone; at a count of 1 the entry is removed rather
                // than stored as 0, so the dictionary lists only types with live instances.
                // Example: 2 becomes 1, then the entry is removed.
                if (numberOfInstancesPerType.TryGetValue(instanceType, out numberOfInstances))
                {
                    if (numberOfInstances == 1)
                    {
                        numberOfInstancesPerType.Remove(instanceType);
                    }
                    else
                    {
                        numberOfInstancesPerType[instanceType] = numberOfInstances - 1;
                    }
                }
            }
        }

        private static string GetDisplayName(Type type)
        {
            // Builds the name recursively: for Dictionary<string, List<int>> it returns
            // "Dictionary`2<String,List`1<Int32>>", since Type.Name keeps the arity suffix.
            if (type.IsGenericType)
            {
                var genericTypeArguments = type.GetGenericArguments();
                var argumentNames = string.Join(",", genericTypeArguments.Select(GetDisplayName));
                return string.Format("{0}<{1}>", type.Name, argumentNames);
            }
            return type.Name;
        }

        [Conditional("DEBUG")]
        public static void Report()
        {
            lock (numberOfInstancesPerType)
            {
                foreach (var kp in new Dictionary<Type, uint>(numberOfInstancesPerType))
                {
                    Dictionary<object, string> values;
                    if (callStacksByType.TryGetValue(kp.Key, out values))
                    {
                        uint count = 0;
                        foreach (var vkp in values)
                        {
                            count++;
                        }
                    }
                }
            }
        }

        [Conditional("DEBUG")]
        public static void BeginIgnore()
        {
            lock (numberOfInstancesPerType)
            {
                // Changed under the shared lock so concurrent Begin and End calls on different
                // threads do not lose updates.
                ignoreDepth++;
            }
        }

        [Conditional("DEBUG")]
        public static void EndIgnore()
        {
            lock (numberOfInstancesPerType)
            {
                ignoreDepth--;
            }
        }

        #endregion
    }
}
