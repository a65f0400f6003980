namespace ZALRIVO.Common.Memory
{
    using System;
    using System.Collections.Generic;
    using ZALRIVO.Common.Comparers;

    /// <summary>
    /// Central type pool so that objects of the same type can be released and re-assigned as needed.
    /// Dependency free.
    /// </summary>
    public class ObjectPool
    {
        private readonly Dictionary<Type, Queue<object>> available = new Dictionary<Type, Queue<object>>();

        private readonly Dictionary<Type, HashSet<object>> retained = new Dictionary<Type, HashSet<object>>();

        /// <summary>
        /// Gets an object from the pool.
        /// </summary>
        /// <typeparam name="TObject">The object type.</typeparam>
        /// <returns>An object instance of the given type.</returns>
        public TObject Retain<TObject>() where TObject : new()
        {
            var type = typeof(TObject);
            // A single lock guards both dictionaries so that the available queue and the retained
            // set for a type change together.
            lock (available)
            {
                TObject instance;
                Queue<object> typedQueue;
                if (available.TryGetValue(type, out typedQueue))
                {
                    if (typedQueue.Count > 0)
                    {
                        instance = (TObject)typedQueue.Dequeue();
                    }
                    else
                    {
                        // An empty queue means every pooled instance is in use, so a new one is
                        // made.
                        instance = new TObject();
                    }
                }
                else
                {
                    // The queue is created on first use so that Release can always enqueue without
                    // checking.
                    available.Add(type, new Queue<object>());
                    instance = new TObject();
                }

                HashSet<object> typedSet;
                if (retained.TryGetValue(type, out typedSet))
                {
                    // Tracking retained instances lets Release reject objects that this pool never
                    // gave out.
                    typedSet.Add(instance);
                    return instance;
                }

                retained.Add(type, new HashSet<object>(ReferenceEqualityComparer<object>.Instance) { instance });
                return instance;
            }
        }

        /// <summary>
        /// Releases an object from this pool.
        /// </summary>
        /// <typeparam name="TObject">Object type.</typeparam>
        /// <param name="instance">Object instance to release.</param>
        public void Release<TObject>(TObject instance)
        {
            // The type comes from the generic argument, not the instance, so releasing through a
            // base type fails to find the set.
            var type = typeof(TObject);
            lock (available)
            {
                HashSet<object> typedSet;
                if (!retained.TryGetValue(type, out typedSet))
                {
                    throw new ArgumentException("No objects of this type are managed by this pool");
                }

                // A second release of the same instance throws here, so it can never be queued
                // twice.
                if (!typedSet.Remove(instance))
                {
                    throw new ArgumentException("The released object is either not retained, or not managed by this pool");
                }

                available[type].Enqueue(instance);
                return;
            }
        }

        /// <summary>
        /// Shared instance of this pool.
        /// </summary>
        public static readonly ObjectPool Instance = new ObjectPool();
    }
}
