/*
 * Drives a full-screen coloured plane, placed just in front of the main camera, to fade the scene
 * in and out. Start sizes and places the plane, waits InitialFadeDelay, makes the plane
 * transparent and then raises Page.PageAppear. Other code requests fades by raising StartFade.
 * Each request runs its own coroutine that chains one or two basic fades, calls the per-stage
 * callback after each stage and calls FadeDone last. Each basic fade also raises the global
 * FadeOutDone or FadeInDone event.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AutoSubscriber))]
public class ScreenFader : MonoBehaviour 
{
    public Material PlaneMaterial;
    public float FadeTime = 0.5f;
    public Color FadeColor = Color.white;
    public float InitialFadeDelay = 0.5f;

    public enum FadeType
    {
        In,
        Out,
        InOut,
        OutIn,
    }

    [GEvents.EventDescription(HandlerRequirement=GEvents.HandlerRequirementType.NotRequired)]
    public class FadeOutDone: GEvents.ActionEvent<FadeOutDone>
    {
    }

    [GEvents.EventDescription(HandlerRequirement=GEvents.HandlerRequirementType.NotRequired)]
    public class FadeInDone: GEvents.ActionEvent<FadeInDone>
    {
    }

    [GEvents.EventDescription(HandlerRequirement=GEvents.HandlerRequirementType.Required)]
    public class StartFade: GEvents.ActionEvent<StartFade>
    {
        public FadeType HowFade;
        /// <summary>
        /// Invoked once, after every stage of the requested fade has finished; may be null.
        /// </summary>
        public System.Action FadeDone;
        public System.Action FadeInDone;
        public System.Action FadeOutDone;
    }

    [GEvents.EventHandler]
    private void HandleStartFade(StartFade ev)
    {
        StartCoroutine(Fade_Routine(ev.HowFade, ev.FadeDone, ev.FadeInDone, ev.FadeOutDone));
    }

    private void Initialize()
    {
        Camera cam = Camera.main;

        // The plane is 10% taller than the visible height of an orthographic camera. For example,
        // orthographicSize 5 on a 1024x768 screen gives height 11 and width 11 × 1024/768 ≈ 14.67.
        float fadeHeight = cam.orthographicSize * 2.2f;
        float fadeWidth = fadeHeight * (cam.pixelWidth / (float) cam.pixelHeight);

        MeshRenderer renderer = ObjectUtils.GetOrAddComponent<MeshRenderer>(this.gameObject);
        renderer.material = PlaneMaterial;
        renderer.material.color = FadeColor;

        MeshFilter meshFilter = ObjectUtils.GetOrAddComponent<MeshFilter>(this.gameObject);
        meshFilter.mesh = GeomUtils.CreatePlaneMesh(fadeWidth, fadeHeight);
        // The plane is offset along world Z by the near clip distance plus 0.1, so it lies just
        // past the near clipping distance.
        this.transform.position = cam.transform.position + new Vector3(0, 0, cam.nearClipPlane + 0.1f) ;
    }

    private IEnumerator Start() 
    {
        Initialize();

        if(InitialFadeDelay > 0.0f)
        {
            yield return new WaitForSeconds(InitialFadeDelay);
        }

        yield return StartCoroutine(Fade_Routine(FadeType.Out, () => 
        { 
            GEvents.ActionEvent<Page.PageAppear>.Call(); 
        }, null, null));
    }

    private IEnumerator Fade_Routine(FadeType fadeType, System.Action doneCallback, System.Action fadeInDone, System.Action fadeOutDone)
    {
        // These wrappers let the switch call the optional stage callbacks without null checks.
        System.Action callFadeInDone = new System.Action(()=>{if(fadeInDone != null)fadeInDone();});
        System.Action callFadeOutDone = new System.Action(()=>{if(fadeOutDone != null)fadeOutDone();});
        switch(fadeType)
        {
            case FadeType.In:
                yield return StartCoroutine(BasicFade_Routine(false));
                callFadeInDone();
            break;
            
            case FadeType.Out:
                yield return StartCoroutine(BasicFade_Routine(true));
                callFadeOutDone();
            break;
            
            case FadeType.InOut:
                yield return StartCoroutine(BasicFade_Routine(false));
                callFadeInDone();
                yield return StartCoroutine(BasicFade_Routine(true));
                callFadeOutDone();
            break;
            
            case FadeType.OutIn:
                yield return StartCoroutine(BasicFade_Routine(true));
                callFadeOutDone();
                yield return StartCoroutine(BasicFade_Routine(false));
                callFadeInDone();
            break;
        }
        
        if (doneCallback != null) 
            doneCallback();
    }
    
    private IEnumerator BasicFade_Routine(bool fadeOut)
    {
        // Re-enables the plane, because a finished fade-out leaves it disabled.
        renderer.enabled = true;

        float t = 0.0f;
        // A fade-out goes from FadeColor to the same colour with zero alpha; a fade-in reverses
        // the interpolation, from transparent to FadeColor.
        Color targetColor = FadeColor;
        targetColor.a = 0.0f;
        bool isDone = false;

        do
        {
            t += Time.deltaTime;
            if (t > FadeTime)
                t = FadeTime; // for last frame

            float clerpValue = t / FadeTime;
            if (!fadeOut)
                clerpValue = 1.0f - clerpValue;

            renderer.material.color = Color.Lerp(this.FadeColor, targetColor, clerpValue);

            // Time is clamped to FadeTime, so the last frame sets the exact end colour. No extra
            // frame is waited once the fade is done, so the callbacks run in that same frame.
            isDone = (t >= FadeTime);
            if (!isDone)
                yield return null;
        }
        while (!isDone);

        if (fadeOut)
        {
            // Once the fade-out ends, the fully transparent plane is hidden entirely.
            renderer.enabled = false;
            GEvents.ActionEvent<FadeOutDone>.Call();
        }
        else
        {
            GEvents.ActionEvent<FadeInDone>.Call();
        }
    }
}
