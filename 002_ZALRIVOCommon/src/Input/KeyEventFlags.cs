/*
 * Modifier keys as separate bits, so combinations fit in one value.
 */
using System;

namespace ZALRIVO.Common.Input
{
  [Flags]
  public enum KeyEventFlags
  {
    None = 0,
    Alt = 1 << 0,
    Shift = 1 << 1,
    Control = 1 << 2
  }
}
