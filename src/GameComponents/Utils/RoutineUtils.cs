/*
 * Provides a coroutine that waits t seconds of real time, measured with realtimeSinceStartup so
 * timeScale has no effect. It yields at least once when t is positive and not at all when t is
 * zero or less.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = System.Object;

public static class RoutineUtils
{
    public static IEnumerator WaitTime(float t)
    {
        float timeAccum = 0.0f;
        float prevTime = Time.realtimeSinceStartup;
        while (timeAccum < t)
        {
            yield return null;
            float currentTime = Time.realtimeSinceStartup;
            timeAccum += currentTime - prevTime;
            prevTime = currentTime;
        }
    }

}
