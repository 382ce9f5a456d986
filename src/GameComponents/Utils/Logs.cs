/*
 * Formats with string.Format and logs at info, warning or error level; args fill the format's {n}
 * slots.
 */
using UnityEngine;

public static class Logs
{
    public static string Fmt(string format, params object[] args)
    {
        return string.Format(format, args);
    }

    public static void Log(string format, params object[] args)
    {
        Debug.Log(Fmt(format, args));
    }

    public static void LogW(string format, params object[] args)
    {
        Debug.LogWarning(Fmt(format, args));
    }

    public static void LogE(string format, params object[] args)
    {
        Debug.LogError(Fmt(format, args));
    }
}
