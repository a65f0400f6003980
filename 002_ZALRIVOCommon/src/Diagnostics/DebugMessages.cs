/*
 * Provides debug-message hooks whose bodies are empty, so calls do nothing; because each method is
 * [Conditional("DEBUG")], builds without DEBUG also drop the calls and the evaluation of their
 * arguments.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace ZALRIVO.Common.Diagnostics
{
    public static class DebugMessages
    {
        #region Public Methods

        [Conditional("DEBUG")]
        public static void AddMessage(string typeId, string messageFormat, params object[] parameters)
        {
        }

        [Conditional("DEBUG")]
        public static void AddMessage(string typeId, IEnumerable<object> referenceObjects, string messageFormat, params object[] parameters)
        {
        }

        [Conditional("DEBUG")]
        public static void Clear()
        {
        }

        #endregion
    }
}
