/*
 * Tests multitouch gestures and the helpers built around screen space. Gesture scenes hold a
 * camera, a TouchController and MTBehaviour. The mouse helpers from InputTests drive one finger,
 * and a touch marker from the injector device adds a second, fixed finger. Other tests check
 * VirtualPlane mapping and depth scaling, nearest-target transforms, path step offsets, randomized
 * motion within cells, holding an object at its clip's start, and the debug drawers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static InputTests;

public class GesturesTests : EngineTest
{
    // Camera, touches (the mouse and a touch marker for the second finger) and the gesture behaviour.
    TouchMarker GestureScene(List<Matrix4x4> transforms)
    {
        MainCamera();
        Scene("Input", typeof(TouchController));
        // The watcher is registered before MTBehaviour's scene is loaded, so the identity matrix
        // published on the first step is captured.
        Watch<MTBehaviour.TransformUpdated>(e => transforms.Add(e.CurrentMatrix));
        Scene("Gestures", typeof(MTBehaviour));
        Engine.Step(0.02f);
        return TouchController.GetDevice<InputDeviceInjector>().CreateTouchMarker();
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " != " + actual);
    }

    static void Press(float x, float y, bool down) { Mouse(new Vector3(x, y, 0), down); }

    [Fact]
    public void MTBehaviourTurnsOneTouchIntoPanAndTwoIntoRotationAndScaling()
    {
        var got = new List<Matrix4x4>();
        var finger = GestureScene(got);
        Assert.Equal(new[] { Matrix4x4.identity }, got);
        Assert.NotNull(MTInputState.I);

        // One finger dragged from (0,0) to (30,20) must move the origin by (30,20), and the
        // primary touch's delta must equal that move.
        InputTests.Mouse(0, 0, true);
        InputTests.Mouse(30, 20, true);
        Near(new Vector3(30, 20, 0), got[got.Count - 1].MultiplyPoint(Vector3.zero));
        Assert.Equal(new Vector2(30, 20), MTInputState.I.PrimaryTouch.Delta);
        InputTests.Mouse(30, 20, false);
        Engine.Step(0.02f);
        Assert.Empty(MTInputState.I.Touches);

        finger.Position = Scr(100, 0);
        finger.Begin();
        InputTests.Mouse(0, 0, true);
        // Seen from the fixed finger at Scr(100,0), the moving one goes from (-100,0) to (0,-100).
        // That is a 90° turn with equal length, so the x axis maps to (0,1) at scale 1. Moving on
        // to (100,-200) doubles the length to 200, so the x axis grows to length 2.
        InputTests.Mouse(100, -100, true);
        Matrix4x4 m = got[got.Count - 1];
        Near(Scr(100, 0), m.MultiplyPoint(Scr(70, -20)));   // the still finger's point before the turn (after the pan) stays under it
        Near(new Vector3(0, 1, 0), m.MultiplyVector(Vector3.right));
        InputTests.Mouse(100, -200, true);
        m = got[got.Count - 1];
        Assert.Equal(2f, m.MultiplyVector(Vector3.right).magnitude, 3);

        // The turn's angle from vectors of any length.
        Assert.Equal(-45f, MathUtils.AngleBetweenXYVectors(new Vector3(2, 0, 0), new Vector3(3, 3, 0)), 3);
    }

    [Fact]
    public void MTObjectControllerAppliesGesturesWithinItsLimitsAndRejectsOthers()
    {
        var picture = new GameObject("Picture", typeof(MeshRenderer), typeof(MeshFilter));
        picture.GetComponent<MeshFilter>().mesh = GeomUtils.CreatePlaneMesh(400, 300);
        picture.SetActive(false);
        // MaxScaling is set while the object is inactive, before it is switched on below.
        picture.AddComponent<MTObjectController>().MaxScaling = 3;
        picture.SetActive(true);
        var finger = GestureScene(new List<Matrix4x4>());

        // A one-finger drag is expected to leave the picture's position unchanged.
        Press(200, 150, true);
        Press(230, 170, true);
        Press(230, 170, false);
        Assert.Equal(Vector3.zero, picture.transform.localPosition);

        // With the second finger at (100,150), the moving one goes from 300 to 500, so the
        // distance grows from 200 to 400 and the scale to 2. The point under the fixed finger
        // stays put: x 0 goes to 100 - 2·100 = -100.
        finger.Position = new Vector2(100, 150);
        finger.Begin();
        Press(300, 150, true);
        Press(500, 150, true);
        Assert.Equal(2f, picture.transform.localScale.x, 3);
        Near(new Vector3(-100, 0, 0), picture.transform.localPosition);
        // At 900 the distance 800 would double the scale again to 4, past MaxScaling 3, so the
        // scale stays 2. The next move, 800 to 600, applies 0.75 and gives 1.5, so the refused
        // position still served as the new base.
        Press(900, 150, true);
        Assert.Equal(2f, picture.transform.localScale.x, 3);
        Press(700, 150, true);
        Assert.Equal(1.5f, picture.transform.localScale.x, 3);
    }

    // A ground plane seen from the front: its depth axis runs up the screen (800 wide, 600 deep, centre at the origin).
    static VirtualPlane Ground()
    {
        var plane = Scene("Ground", typeof(VirtualPlane)).GetComponent<VirtualPlane>();
        plane.transform.position = new Vector3(0, 0, 50);
        plane.transform.rotation = Quaternion.Euler(-90, 0, 0);
        plane.PlaneWidth = 800;
        plane.PlaneLength = 600;
        return plane;
    }

    [Fact]
    public void VirtualPlaneMapsAScreenPointToItsWorldAndNormalizedPositionAndDepth()
    {
        MainCamera();
        var plane = Ground();

        // Scr(100,150) hits the plane at world (100,150,50). The normalized x is (100+400)/800 =
        // 0.625, and y and depth are (150+300)/600 = 0.75. Scr(500,0) lies past the 400
        // half-width, so it hits the plane outside its region and reports depth -1.
        var hit = plane.TouchPlane(Scr(100, 150));
        var outside = plane.TouchPlane(Scr(500, 0));

        Assert.True(hit.IsTouched && hit.InRegion);
        Near(new Vector3(100, 150, 50), hit.WorldPosition);
        Assert.Equal(0.625f, hit.NormalizedPosition.x, 3);
        Assert.Equal(0.75f, hit.NormalizedPosition.y, 3);
        Assert.Equal(0.75f, hit.VirtualDepth, 3);
        Assert.True(outside.IsTouched);
        Assert.False(outside.InRegion);
        Assert.Equal(-1f, outside.VirtualDepth);
    }

    [Fact]
    public void VirtualPlaneHelperScalesItsObjectsByDepthAndReportsPlaneTouches()
    {
        MainCamera();
        Scene("Input", typeof(TouchController));
        Ground();
        var far = new GameObject("far").transform;
        far.position = new Vector3(0, 150, 50);
        far.localScale = new Vector3(2, 2, 1);
        var near = new GameObject("near").transform;
        near.position = new Vector3(0, -300, 50);
        // far sits at depth 0.75 and near at the front edge (y -300). The expected scales are 0.8
        // and 1, and far's own scale of 2 is replaced rather than multiplied.
        Scene<VirtualPlaneHelper>("Plane helper", h => h.AutoScale.AddRange(new[] { far, near }));
        var touched = Watch<VirtualPlaneHelper.PlaneTouched>();

        Engine.Step(0.02f);
        InputTests.Tap(100, 150);
        // The second tap falls outside the plane's region, so only one PlaneTouched is expected.
        InputTests.Tap(500, 0);

        Assert.Equal(0.8f, far.localScale.x, 3);
        Assert.Equal(1f, near.localScale.x, 3);
        Assert.Single(touched);
        Near(new Vector3(100, 150, 50), touched[0].PlaneWorldPoint);
        Assert.Equal(0.75f, touched[0].VirtualDepth, 3);
    }

    [Fact]
    public void ScaleByDepthScalesItsTransformsByTheirDepth()
    {
        var mid = new GameObject("mid").transform;
        mid.position = new Vector3(0, 0, 50);
        var back = new GameObject("back").transform;
        back.position = new Vector3(0, 0, 150);
        var scaler = Make<ScaleByDepth>();
        scaler.ControlledTransform = new List<Transform> { mid, back };

        // One step sets the scales. The transform at z 50 is expected at 0.625 and the one at z
        // 150 at 0.25.
        Engine.Step(0.02f);

        Assert.Equal(0.625f, mid.localScale.x, 3);
        Assert.Equal(0.25f, back.localScale.y, 3);
    }

    [Fact]
    public void TransformByPositionTurnsAndScalesTowardTheNearestTarget()
    {
        var near = new GameObject("near").transform;
        near.position = new Vector3(100, 0, 0);
        near.rotation = Quaternion.Euler(0, 0, 90);
        near.localScale = new Vector3(2, 3, 1);
        var far = new GameObject("far").transform;
        far.position = new Vector3(-300, 0, 0);
        var walker = Make<TransformByPosition>();
        walker.Targets = new List<Transform> { far, near };
        Engine.Step(0.02f);

        // At x 50 the walker is nearer to near (50 away) than to far (350 away). It takes half of
        // near's turn and scale: 45°, 1.5 and 2, between identity and near's 90°, 2 and 3.
        walker.transform.position = new Vector3(50, 0, 0);
        Engine.Step(0.02f);

        Assert.Equal(45f, walker.transform.rotation.eulerAngles.z, 2);
        Assert.Equal(1.5f, walker.transform.localScale.x, 3);
        Assert.Equal(2f, walker.transform.localScale.y, 3);
    }

    [Fact]
    public void LocalOffsetGivesAPathStepItsPoint()
    {
        var step = new GameObject("step").transform;
        step.position = new Vector3(10, 20, 5);
        var offset = new GameObject("offset").AddComponent<LocalOffset>();
        offset.transform.parent = step;
        offset.transform.localPosition = new Vector3(30, 0, 0);
        offset.Offset = new Vector2(0, -15);

        // The offset object sits at world (40,20,5), and its Offset of (0,-15) brings y down to 5
        // in the expected step position.
        Near(new Vector3(40, 5, 4.9f), CSimplePath.GetStepPosition(step.gameObject));
    }

    [Fact]
    public void RandomizedMotionWandersAmongTheFreeCells()
    {
        MainCamera();
        UnityEngine.Random.InitState(7);
        var go = new GameObject("bug");
        go.transform.position = new Vector3(300, 0, 0);
        go.SetActive(false);
        var space = go.AddComponent<UniformSpaceProvider>();
        space.CellWidth = 256;
        space.CellHeight = 192;
        // The closed region covers x -512 to 0 over the whole height. The object starting at x 300
        // must stay within x 0 to 512 and y -384 to 384 while still visiting several cells.
        space.ClosedRegions = new[] { new Rect(-512, -384, 512, 768) };
        go.AddComponent<RandomizedMotion>();
        go.SetActive(true);

        var seen = new List<Vector3>();
        for (int i = 0; i < 100; i++)
        {
            Engine.Run(0.1f, 0.05f);
            seen.Add(go.transform.position);
        }

        Assert.All(seen, p => Assert.True(p.x >= 0 && p.x <= 512 && p.y >= -384 && p.y <= 384, p.ToString()));
        Assert.True(seen.FindAll(p => p.x > 256).Count > 0 && seen.FindAll(p => p.x < 256).Count > 0);
        Assert.True(seen.FindAll(p => p.y > 0).Count > 0 && seen.FindAll(p => p.y < -192).Count > 0);

        // The cells cover the camera's whole view, on a wide screen too; a region crossing a cell like a plus closes it.
        List<Rect> cells = DiscreteSpaceUtils.GenerateCells(space.GetSpace(), r => r);
        // Cells of 256 by 192 over a 1024 by 768 view give 4 by 4 = 16 cells, the last ending at y
        // 384.
        Assert.Equal(16, cells.Count);
        Assert.Equal(384f, cells[cells.Count - 1].yMax);
        Screen.width = 1366;
        Assert.Equal(1366f, DiscreteSpaceUtils.GetDefaultCameraBounds(Camera.main).size.x, 2);
        // The two rectangles cross like a plus: neither contains a corner of the other, yet they
        // count as overlapping.
        Assert.True(MathUtils.RectanglesIsOverlap(new Rect(0, -10, 100, 20), new Rect(40, -50, 20, 100)));
    }

    [Fact]
    public void SetToAnimationTimeHoldsTheObjectAtItsClipsStart()
    {
        var clip = new AnimationClip { name = "wave", length = 1 };
        // The event at 0.1 s calls "Touched", which raises CTouchable.OnTouch. The held object is
        // expected not to play or fire it, and the free one is expected to fire it.
        clip.AddEvent(new AnimationEvent { time = 0.1f, functionName = "Touched" });
        Func<bool, CTouchable> make = hold =>
        {
            var go = new GameObject("waving");
            go.SetActive(false);
            go.AddComponent<Animation>().clip = clip;
            if (hold) go.AddComponent<SetToAnimationTime>();
            var touchable = go.AddComponent<CTouchable>();
            go.SetActive(true);
            return touchable;
        };
        var held = make(true);
        var free = make(false);

        Engine.Run(0.5f);

        Assert.False(held.animation.IsPlaying("wave"));
        Assert.Equal(0f, held.animation["wave"].time);
        Assert.False(held.OnTouch.IsRaised);
        Assert.True(free.OnTouch.IsRaised);
    }

    [Fact]
    public void DebugDrawersRunWithoutErrors()
    {
        var console = Console.Out;
        var output = new System.IO.StringWriter();
        // Console output is captured so that logged exceptions or errors can be searched for. The
        // finally block restores the original writer even if the scene throws.
        Console.SetOut(output);
        try
        {
            var finger = GestureScene(new List<Matrix4x4>());
            var cam = Camera.main.gameObject;
            cam.SetActive(false);
            cam.AddComponent<TouchDeviceDebugDrawer>();
            cam.AddComponent<MTBehaviourDebugDrawer>();
            cam.SetActive(true);
            Input.SetTouches(new Touch { fingerId = 1, position = new Vector2(100, 100), phase = TouchPhase.Began });
            finger.Position = new Vector2(300, 300);
            finger.Begin();
            Press(100, 100, true);
            Press(150, 120, true);
            Press(150, 120, false);
            Engine.Run(0.2f);
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.DoesNotContain("Exception", output.ToString());
        Assert.DoesNotContain("Error", output.ToString());
    }
}
