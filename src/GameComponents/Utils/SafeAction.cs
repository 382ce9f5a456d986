/*
 * Runs the given action and skips the call when it is null.
 */
using System;

public static class SafeAction
{
    public static void Execute(Action action)
    {
        if (action != null)
        {
            action();
        }
    }
}
