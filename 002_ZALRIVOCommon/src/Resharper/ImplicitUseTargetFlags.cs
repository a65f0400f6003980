using System;

namespace ZALRIVO.Common.Resharper
{
  /// <summary>
  /// Specifies what is considered to be used implicitly when marked
  /// with <see cref="ImplicitUseKindFlags"/>
  /// </summary>
  [Flags]
  public enum ImplicitUseTargetFlags
  {
    /// <summary>
    /// Default and Itself are both 1.
    /// </summary>
    Default = Itself,

    Itself = 1,

    Members = 2,

    /// <summary>
    /// Itself | Members gives 3.
    /// </summary>
    WithMembers = Itself | Members
  }
}
