/*
 * Shows a rate-the-app window and reacts to the player's choice. ShowWindow activates the window,
 * fades it in over one second and then raises RateWindowAppear. Each DoRateApp event either stores
 * a non-Rated state and hides the window at once, or, for Rated, starts the rating flow and hides
 * the window only when that flow reports success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AutoSubscriber))]
public class RateApplicationControl : Singleton<RateApplicationControl>
{
    public GameObject RateWindow;

    public List<RuntimePlatform> WorkPlatforms = new List<RuntimePlatform>();

    protected override void OnAwake()
    {
        this.RateWindow.SetActive(false);
    }

    public class DoRateApp : GEvents.ActionEvent<DoRateApp>
    {
        public GameInfo.AppRateState RateState;
    }

    public class RateWindowAppear : GEvents.ActionEvent<RateWindowAppear>
    {
    }

    [GEvents.EventHandler]
    private void HandleDoRateApp(DoRateApp ev)
    {
        // Any state other than Rated is recorded and reported to statistics, and the launch
        // counter restarts from zero before the window closes.
        if (ev.RateState != GameInfo.AppRateState.Rated)
        {
            GameInfo.RateState = ev.RateState;
            StatManager.Instance.RateEvent(ev.RateState);
            GameInfo.RateLaunchesCount = 0;

            this.RateWindow.SetActive(false);
        }
        else
        {
            // The window stays open if the callback reports false, so the player can choose again.
            GameInfo.DoRateAppWithCallback((isRated) => 
            {
                if (isRated)
                    this.RateWindow.SetActive(false);
            });
        }
    }

    private System.Collections.IEnumerator AppearRateWindow_Routine()
    {
        this.RateWindow.SetActive(true);

        float alphaRender = 0.5f;
        float alphaSprite = 1.0f;
        float appearTime = 1.0f;
        float t = appearTime;

        var sprites = new List<exSprite>(this.RateWindow.GetComponentsInChildren<exSprite>());
        var renderers = new List<MeshRenderer>(this.RateWindow.GetComponentsInChildren<MeshRenderer>());
        // Renderers that also carry an exSprite are dropped, so they fade only through the sprite
        // color and not twice.
        renderers.RemoveAll((r)=>r.gameObject.GetComponent<exSprite>() != null);

        Func<Color,float,Color> setAlpha = (c, b)=>new Color(c.r, c.g, c.b, b);

        float value;
        do
        {
            t -= Time.deltaTime;
            if (t < 0.0f)
                t = 0.0f;

            // value climbs from 0 to 1. For example, 0.25 s in, t is 0.75 and value is 0.25, which
            // gives sprite alpha 0.25 and mesh alpha 0.125; the fade ends at 1 and 0.5.
            value = 1.0f - t / appearTime;

            sprites.ForEach((s)=>s.color = setAlpha(s.color, value * alphaSprite));
            renderers.ForEach((r)=>r.material.SetColor("_Color", setAlpha(r.material.color, value*alphaRender)));

            yield return null;
        }
        while (t > 0.0f);

        GEvents.ActionEvent<RateWindowAppear>.Call();
    }

    public void ShowWindow()
    {
        this.StartCoroutine(this.AppearRateWindow_Routine());
    }
}
