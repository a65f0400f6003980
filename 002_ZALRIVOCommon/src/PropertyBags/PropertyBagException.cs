/*
 * Serializable exception type built from a message string alone.
 */
using System;


namespace ZALRIVO.Common.PropertyBags
{
    [Serializable]
    public class PropertyBagException : Exception
    {
        public PropertyBagException(string message) : base(message)
        {
        }
    }
}
