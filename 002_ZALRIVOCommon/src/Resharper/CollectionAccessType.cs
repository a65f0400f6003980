/*
 * Access kinds as flags; UpdatedContent includes the ModifyExistingContent bit, giving the value
 * 6.
 */
using System;

namespace ZALRIVO.Common.Resharper
{
  [Flags]
  public enum CollectionAccessType
  {
    None = 0,

    Read = 1,

    ModifyExistingContent = 2,

    UpdatedContent = 4 + ModifyExistingContent
  }
}
