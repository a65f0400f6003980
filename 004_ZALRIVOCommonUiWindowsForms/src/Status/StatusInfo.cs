/*
 * Holds a status message and its type, plus a null-aware equality check used to decide whether the
 * displayed status changed.
 */
using System;

namespace ZALRIVO.Common.Ui.WindowsForms.Status
{
    public class StatusInfo
    {
        public StatusType Type { get; set; }

        public String Message { get; set; }

        /// <summary>
        /// Two nulls are equal and null never equals an instance. Messages compare
        /// case-insensitively, so "Saved" and "SAVED" of one type are equal.
        /// </summary>
        public static bool Equals(StatusInfo info1, StatusInfo info2)
        {
            if(info1 != null)
            {
                return info2 != null
                    && info1.Type == info2.Type
                    && String.Equals(info1.Message, info2.Message, StringComparison.InvariantCultureIgnoreCase);
            }

            return info2 == null;
        }
    }
}
