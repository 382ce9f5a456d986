/*
 * Runs iTween move, path-move and scale tweens on its own GameObject, building the option
 * Hashtable from a TweenData. Completion and per-update callbacks are routed back through this
 * component: iTween is given the method names iTweenDone and iTweenUpdate on this.gameObject, with
 * the Action as the parameter, and those methods invoke it. A positive Speed takes precedence;
 * otherwise Time must be positive or ArgumentException is thrown.
 */
using UnityEngine;

using System.Collections;

using System;

/// <summary>
/// Helper for work with iTween library
/// http://itween.pixelplacement.com/index.php
/// </summary>
public class iTweenHelper : MonoBehaviour
{
    #region Interface
    public void MoveTo(Vector3 position, TweenData data, Action callback)
    {
        // GetAction supplies an empty action when callback is null, so the completion parameter is
        // never null.
        Hashtable htbl = Utils.Hash("position", position, 
                                    "easetype", data.Easy,
                                    "oncompletetarget", this.gameObject,
                                    "oncompleteparams", GetAction(callback),
                                    "oncomplete", "iTweenDone");

        // The update hook is only registered when OnUpdate is set, so tweens without it get no
        // per-frame messages.
        if (data.OnUpdate != null)
        {
            htbl.Add("onupdate", "iTweenUpdate");
            htbl.Add("onupdatetarget", this.gameObject);
            htbl.Add("onupdateparams", data.OnUpdate);
        }

        // The default Speed of -1 falls back to the default Time of 1 s. Any positive Speed means
        // Time is ignored.
        if (data.Speed <= 0.0f)
        {
            if (data.Time <= 0.0f)
            {
                throw new ArgumentException("Speed or Time must be specified fo TweenData");
            }

            htbl.Add("time", data.Time);
        }
        else
        {
            htbl.Add("speed", data.Speed);
        }

        iTween.MoveTo(gameObject, htbl);
    }

    public void MoveToPath(Transform[] path, TweenData data, bool orient, Action callback)
    {
        // orienttopath controls whether the object turns to face along the path.
        Hashtable htbl = Utils.Hash("path", path,
                                    "orienttopath", orient,
                                    "easetype", data.Easy,
                                    "oncompletetarget", this.gameObject,
                                    "oncompleteparams", GetAction(callback),
                                    "movetopath", false,
                                    "oncomplete", "iTweenDone");

        if (data.OnUpdate != null)
        {
            htbl.Add("onupdate", "iTweenUpdate");
            htbl.Add("onupdatetarget", this.gameObject);
            htbl.Add("onupdateparams", data.OnUpdate);
        }

        if (data.Speed <= 0.0f)
        {
            if (data.Time <= 0.0f)
            {
                throw new ArgumentException("Speed or Time must be specified fo TweenData");
            }

            htbl.Add("time", data.Time);
        }
        else
        {
            htbl.Add("speed", data.Speed);
        }

        iTween.MoveTo(gameObject, htbl);
     }

    public void MoveToPathReverse(Transform[] path, TweenData data, Action callback)
    {
        Transform[] path2 = new Transform[path.Length];

        // i runs forward while j runs backward, so a path [a, b, c] becomes [c, b, a]. The
        // reversed move never orients to the path.
        for (int i = 0, j = path.Length - 1; i < path.Length; ++i, --j)
        {
            path2[i] = path[j];
        }

        MoveToPath(path2, data, false, callback);
    }

    public void ScaleTo(Vector3 scale, TweenData data, Action callback)
    {
        Hashtable htbl = Utils.Hash("scale", scale,
                                    "easetype", data.Easy,
                                    "oncompletetarget", this.gameObject,
                                    "oncompleteparams", GetAction(callback),
                                    "oncomplete", "iTweenDone");

        if (data.OnUpdate != null)
        {
            htbl.Add("onupdate", "iTweenUpdate");
            htbl.Add("onupdatetarget", this.gameObject);
            htbl.Add("onupdateparams", data.OnUpdate);
        }

        if (data.Speed <= 0.0f)
        {
            if (data.Time <= 0.0f)
            {
                throw new ArgumentException("Speed or Time must be specified fo TweenData");
            }

            htbl.Add("time", data.Time);
        }
        else
        {
            htbl.Add("speed", data.Speed);
        }

        iTween.ScaleTo(gameObject, htbl);
    }
    #endregion

    /// <summary>
    /// Returns the callback unchanged, or a do-nothing action when it is null.
    /// </summary>
    private static Action GetAction(Action callback)
    {
        Action stubCallback = () => { };

        return (callback != null) ? callback : stubCallback;
    }

    #region iTween callbacks
    /// <summary>
    /// Called by name from the oncomplete option, so renaming it breaks completion callbacks
    /// without any compile error.
    /// </summary>
    private void iTweenDone(Action callback)
    {
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Called by name from the onupdate option, once per tween update.
    /// </summary>
    private void iTweenUpdate(Action callback)
    {
        if (callback != null)
        {
            callback();
        }
    }
    #endregion
}
