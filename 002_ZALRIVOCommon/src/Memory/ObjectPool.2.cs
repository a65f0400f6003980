namespace ZALRIVO.Common.Memory
{
    using System;
    using System.Collections.Concurrent;

    /// <summary>
    /// A free list management scheme for a specific object type.
    /// </summary>
    /// <typeparam name="TObject">Type of managed objects.</typeparam>
    /// <remarks>
    /// Reference: http://en.wikipedia.org/wiki/Free_list
    /// </remarks>
    public class ObjectPool<TObject>
    {
        private readonly ConcurrentBag<TObject> objects;

        private readonly Func<TObject> createObjectFunction;

        /// <summary>
        /// Creates a new instance of this object pool.
        /// </summary>
        /// <param name="createObjectFunction">Function to invoke to create new objects.</param>
        public ObjectPool(Func<TObject> createObjectFunction)
        {
            if (createObjectFunction == null)
            {
                throw new ArgumentNullException("createObjectFunction");
            }

            objects = new ConcurrentBag<TObject>();
            this.createObjectFunction = createObjectFunction;
        }

        /// <summary>
        /// Gets an object from this pool.
        /// </summary>
        /// <returns></returns>
        public TObject GetObject()
        {
            TObject obj;
            // An empty bag falls back to the factory, so GetObject always returns an object;
            // nothing tracks what was handed out.
            return objects.TryTake(out obj) ? obj : createObjectFunction();
        }

        /// <summary>
        /// Releases an object back to the pool.
        /// </summary>
        /// <param name="item">Object to release.</param>
        public void PutObject(TObject item)
        {
            // Nothing is checked here, so putting the same item twice makes the pool hand it out
            // twice.
            objects.Add(item);
        }
    }
}
