/*
 * Checks the layout components against simulated screens. CameraAutoSize fits the orthographic
 * size, and CustomScreenPlacement and BindToScreenSide move objects when Screen.width,
 * Screen.height or Application.platform change. SceneLoader picks a scene variant for the
 * simulated platform and aspect. Changes to these globals take effect on the next engine step. The
 * last test drives decorations (a spinner, a slideshow, a randomly started sprite animation and a
 * clip speed override) through timed runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Layout: the camera fitted to the screen, elements placed per platform/aspect, scene variants, animated decorations.
public class LayoutTests : EngineTest
{
    /// <summary>
    /// Records, in order, the relocation messages its object receives.
    /// </summary>
    public class RelocationLog : MonoBehaviour
    {
        public List<string> Got = new List<string>();
        void OnBeforeRelocated() { Got.Add("before"); }
        void OnRelocated() { Got.Add("after"); }
    }

    /// <summary>
    /// Builds an entry that places the object at (x, 0, 0) for one aspect ratio, on any platform
    /// unless one is given.
    /// </summary>
    static CustomScreenPlacement.PlacementEntry Entry(float aspect, float x, SceneLoader.SimplePlatform platform = SceneLoader.SimplePlatform.Any)
    {
        return new CustomScreenPlacement.PlacementEntry { ScreenAspectRatio = aspect, Position = new Vector3(x, 0, 0), PlatformSpecific = platform };
    }

    [Fact]
    public void ElementsFollowTheScreenAspectAndPlatform()
    {
        var cam = MainCamera();
        cam.orthographicSize = 100;
        cam.gameObject.AddComponent<CameraAutoSize>();
        // Adding CameraAutoSize sets the size to 384 at once on the default screen, replacing the
        // 100 set above.
        Assert.Equal(384f, cam.orthographicSize);
        var placed = Scene("Sign", typeof(RelocationLog), typeof(CustomScreenPlacement));
        placed.transform.position = new Vector3(7, 0, 0);
        // Entries cover 4:3 and 16:9 on any platform, plus an aspect of 0.5 on Android only; the
        // object starts at x = 7.
        placed.GetComponent<CustomScreenPlacement>().Entries = new List<CustomScreenPlacement.PlacementEntry> {
            Entry(4f / 3f, 10), Entry(16f / 9f, 20), Entry(0.5f, 30, SceneLoader.SimplePlatform.Android) };
        var bound = Scene<BindToScreenSide>("Corner", b => { b.BindX = BindToScreenSide.BindXType.Right; b.BindY = BindToScreenSide.BindYType.Top; });
        // The corner starts 84 units below the camera's top edge (384 - 300).
        bound.transform.position = new Vector3(450, 300, 0);
        var locator = Scene("Interface", typeof(InterfaceLocator));
        // The locator moves to z = -9.2 as soon as it is created, before any step.
        Assert.Equal(-9.2f, locator.transform.position.z, 3);
        Engine.Step(0.02f);
        // On the 4:3 screen the first entry applies, and the object receives its before and after
        // messages.
        Assert.Equal(10f, placed.transform.position.x);
        Assert.Equal(new[] { "before", "after" }, placed.GetComponent<RelocationLog>().Got);

        Screen.width = 1366;
        Engine.Step(0.02f);
        Assert.Equal(20f, placed.transform.position.x);
        // At 1366×768 the size keeps the 4:3 half-width of 512 (384 × 4/3): 512 / (1366/768) ≈
        // 287.9.
        Assert.Equal(384f * (4f / 3f) / (1366f / 768f), cam.orthographicSize, 2);
        // Because the half-width stays 512, the right-bound corner keeps x = 450, while its
        // top-bound y follows the new top edge at the same 84-unit offset, about 203.9.
        Assert.Equal(450f, bound.transform.position.x, 1);
        Assert.Equal(cam.orthographicSize - 84f, bound.transform.position.y, 1);

        Screen.width = 1000;
        Screen.height = 1000;
        Engine.Step(0.02f);
        // On this platform a square screen matches none of the entries, so the object returns to
        // its starting x of 7; on Android the Android-only entry applies to the same screen.
        Assert.Equal(7f, placed.transform.position.x);
        Application.platform = RuntimePlatform.Android;
        Engine.Step(0.02f);
        Assert.Equal(30f, placed.transform.position.x);
        Assert.Equal(6, placed.GetComponent<RelocationLog>().Got.Count);
    }

    [Fact]
    public void SceneLoaderLoadsTheVariantForTheSimulatedPlatformAndAspect()
    {
        var loaded = new List<string>();
        // The registered page only builds a SceneLoader, and loading it brings in whichever
        // variant fits the simulated platform and screen.
        Engine.RegisterScene("page", () =>
        {
            Scene<SceneLoader>("Scene Loader", l => l.Scenes = new List<SceneLoader.SceneEntry> {
                new SceneLoader.SceneEntry { SceneName = "page ios", Platform = SceneLoader.SimplePlatform.iOS, AspectRatios = new List<float> { 4f / 3f } },
                new SceneLoader.SceneEntry { SceneName = "page wide", AspectRatios = new List<float> { 16f / 9f } } });
        });
        Engine.RegisterScene("page ios", () => loaded.Add("ios"));
        Engine.RegisterScene("page wide", () => loaded.Add("wide"));
        // The simulated platform for screen placement, not Application.platform, is what selects
        // the iOS entry.
        Singleton<GameInfo>.Instance.SimulatedPlatform.ForScreenPlacement = SceneLoader.SimplePlatform.iOS;
        Application.LoadLevel(0);
        Engine.Run(0.1f);
        Assert.Equal("page ios", Application.loadedLevelName);
        // The loader also stores 0 under OverridePageIndex in the cross-page data.
        Assert.Equal(0, CrossPageData.GetData("OverridePageIndex"));

        Screen.width = 1366;
        // On the wider screen the iOS entry's 4:3 aspect no longer fits and the wide variant
        // loads; each variant scene runs exactly once.
        Application.LoadLevel(0);
        Engine.Run(0.1f);
        Assert.Equal("page wide", Application.loadedLevelName);
        Assert.Equal(new[] { "ios", "wide" }, loaded);
    }

    [Fact]
    public void DecorationsTurnSlideAndPlay()
    {
        MainCamera();
        var spinner = Scene("Loading", typeof(LoadingIndicator));
        var t1 = Scene("Slide 1", typeof(UITexture)).GetComponent<UITexture>();
        var t2 = Scene("Slide 2", typeof(UITexture)).GetComponent<UITexture>();
        var slides = new List<Texture> { new Texture2D(4, 4), new Texture2D(4, 4), new Texture2D(4, 4) };
        Scene<SlideChanger>("Slides", s => { s.Texture1 = t1; s.Texture2 = t2; s.SlideTextures = slides; s.SlideShowTime = 1f; s.SlideCrossfadeTime = 0.5f; });

        var blink = new exSpriteAnimClip { name = "blink" };
        blink.frameInfos.Add(new exSpriteAnimClip.FrameInfo { length = 0.3f });
        var eye = Scene("Eye", typeof(exSprite), typeof(exSpriteAnimation));
        eye.GetComponent<exSpriteAnimation>().animations.Add(blink);
        // Equal minimum and maximum make the random period exactly 0.5 s; the eye is already
        // invisible (alpha 0) as soon as the element exists.
        var element = Scene<AnimatedElement>("Blinker", a => { a.AnimatedObject = eye; a.RandomPeriodMin = a.RandomPeriodMax = 0.5f; a.SpriteAnimationName = "blink"; });
        Assert.Equal(0f, eye.GetComponent<exSprite>().color.a);

        var walk = new AnimationClip { name = "walk", length = 1f };
        var animation = new GameObject("Walker").AddComponent<Animation>();
        animation.AddClip(walk, "walk");
        // The override sets the walk clip's speed to 2.
        animation.gameObject.AddComponent<CAnimationSpeedChange>().AnimationSpeedSet = new[] { new CAnimationSpeedChange.AnimationSpeedData { Clip = walk, NewSpeed = 2f } };

        // After 0.6 s the period has passed, so the eye is shown and the blink plays; by 1.0 s the
        // 0.3 s clip is over and the eye is hidden again.
        Engine.Run(0.6f);
        Assert.Equal(1f, eye.GetComponent<exSprite>().color.a);
        Assert.True(eye.GetComponent<exSpriteAnimation>().IsPlaying("blink"));
        Assert.Equal(2f, animation["walk"].speed);
        Engine.Run(0.4f);
        Assert.Equal(0f, eye.GetComponent<exSprite>().color.a);
        Assert.Equal(210f, spinner.transform.rotation.eulerAngles.z, 0);
        // At 1.0 s the first slide is showing. At 1.25 s the second texture is halfway through its
        // 0.5 s crossfade, and at 1.55 s it is fully shown while the first texture already holds
        // the third slide.
        Assert.Same(slides[0], t1.mainTexture);
        Engine.Run(0.25f);
        Assert.InRange(t2.alpha, 0.4f, 0.6f);
        Engine.Run(0.3f);
        Assert.Equal(1f, t2.alpha);
        Assert.Same(slides[2], t1.mainTexture);

        // Deactivating the element also deactivates its animated object.
        element.gameObject.SetActive(false);
        Assert.False(eye.activeSelf);

        // no wait and nothing to play: the cycle still gives the frame back
        var idle = System.Threading.Tasks.Task.Run(() =>
        {
            Scene<AnimatedElement>("Idle", a => { a.RandomPeriodMin = a.RandomPeriodMax = 0f; });
            Engine.Run(0.1f);
        });
        Assert.True(idle.Wait(5000));
    }
}
