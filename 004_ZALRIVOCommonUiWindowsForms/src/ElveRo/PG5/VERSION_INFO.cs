/*
 * Holds compile-time version constants, each string built from earlier ones. For example, the full
 * form is "V" + "2.3" + ".195", giving "V2.3.195".
 */
using System;

namespace ElveRo.PG5
{
internal static class VERSION_INFO
{
    public const Boolean PG5_DOLLAR_VERSION = false;
    public const String  PG5_MAJOR_MINOR = "23";
    public const String  PG5_V_MAJOR_MINOR = "V" + PG5_MAJOR_MINOR;
    public const String  PG5_MAJOR_DOT_MINOR = "2.3";
    public const String  PG5_V_MAJOR_DOT_MINOR = "V" + PG5_MAJOR_DOT_MINOR;
    public const String  PG5_MAJOR_DOT_MINOR_DOT_BUILD = PG5_MAJOR_DOT_MINOR + ".195";
    public const String  PG5_V_MAJOR_DOT_MINOR_DOT_BUILD = "V" + PG5_MAJOR_DOT_MINOR_DOT_BUILD;
}
}
