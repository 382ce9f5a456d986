/*
 * Tests the path-following and tweening components by building objects in code, advancing
 * simulated time with Engine.Run or Engine.Step, and checking positions, facing, callbacks and
 * recorded event names. A touch is made by projecting a world point through the main camera to
 * screen coordinates and raising a TouchBegan input event, so a step is hit only if it sits under
 * that pixel. Point makes bare transforms for path data, and Near compares vectors with a small
 * tolerance because tweened positions are checked near their targets, not exactly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class PathsTests : EngineTest
{
    static Transform Point(float x, float y)
    {
        var t = new GameObject("point").transform;
        t.position = new Vector3(x, y, 0);
        return t;
    }

    /// <summary>
    /// Vectors count as equal when they are less than 0.001 apart; e.g. (2, 1, -0.1) against
    /// (2.0004, 1, -0.1) passes.
    /// </summary>
    static bool Near(Vector3 a, Vector3 b) { return (a - b).magnitude < 1e-3f; }

    [Fact]
    public void SimplePathWalksStepByStepOnTouchesAndRejectsWrongSteps()
    {
        var cam = MainCamera(5);
        Scene<PickingHelper>("picking");
        var walker = new GameObject("walker");
        walker.transform.position = new Vector3(-4, 0, 0);
        var steps = new List<GameObject>();
        // Three steps at x -2, 0 and 2 on y 1, all to the right of the walker at x -4; step i is
        // named "step" + i, which are the names the recorders report.
        foreach (float x in new[] { -2f, 0f, 2f })
        {
            var step = new GameObject("step" + steps.Count);
            step.transform.position = new Vector3(x, 1, 0);
            steps.Add(step);
        }
        // Only the last step overrides the move time, to 0.5 s against the path's 0.2 s, which is
        // why the path has not finished 0.3 s after step 2 is touched.
        steps[2].AddComponent<CSimplePathStep>().OverrideMoveTime = 0.5f;
        var path = Scene<CSimplePath>("path", p => { p.PathWalker = walker; p.PathSteps = steps; p.MoveTime = 0.2f; });
        var pathObject = path.gameObject;
        // Each recorder collects the object names reported by one path event; the assertions
        // compare these lists with names such as "step0" or "path".
        var begun = RecordAction.On(path.OnStepBegin, pathObject);
        var done = RecordAction.On(path.OnStepDone, pathObject);
        var finished = RecordAction.On(path.OnDone, pathObject);
        var wrong = RecordAction.On(path.OnWrongSelected, pathObject);
        // Projects the step's world position to a screen point and raises a touch there, so the
        // path sees a touch on that step.
        void Touch(int i)
        {
            Vector3 screen = cam.WorldToScreenPoint(steps[i].transform.position);
            InputEvents.TouchBegan.Call(new InputEvents.TouchBegan { Position = new Vector2(screen.x, screen.y) });
        }

        // Step 1 before step 0 is out of order: the path reports OnWrongSelected with its own name
        // and no step begins.
        Touch(1);
        Assert.Equal(new[] { "path" }, wrong.Got);
        Touch(0);
        // This second touch on step 1 comes while the walker is still moving to step 0; begun
        // still holds only step0 and the final Assert.Single shows it was not counted as wrong
        // either.
        Touch(1);
        Assert.Equal(new[] { "step0" }, begun.Got);
        Engine.Run(0.3f);
        // The walker ends on the step's x and y but at z -0.1, 0.1 off the steps' z of 0.
        Assert.True(Near(new Vector3(-2, 1, -0.1f), walker.transform.position));
        Assert.Equal(new[] { "step0" }, done.Got);
        Touch(1);
        Engine.Run(0.3f);
        Touch(2);
        Engine.Run(0.3f);
        // Step 2 uses its own 0.5 s, so 0.3 s after its touch the walk is still under way and
        // OnDone has not fired.
        Assert.Empty(finished.Got);
        Engine.Run(0.3f);
        Assert.Equal(new[] { "step0", "step1", "step2" }, done.Got);
        Assert.Equal(new[] { "path" }, finished.Got);
        Assert.True(Near(new Vector3(2, 1, -0.1f), walker.transform.position));
        // Two line renderers are expected for the three moves; lines[1] joins step1 at (0, 1) to
        // step2 at (2, 1), at the walker's z of -0.1.
        var lines = pathObject.GetComponentsInChildren<LineRenderer>();
        Assert.Equal(2, lines.Length);
        Assert.True(Near(new Vector3(0, 1, -0.1f), lines[1].positions[0]) && Near(new Vector3(2, 1, -0.1f), lines[1].positions[1]));
        Assert.Single(wrong.Got);
    }

    [Fact]
    public void PathMoveAndPathWalkerFollowTheirPoints()
    {
        // An L-shaped path: 2 units right, then 2 units up.
        var path = new[] { Point(0, 0), Point(2, 0), Point(2, 2) };
        var move = Scene<CPathMove>("mover", m => { m.Path = path; m.Time = 0.3f; });
        var mover = move.gameObject;
        var completed = RecordAction.On(move.OnComplete, mover);
        // Halfway through the 0.3 s move the mover has left the origin; after 0.4 s in total it
        // sits on the last point and OnComplete has fired once.
        Engine.Run(0.15f);
        Assert.NotEqual(Vector3.zero, mover.transform.position);
        Engine.Run(0.25f);
        Assert.True(Near(new Vector3(2, 2, 0), mover.transform.position));
        Assert.Equal(new[] { "mover" }, completed.Got);

        // WalkOnStart is off, so the walker waits for StartWalk; at speed 10 the 4-unit path takes
        // about 0.4 s, inside the 0.6 s run below, and LoopType none stops it at the last point.
        var walker = Scene<PathWalker>("walker", w => { w.WalkOnStart = false; w.Speed = 10f; w.LoopType = iTween.LoopType.none; w.WayPoints.AddRange(path); });
        bool arrived = false;
        Engine.Step(0.02f);
        walker.StartWalk(() => arrived = true);
        Engine.Run(0.1f);
        // After 0.1 s, about 1 unit, the walker is on the first leg heading +x, so its right axis
        // points along x; at the end it faces the second leg, along +y.
        Assert.True(walker.transform.right.x > 0.9f);
        Engine.Run(0.5f);
        Assert.True(arrived);
        Assert.True(Near(new Vector3(2, 2, 0), walker.transform.position));
        Assert.True(walker.transform.right.y > 0.9f);
    }

    [Fact]
    public void TweenHelperMovesAlongPathsBackAndScalesWithCallbacks()
    {
        var helper = Make<iTweenHelper>("helper");
        var log = new List<string>();
        int updates = 0;
        // A 0.2 s move run for 0.3 s: OnUpdate must fire on more than five frames and the
        // completion callback adds "moved".
        helper.MoveTo(new Vector3(3, 0, 0), new TweenData { Time = 0.2f, OnUpdate = () => updates++ }, () => log.Add("moved"));
        Engine.Run(0.3f);
        Assert.True(Near(new Vector3(3, 0, 0), helper.transform.position));
        Assert.True(updates > 5);
        var path = new[] { Point(3, 0), Point(3, 3), Point(0, 3) };
        // Speed is given instead of Time: at 30 units per second the 6-unit path, 3 up and 3 left,
        // takes about 0.2 s, well inside the 0.4 s run.
        helper.MoveToPath(path, new TweenData { Speed = 30f }, false, () => log.Add("path"));
        Engine.Run(0.4f);
        Assert.True(Near(new Vector3(0, 3, 0), helper.transform.position));
        // The reverse walk starts at the last point (0, 3) and ends on the first point (3, 0).
        helper.MoveToPathReverse(path, new TweenData { Time = 0.2f }, () => log.Add("back"));
        Engine.Run(0.3f);
        Assert.True(Near(new Vector3(3, 0, 0), helper.transform.position));
        helper.ScaleTo(new Vector3(2, 2, 2), new TweenData { Time = 0.2f }, null);
        Engine.Run(0.3f);
        // The scale is compared exactly, so the scale tween must end on its target value.
        Assert.Equal(new Vector3(2, 2, 2), helper.transform.localScale);
        // ScaleTo was given a null callback, so the log keeps just the three entries in call
        // order.
        Assert.Equal(new[] { "moved", "path", "back" }, log);
        // A zero duration is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => helper.ScaleTo(Vector3.one, new TweenData { Time = 0f }, null));
    }

    [Fact]
    public void DottedLineLaysSizedColouredDotsAndReusesThem()
    {
        var line = Scene<DotedLineDrawer>("line", d => d.DotMaterial = new Material(Shader.Find("Unlit/Transparent")));
        var drawer = line.gameObject;
        // A 100-unit line: the first dot sits on the start point, dots are 20 across and 25 apart,
        // at least four of them, and the last lies at or past x 100.
        line.SetLine(Vector3.zero, new Vector3(100, 0, 0), DotedLineDrawer.DefaultLine(10f, 20f, Color.red));
        var dots = drawer.GetComponentsInChildren<MeshRenderer>();
        Assert.True(dots.Length >= 4);
        Assert.Equal(Vector3.zero, dots[0].transform.position);
        Assert.Equal(new Vector3(20, 20, 1), dots[0].transform.localScale);
        Assert.Equal(new Vector3(25, 0, 0), dots[1].transform.position);
        // The first dot has alpha 0.9 and the last is fainter, so transparency grows along the
        // line while the red colour is kept.
        Assert.Equal(0.9f, dots[0].material.color.a, 3);
        Assert.True(dots[dots.Length - 1].material.color.a < 0.9f);
        Assert.Equal(Color.red.r, dots[1].material.color.r);
        Assert.True(dots[dots.Length - 1].transform.position.x >= 100f);

        // After ClearLine no active renderer is found, yet the child count checked below still
        // equals the first line's dot count, so the dots stay as children and are reused.
        line.ClearLine();
        Assert.Empty(drawer.GetComponentsInChildren<MeshRenderer>());
        // A 30-unit line needs fewer dots, and every dot it shows must be one of the first line's
        // objects.
        line.SetLine(Vector3.zero, new Vector3(0, 30, 0), DotedLineDrawer.DefaultLine(10f, 20f, Color.red));
        var reused = drawer.GetComponentsInChildren<MeshRenderer>();
        Assert.Equal(drawer.transform.childCount, dots.Length);
        Assert.All(reused, d => Assert.Contains(d, dots));
    }

    [Fact]
    public void TweenSamplesMoveAndTurnTheirObjects()
    {
        var mover = Make<MoveSample>("move");
        var turner = Make<RotateSample>("rotate");
        // The samples start on their own; 1.2 s in, the mover is at (2, 0, 0).
        Engine.Run(1.2f);
        Assert.True(Near(new Vector3(2, 0, 0), mover.transform.position));
        Engine.Run(0.22f);
        // After 1.42 s in total the turner's forward points along -y, within 0.01.
        Assert.True((turner.transform.forward - new Vector3(0, -1, 0)).magnitude < 0.01f);
        Engine.Run(1f);
        // A further second later the mover has come back below x 2.
        Assert.True(mover.transform.position.x < 2f);
    }
}
