using System;

namespace ZALRIVO.Common.Resharper
{
  /// <summary>
  /// Specifies the details of implicitly used code element.
  /// </summary>
  [Flags]
  public enum ImplicitUseKindFlags
  {
    /// <summary>
    /// Covers Access, Assign and fixed constructor use: 1 | 2 | 4 gives 7.
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

    // Referenced implicitly
    Access = 1,

    // Type, Property, Field, Method

    // Assigned implicitly
    Assign = 2,
    // Field, Property

    // Instantiated with fixed constructor signature.
    // Used for classes with empty constructor.
    InstantiatedWithFixedConstructorSignature = 4,
    // Type

    // Instantiated with unknown constructor signature.
    // Used for classes without any constructor.
    InstantiatedNoFixedConstructorSignature = 8
    // Constructor
  }
}
