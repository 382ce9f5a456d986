using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static GEvents;
using static InputTests;

public class GesturesTests : EngineTest, IDisposable
{
    readonly List<ISubscriber> m_subs = new List<ISubscriber>();

    void IDisposable.Dispose()
    {
        m_subs.ForEach(s => s.Unsubscribe());
        Dispose();
    }

    // Camera, touches (the mouse and a touch marker for the second finger) and the gesture behaviour.
    TouchMarker GestureScene(List<Matrix4x4> transforms)
    {
        MainCamera();
        Obj("Input", typeof(TouchController));
        m_subs.Add(GEvents.I.Subscribe<MTBehaviour.TransformUpdated>(e => transforms.Add(e.CurrentMatrix)));
        Obj("Gestures", typeof(MTBehaviour));
        Engine.Step(0.02f);
        return TouchController.GetDevice<InputDeviceInjector>().CreateTouchMarker();
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " != " + actual);
    }

    static void Press(float x, float y, bool down)
    {
        Input.SetMousePosition(new Vector3(x, y, 0));
        Input.SetMouseButton(0, down);
        Engine.Step(0.02f);
    }

    [Fact]
    public void MTBehaviourTurnsOneTouchIntoPanAndTwoIntoRotationAndScaling()
    {
        var got = new List<Matrix4x4>();
        var finger = GestureScene(got);
        Assert.Equal(new[] { Matrix4x4.identity }, got);
        Assert.NotNull(MTInputState.I);

        Mouse(0, 0, true);
        Mouse(30, 20, true);
        Near(new Vector3(30, 20, 0), got[got.Count - 1].MultiplyPoint(Vector3.zero));
        Assert.Equal(new Vector2(30, 20), MTInputState.I.PrimaryTouch.Delta);
        Mouse(30, 20, false);
        Engine.Step(0.02f);
        Assert.Empty(MTInputState.I.Touches);

        finger.Position = Scr(100, 0);
        finger.Begin();
        Mouse(0, 0, true);
        Mouse(100, -100, true);
        Matrix4x4 m = got[got.Count - 1];
        Near(Scr(100, 0), m.MultiplyPoint(Scr(70, -20)));   // the still finger's point before the turn (after the pan) stays under it
        Near(new Vector3(0, 1, 0), m.MultiplyVector(Vector3.right));
        Mouse(100, -200, true);
        m = got[got.Count - 1];
        Assert.Equal(2f, m.MultiplyVector(Vector3.right).magnitude, 3);
    }

    [Fact]
    public void MTObjectControllerAppliesGesturesWithinItsLimitsAndRejectsOthers()
    {
        var picture = new GameObject("Picture", typeof(MeshRenderer), typeof(MeshFilter));
        picture.GetComponent<MeshFilter>().mesh = GeomUtils.CreatePlaneMesh(400, 300);
        picture.SetActive(false);
        picture.AddComponent<MTObjectController>().MaxScaling = 3;
        picture.SetActive(true);
        var finger = GestureScene(new List<Matrix4x4>());

        Press(200, 150, true);
        Press(230, 170, true);
        Press(230, 170, false);
        Assert.Equal(Vector3.zero, picture.transform.localPosition);

        finger.Position = new Vector2(100, 150);
        finger.Begin();
        Press(300, 150, true);
        Press(500, 150, true);
        Assert.Equal(2f, picture.transform.localScale.x, 3);
        Near(new Vector3(-100, 0, 0), picture.transform.localPosition);
        Press(900, 150, true);
        Assert.Equal(2f, picture.transform.localScale.x, 3);
        Press(700, 150, true);
        Assert.Equal(1.5f, picture.transform.localScale.x, 3);
    }
}
