using System;


namespace ZALRIVO.Common.PropertyBags
{
    public class PropertyBagListModifiedEventArgs : EventArgs
    {
        /// <summary>
        /// Position in the list that was modified.
        /// </summary>
        public readonly uint Index;


        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyBagListModifiedEventArgs"/> class.
        /// </summary>
        public PropertyBagListModifiedEventArgs(uint index)
        {
            Index = index;
        }
    }
}
