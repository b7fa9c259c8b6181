/*
 * Holds the build version text shown in the log panel's header row.
 */
using UnityEngine;

public static class StringData
{
    public static string BUILD_VERSION = "v.0.8b.20120528.02";
}
