namespace ZALRIVO.Common.PropertyBags.Validators
{
    /// <summary>
    /// Represents the result of a failed attempt to assign a variable to a property bag.
    /// </summary>
    public class PropertyValidationResult
    {
        /// <summary>
        /// Generic property bag validation error.
        /// </summary>
        public const uint CUSTOM = 0;

        /// <summary>
        /// A property bag hierarchical path was invalid (e.g. missing level).
        /// </summary>
        public const uint INVALID_PROPERTY_PATH = 1;

        /// <summary>
        /// The property name was invalid.
        /// </summary>
        public const uint INVALID_PROPERTY_NAME = 2;

        /// <summary>
        /// The property value type was not the expected one.
        /// </summary>
        public const uint INVALID_PROPERTY_VALUE_TYPE = 3;

        /// <summary>
        /// A property path ended with a separator or contained empty property names within it.
        /// </summary>
        public const uint EMPTY_PROPERTY_NAME = 4;

        /// <summary>
        /// A value was generally out of the accepted range (most likely a more specific error code should be used by validators).
        /// </summary>
        public const uint VALUE_OUT_OF_RANGE = 5;

        /// <summary>
        /// Value can not be null for this property.
        /// </summary>
        public const uint VALUE_MUST_NOT_BE_NULL = 6;

        /// <summary>
        /// Value was invalid.
        /// </summary>
        public const uint INVALID_PROPERTY_VALUE = 7;

        private string message;

        /// <summary>
        /// Creates a new instance with the given result code.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="flags"></param>
        public PropertyValidationResult(string message, PropertyValidationResultFlags flags = PropertyValidationResultFlags.None)
        {
            // A result built from a message alone always carries the CUSTOM code.
            ResultCode = CUSTOM;
            this.message = message;
            Flags = flags;
        }

        /// <summary>
        /// Creates a new instance with the given result code.
        /// </summary>
        /// <param name="resultCode"></param>
        /// <param name="flags"></param>
        public PropertyValidationResult(uint resultCode, PropertyValidationResultFlags flags = PropertyValidationResultFlags.None)
        {
            ResultCode = resultCode;
            message = null;
            Flags = flags;
        }

        /// <summary>
        /// Validation result flags.
        /// </summary>
        public PropertyValidationResultFlags Flags { get; private set; }

        /// <summary>
        /// Error code.
        /// </summary>
        public uint ResultCode { get; private set; }

        /// <summary>
        /// Gets a human-readable error message (which may be a localized error message provided by a translation service).
        /// </summary>
        public string Message
        {
            get
            {
                // An explicit message always overrides the text derived from the code.
                if (message != null)
                {
                    return message;
                }

                switch (ResultCode)
                {
                    case INVALID_PROPERTY_VALUE_TYPE:
                        return "Invalid type";

                    default:
                        // Every code except the type mismatch falls back to its number, for
                        // example "Error code: 5".
                        return "Error code: " + ResultCode;
                }
            }
            set { message = value; }
        }

        /// <summary>
        /// Gets or sets a proposed adjusted value that could replace a value marked as invalid.
        /// </summary>
        public object ProposedValue { get; set; }
    }
}
