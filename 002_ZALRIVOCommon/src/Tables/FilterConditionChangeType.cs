/*
 * Flags telling a filter whether its condition became narrower, wider, or both (value 3).
 */
using System;

namespace ZALRIVO.Common.Tables
{
  [Flags]
  public enum FilterConditionChangeType
  {
    MoreRestrictive = 1 << 0,
    LessRestrictive = 1 << 1,

    Both = MoreRestrictive | LessRestrictive
  }
}
