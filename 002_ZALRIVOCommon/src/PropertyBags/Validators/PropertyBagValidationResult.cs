namespace ZALRIVO.Common.PropertyBags.Validators
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Represents the result of a failed attempt to assign a variable to a property bag.
    /// </summary>
    public class PropertyBagValidationResult
    {
        /// <summary>
        /// Generic property bag validation error.
        /// </summary>
        public const uint CUSTOM = 0;

        private readonly List<Tuple<string, PropertyValidationResult>> propertyValidationResults;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="message">A custom error message.</param>
        /// <param name="propertyValidationResults">Validation results for properties that failed to validate.</param>
        public PropertyBagValidationResult(string message, IEnumerable<Tuple<string, PropertyValidationResult>> propertyValidationResults)
        {
            ResultCode = CUSTOM;
            this.message = message;
            // The results are copied into a new list, so the caller's collection can change
            // afterwards without affecting this result.
            this.propertyValidationResults = new List<Tuple<string, PropertyValidationResult>>(propertyValidationResults);
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="resultCode">Error code.</param>
        /// <param name="propertyValidationResults">Validation results for properties that failed to validate.</param>
        public PropertyBagValidationResult(uint resultCode, IEnumerable<Tuple<string, PropertyValidationResult>> propertyValidationResults)
        {
            ResultCode = resultCode;
            message = null;
            this.propertyValidationResults = new List<Tuple<string, PropertyValidationResult>>(propertyValidationResults);
        }

        /// <summary>
        /// Error code.
        /// </summary>
        public uint ResultCode { get; private set; }

        private string message;

        /// <summary>
        /// Gets a human-readable error message (which may be a localized error message provided by a translation service).
        /// </summary>
        public string Message
        {
            // With no message set, the code is shown instead, for example "ResultCode=0".
            get { return message ?? string.Format("ResultCode={0}", ResultCode); }
            set { message = value; }
        }

        /// <summary>
        /// Property validation results.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Tuple<string, PropertyValidationResult>> EnumeratePropertyValidationResults()
        {
            // Results are yielded one by one so callers cannot cast back to the list and change
            // it.
            foreach (var propertyValidationResult in propertyValidationResults)
            {
                yield return propertyValidationResult;
            }
        }

        /// <summary>
        /// If there are any results, returns a new instance of this class with the custom error code.
        /// </summary>
        /// <param name="results"></param>
        /// <returns>If there are any results, returns a new instance, otherwise returns null.</returns>
        public static PropertyBagValidationResult Create(ICollection<Tuple<string, PropertyValidationResult>> results)
        {
            // The results argument must not be null; an empty collection yields null, which
            // callers read as success.
            return results.Count > 0 ? new PropertyBagValidationResult(CUSTOM, results) : null;
        }
    }
}
