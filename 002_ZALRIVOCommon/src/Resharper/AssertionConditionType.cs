namespace ZALRIVO.Common.Resharper
{
  /// <summary>
  /// Indicates the condition parameter of an assertion method. The method itself should be
  /// marked by Pure attribute.
  /// Use of {AssertionConditionAttribute} is preferable to assertion methods on
  /// contract classes.
  /// For example, the DebugAssertTrue method is annotated with 
  /// [AssertionCondition(AssertionConditionType.IS_TRUE)]
  /// and callers are justified in assuming that the appropriate condition holds once that method returns.
  /// </summary>
  public enum AssertionConditionType
  {
    /// <summary>
    /// Indicates that the marked parameter should be evaluated to True
    /// </summary>
    IS_TRUE,
    /// <summary>
    /// Indicates that the marked parameter should be evaluated to False
    /// </summary>
    IS_FALSE,
    /// <summary>
    /// Indicates that the marked parameter should be evaluated to null value
    /// </summary>
    IS_NULL,
    /// <summary>
    /// Indicates that the marked parameter should be evaluated to not null value
    /// </summary>
    IS_NOT_NULL,
  }
}
