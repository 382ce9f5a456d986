using System;
using UnityEngine;

// The start: does the engine's part for the opening scene and runs the frame loop for a few seconds.
public static class Program
{
    static void BuildMenu()
    {
        new GameObject("AppLaunchState").AddComponent<AppLaunchState>();
    }

    public static int Main()
    {
        Engine.RegisterScene("Scene_Menu", BuildMenu);
        Application.LoadLevel(0);
        Engine.Run(3f);
        Debug.Log("Level " + Application.loadedLevel + " '" + Application.loadedLevelName + "' after " + Time.time.ToString("0.0") + " s");
        return 0;
    }
}
