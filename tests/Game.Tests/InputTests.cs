/*
 * Exercises the input stack against the test engine. TouchController turns the mouse and any
 * registered devices into indexed touch events. An injector's markers and the autoplayer feed
 * scripted touches into the same stream. Page-level picking routes taps to touchables, redirects
 * and drag handlers. Touches records the three touch events as strings so tests can compare whole
 * sequences, and its offset undoes the one Scr adds; the logs show Mouse calls are handled at
 * once, without an engine step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static GEvents;

/// <summary>
/// Each test builds its own scene through the EngineTest helpers, then asserts on events or
/// component state after driving input and stepping the engine.
/// </summary>
public class InputTests : EngineTest
{
    // Camera, touches, picking and the page input dispatcher.
    static void PageScene()
    {
        // One step after building the rig lets its components run an update before a test's first
        // input.
        TouchRig();
        Engine.Step(0.02f);
    }

    /// <summary>
    /// Converts a point given relative to the screen centre into screen pixels by adding (512,
    /// 384); Touches subtracts the same offset, so Scr(-50, 0) is logged as -50,0.
    /// </summary>
    internal static Vector2 Scr(float x, float y) { return new Vector2(x + 512, y + 384); }

    /// <summary>
    /// Presses or releases the mouse at a centre-relative point, so test coordinates read the same
    /// as the logged ones.
    /// </summary>
    internal static void Mouse(float x, float y, bool down) { Mouse(Scr(x, y), down); }

    /// <summary>
    /// Taps the world point (x, y, 0) rather than a screen point, so it lands on objects placed
    /// with Put at the same coordinates.
    /// </summary>
    internal static void Tap(float x, float y) { Tap(new Vector3(x, y)); }

    // The touch events as "B|U|E uid#index x,y" (screen, relative to the centre) and the update's delta.
    List<string> Touches()
    {
        // The list is returned before any event arrives; the watchers keep appending to it as
        // later input is processed.
        var log = new List<string>();
        // Maps a screen position back to centre-relative coordinates, the inverse of Scr.
        Func<Vector2, string> p = v => (v.x - 512) + "," + (v.y - 384);
        Watch<InputEvents.TouchBegan>(e => log.Add("B " + e.TouchUid + "#" + e.TouchIndex + " " + p(e.Position)));
        Watch<InputEvents.TouchUpdated>(e => log.Add("U " + e.TouchUid + "#" + e.TouchIndex + " " + p(e.Position) + " d" + e.Delta.x + "," + e.Delta.y));
        Watch<InputEvents.TouchEnded>(e => log.Add("E " + e.TouchUid + "#" + e.TouchIndex + " " + p(e.Position)));
        return log;
    }

    [Fact]
    public void TouchControllerTurnsTheMouseAndRegisteredDevicesIntoIndexedTouches()
    {
        MainCamera();
        Scene("Input", typeof(TouchController));
        var log = Touches();
        Engine.Step(0.02f);

        // The first press begins touch index 0, and the move to (130, 110) yields an update with
        // delta (30, 10), that is 130-100 and 110-100.
        Mouse(100, 100, true);
        Mouse(130, 110, true);
        ActionEvent<TouchController.RegisterDevice>.Call(new TouchController.RegisterDevice { DeviceType = typeof(InputDeviceInjector) });
        var marker = TouchController.GetDevice<InputDeviceInjector>().CreateTouchMarker();
        marker.Position = Scr(-50, 0);
        // With the mouse still holding index 0, the injected touch gets index 1. It only shows up
        // when the next Mouse call is processed, and the log places it after that call's
        // zero-delta mouse update, so mouse touches are reported before the injector's within one
        // pass.
        marker.Begin();
        Mouse(130, 110, true);
        marker.End();
        // Releasing the mouse after marker.End logs the mouse's end first and then the marker's,
        // in that same order.
        Mouse(130, 110, false);
        int devices = 0;
        // The callback runs once per device instance; two are counted while the injector is
        // registered.
        ActionEvent<TouchController.ForEachDeviceInstance>.Call(new TouchController.ForEachDeviceInstance { Callback = d => devices++ });
        ActionEvent<TouchController.UnregisterDevice>.Call(new TouchController.UnregisterDevice { DeviceType = typeof(InputDeviceInjector) });

        Assert.Equal(2, devices);
        // After unregistering, the instance lookup for the injector type returns null.
        Assert.Null(TouchController.GetDeviceInstance.Call<InputDeviceInjector>());
        Assert.Equal(new[] { "B 10000#0 100,100", "U 10000#0 130,110 d30,10", "U 10000#0 130,110 d0,0", "B 1600#1 -50,0", "E 10000#0 130,110", "E 1600#1 -50,0" }, log);
    }

    [Fact]
    public void TouchMarkerInjectsATouchThatItsReleaseEnds()
    {
        MainCamera();
        Scene("Input", typeof(TouchController));
        var log = Touches();
        Engine.Step(0.02f);

        var injector = TouchController.GetDevice<InputDeviceInjector>();
        var marker = injector.CreateTouchMarker();
        // A world position of (10, 20, 0) under the main camera is logged as 10,20, so here world
        // units and centre-relative pixels coincide.
        marker.WorldPosition = new Vector3(10, 20, 0);
        // Begin and Position changes only show up on the next engine step, which is why every
        // marker change is followed by Engine.Step.
        marker.Begin();
        Engine.Step(0.02f);
        marker.Position = Scr(40, 20);
        Engine.Step(0.02f);
        marker.End();
        Engine.Step(0.02f);
        // Beginning again after End reuses index 0 and the same uid, and starts from the marker's
        // last position (40,20).
        marker.Begin();
        Engine.Step(0.02f);
        // Release ends the active touch just as End does, and the injector can still create
        // markers afterwards.
        marker.Release();
        Engine.Step(0.02f);

        Assert.NotNull(injector.CreateTouchMarker());
        Assert.Equal(new[] { "B 1600#0 10,20", "U 1600#0 40,20 d30,0", "E 1600#0 40,20", "B 1600#0 40,20", "E 1600#0 40,20" }, log);
    }

    [Fact]
    public void AutoPlayHelperPlaysItsScriptAndStopsOnARealTouch()
    {
        // The script below writes fractions with '.', so running it under a culture whose decimal
        // separator is ',' checks that parsing does not follow the current culture; the finally
        // block restores the culture even when an assertion throws.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try { AutoPlay(); } finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    void AutoPlay()
    {
        MainCamera();
        Scene("Input", typeof(TouchController), typeof(MTInputState));
        // After a comment line come numbered steps: move_to steps to (0,0) and then (40,0), ended
        // closes that touch, began opens one at (100,100), and a long wait keeps it held.
        Scene<InputAutoPlayHelper>("Input help", h => h.InputScript = new TextAsset(
            "// show the move\n0 move_to 0;0;0.04\n1 wait 0.04\n2 move_to 40;0;0.04\n3 ended\n4 began 100;100\n5 wait 5"));
        var log = Touches();
        Engine.Run(0.3f);
        // A real mouse press while the scripted touch is held takes index 1 and the uid that mouse
        // touches carried in the first test.
        Mouse(0, -100, true);
        Engine.Run(0.1f);

        // The first scripted move begins the autoplayer's touch rather than updating it.
        Assert.Equal("B 1500#0 0,0", log[0]);
        int end = log.IndexOf("E 1500#0 40,0");
        // The move to (40,0) is followed by an update at that point just before the scripted end.
        Assert.StartsWith("U 1500#0 40,0 d", log[end - 1]);
        Assert.Equal("B 1500#0 100,100", log[end + 1]);
        int real = log.IndexOf("B 10000#1 0,-100");
        // From the real press on, the only autoplayer event is the end of its held touch at
        // (100,100): playback stops and releases that touch.
        Assert.Equal(new[] { "E 1500#0 100,100" }, log.GetRange(real, log.Count - real).FindAll(s => s.Contains(" 1500#")));

        // a stop callback that starts the next script
        var device = TouchController.GetDevice<InputDeviceAutoPlayer>();
        // The first script ends its own touch. An update at (0,60) with zero delta then shows that
        // the callback's script began a touch and that its wait kept reporting it in place.
        device.PlayScript("0 began 0;50\n1 ended", () => device.PlayScript("0 began 0;60\n1 wait 0.1", null));
        Engine.Run(0.2f);
        Assert.Contains(log, s => s.StartsWith("U 1500#") && s.EndsWith(" 0,60 d0,0"));
    }

    [Fact]
    public void TouchSendsTouchedToTheObjectUnderIt()
    {
        PageScene();
        // a covers the tap point (10,-10) and b, 200 units away, does not, so only a is touched.
        var a = Put<CTouchable>("a", 0, 0);
        var b = Put<CTouchable>("b", 200, 0);

        Tap(10, -10);

        Assert.True(a.OnTouch.IsRaised);
        Assert.False(b.OnTouch.IsRaised);
    }

    [Fact]
    public void RedirectTouchPassesTouchedToItsTarget()
    {
        PageScene();
        var target = Put<CTouchable>("target", 200, 0);
        // The redirect sits under the tap and the target 200 units away; the target is touched
        // only because the redirect passes the event on.
        Put<RedirectTouch>("redirect", 0, 0).Target = target.gameObject;

        Tap(0, 0);

        Assert.True(target.OnTouch.IsRaised);
    }

    [Fact]
    public void InputRegionsOverlapOnTheGivenCamera()
    {
        // With the screen centre at (512, 384) as Scr assumes, size 384 gives one world unit per
        // pixel, and the camera at x = 1000 maps that centre to world (1000, 0).
        var cam = Scene<Camera>("UI Camera", c => { c.orthographic = true; c.orthographicSize = 384; c.transform.position = new Vector3(1000, 0, -10); });
        var regions = Make<InputRegions>();
        regions.Regions.Add(new InputRegions.Region { MinPos = new Vector2(1000, 0), MaxPos = new Vector2(1100, 100) });

        // The rect at (550, 420) lies 38 and 36 pixels from the centre, near world (1038, 36) and
        // inside the region; the rect at the screen origin maps near (488, -384), outside it.
        Assert.True(regions.IsOverlapped(cam, new Rect(550, 420, 10, 10)));
        Assert.False(regions.IsOverlapped(cam, new Rect(0, 0, 10, 10)));
    }

    [Fact]
    public void DisabledPageInputLeavesOnlyAcquiringObjectsTouchable()
    {
        PageScene();
        // behind lies farther along z than the cover, which sits over the same point and redirects
        // to other.
        var behind = Put<CTouchable>("behind", 0, 0, 10);
        var other = Put<CTouchable>("other", 200, 200);
        Put<RedirectTouch>("cover", 0, 0, 0, 100).Target = other.gameObject;

        // With page input disabled the cover is passed over and the tap reaches the object behind
        // it; once re-enabled, the cover is hit first and forwards the touch to other.
        ActionEvent<PageInput.EnablePageInput>.Call(new PageInput.EnablePageInput { Enable = false });
        Tap(0, 0);
        Assert.True(behind.OnTouch.IsRaised);
        Assert.False(other.OnTouch.IsRaised);

        ActionEvent<PageInput.EnablePageInput>.Call(new PageInput.EnablePageInput { Enable = true });
        Tap(0, 0);
        Assert.True(other.OnTouch.IsRaised);
    }

    [Fact]
    public void MouseHoverScalesADefaultMouseInteractionObjectUpAndBack()
    {
        PageScene();
        var button = Put<DefaultMouseInteraction>("button", 0, 0).transform;

        // Hovering without pressing scales the object to 1.2 within 0.3 s; moving away returns it
        // to 1.
        Mouse(5, 5, false);
        Engine.Run(0.3f);
        Assert.Equal(1.2f, button.localScale.x, 3);
        Mouse(300, 5, false);
        Engine.Run(0.3f);
        Assert.Equal(1f, button.localScale.x, 3);

        // back in while it still shrinks
        Mouse(5, 5, false);
        Engine.Run(0.3f);
        // Leaving and at once re-entering must still end at the hover scale rather than settle at
        // 1.
        Mouse(300, 5, false);
        Mouse(5, 5, false);
        Engine.Run(0.3f);
        Assert.Equal(1.2f, button.localScale.x, 3);
    }

    [Fact]
    public void DragPerformsOnAnAcceptingDestinationRejectsOnARefusingOneAndStopsElsewhere()
    {
        PageScene();
        var a = Put<PuzzleCell>("a", -100, 0);
        var events = a.gameObject.AddComponent<CDragAndDropEvents>();
        var b = Put<PuzzleCell>("b", 100, 0);
        b.CellIndex = 1;
        var paint = Scene("Paint", typeof(CPaintGame)).GetComponent<CPaintGame>();
        paint.ColorMaterial = new Material(Shader.Find("Unlit/Transparent"));
        Put<PaintColorSource>("red", -300, -200);
        var area = Put<PaintColorDestination>("blue area", 300, -200);
        area.ColorIndex = 2;
        area.gameObject.AddComponent<exSprite>();
        var log = new List<string>();
        Watch<InputEvents.DragStarted>(e => log.Add("started"));
        Watch<InputEvents.DragFinished>(e => log.Add("finished"));
        Watch<TellerIcon.IconAction>(e => log.Add(e.Action.ToString()));
        Watch<CPaintGame.DropColor>(e => log.Add("dropped"));
        Engine.Step(0.02f);

        int updates = 0;
        Watch<InputEvents.DragUpdated>(e => updates++);
        // Pressing on cell a and moving to (0,50) drags it with the pointer and raises exactly one
        // drag update.
        Mouse(-100, 0, true);
        Mouse(0, 50, true);
        Assert.True(Vector3.Distance(new Vector3(0, 50, 0), a.transform.position) < 0.01f);
        Assert.Equal(1, updates);
        // Releasing over cell b performs the drop: a takes b's index and position, and b moves to
        // a's old place at (-100,0).
        Mouse(100, 0, true);
        Mouse(100, 0, false);
        // The run gives the cells time to settle before positions are checked.
        Engine.Run(0.6f);
        Assert.True(events.OnStart.IsRaised && events.OnPerform.IsRaised && !events.OnStop.IsRaised);
        Assert.Equal(1, a.CellIndex);
        Assert.True(Vector3.Distance(new Vector3(100, 0, 0), a.transform.position) < 0.01f);
        Assert.True(Vector3.Distance(new Vector3(-100, 0, 0), b.transform.position) < 1);

        // A drag released over empty space stops instead of performing, and a goes back to
        // (100,0).
        Mouse(100, 0, true);
        Mouse(0, 300, true);
        Mouse(0, 300, false);
        Engine.Run(0.6f);
        Assert.True(events.OnStop.IsRaised);
        Assert.True(Vector3.Distance(new Vector3(100, 0, 0), a.transform.position) < 1);

        // Dragging from the colour source to a destination with another colour index makes the
        // paint game take the colour, shows the Wrong icon and drops the colour, all before the
        // drag finishes and without an engine step.
        Mouse(-300, -200, true);
        Mouse(300, -200, true);
        Mouse(300, -200, false);
        Assert.True(paint.OnTakeColor.IsRaised);
        Assert.Equal(new[] { "started", "finished", "started", "finished", "started", "Wrong", "dropped", "finished" }, log);
    }

    [Fact]
    public void PickAtScreenReturnsTheNearestObjectSkippingIgnoredOnesAndHonouringTheFilter()
    {
        PageScene();
        // Three touchables share one screen point, stacked along z; the one at z 0 is nearest.
        var near = Put<CTouchable>("near", 0, 0, 0).gameObject;
        var middle = Put<CTouchable>("middle", 0, 0, 10).gameObject;
        Put<CTouchable>("far", 0, 0, 20);
        Func<PickingHelper.PickAtScreen, string> pick = ev =>
        {
            ev.PickAt = Scr(5, 5);
            GameObject go = FuncEvent<PickingHelper.PickAtScreen, GameObject>.Call(ev);
            return go == null ? null : go.name;
        };

        Assert.Equal("near", pick(new PickingHelper.PickAtScreen()));
        // Ignored objects are skipped, and the ignored object is back on layer 0 after the pick.
        Assert.Equal("middle", pick(new PickingHelper.PickAtScreen { Ignore = new[] { near } }));
        Assert.Equal(0, near.layer);
        // The filter removes middle, so with near ignored the pick falls through to far; a filter
        // that rejects everything yields null.
        Assert.Equal("far", pick(new PickingHelper.PickAtScreen { Ignore = new[] { near }, Filter = go => go != middle }));
        Assert.Null(pick(new PickingHelper.PickAtScreen { Filter = go => false }));
    }

    [Fact]
    public void PickAtScreenRegionReturnsTheObjectsInACircle()
    {
        PageScene();
        // centre lies inside the 60-pixel circle, beside at 70 is still found, and away at 300 is
        // not.
        Put<CTouchable>("centre", 0, 0, 10);
        Put<CTouchable>("beside", 70, 0, 0);
        Put<CTouchable>("away", 300, 0);
        var found = new List<string>();
        Action<bool> pick = all => ActionEvent<PickingHelper.PickAtScreenRegion>.Call(new PickingHelper.PickAtScreenRegion
        {
            PickAt = Scr(0, 0),
            RegionRadius = 60,
            PickAll = all,
            Callback = gos => found.Add(string.Join(" ", Array.ConvertAll(gos, g => g.name)))
        });

        // PickAll returns every object found, beside before centre; without it only beside, the
        // one at z 0, comes back. The run after each call lets the callback fire before the next
        // pick.
        pick(true);
        Engine.Run(0.1f);
        pick(false);
        Engine.Run(0.1f);

        Assert.Equal(new[] { "beside centre", "beside" }, found);
    }

    [Fact]
    public void TheFirstCapsuleCastFindsTheObjectsInItsCircle()
    {
        MainCamera();
        Put<CTouchable>("centre", 0, 0, 10);
        Put<CTouchable>("away", 300, 0);
        var found = new List<string>();
        // Only the touchable at the origin is reported inside the 60-unit circle; the one at x 300
        // is not.
        CapsuleCastHelper.CastAt(Vector3.zero, 60, hits => found.AddRange(Array.ConvertAll(hits, c => c.name)));
        Engine.Run(0.1f);
        Assert.Equal(new[] { "centre" }, found);
    }
}
