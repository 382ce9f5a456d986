/*
 * Tests progress indicators: a radial disc driven by a progress helper, a complex indicator that
 * fills only inside its active zone and moves along a bar, and a multi-zone indicator reporting
 * zone changes. The tests build hosts with MechanicsScene helpers (Go, Clip, On, Log, Events).
 * They read how much of the disc is drawn from its mesh and compare fill, sounds and events at set
 * times.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class IndicatorsTests : MechanicsScene
{
    // Share of the progress disc drawn: the second layer's triangles over the 30 of the full disc.
    static float Drawn(GameObject indicator)
    {
        // A triangle takes three indices, so 30 triangles give 90 entries and a full disc reads 1.
        return indicator.transform.GetChild(1).GetComponent<MeshFilter>().mesh.triangles.Length / 90f;
    }

    [Fact]
    public void RadialIndicatorFillsFiresProgressDoneOnceAndDrainsWithTheResetSound()
    {
        var played = new List<AudioClip>();
        // Any PlaySingle request is recorded instead of played, so the reset sound can be checked.
        var sub = GEvents.I.Subscribe<SoundCalls.PlaySingle, AudioSource>(e => { played.Add(e.Clip); return null; });
        var host = Go("indicator");
        var look = host.AddComponent<RadialProgressIndicatorLook>();
        look.Settings.ProgressResetSound = Clip("reset");
        host.AddComponent<RadialProgressIndicator>().LookSettings = look;
        var step = host.AddComponent<AudioSource>();
        step.clip = Clip("step", 100);
        On(host);
        var radial = host.GetComponent<RadialProgressIndicator>();
        // The helper fills over ProgressTime 1 s and drains over ResetProgressTime 0.5 s. run
        // steps 1/60 s frames and updates the helper after each one.
        var helper = new RadialProgressIndicator.IndicatorProgressHelper { Indicator = radial.Controller, StepSound = step, ProgressTime = 1f, ResetProgressTime = 0.5f };
        int done = 0;
        helper.ProgressDone += () => done++;
        System.Action<float> run = t => { for (float s = 0; s < t; s += 1f / 60f) { Engine.Step(1f / 60f); helper.Update(); } };
        GameObject disc = radial.Controller.GetGameObject();
        Assert.Equal(0f, Drawn(disc));

        helper.StartProgress();
        Assert.True(step.isPlaying);
        run(0.5f);
        Assert.InRange(Drawn(disc), 0.45f, 0.55f);
        // After 1.1 s in all the disc is full, the progress is 1 and the step sound has stopped.
        run(0.6f);
        Assert.Equal(1f, radial.Controller.Progress);
        Assert.Equal(1f, Drawn(disc));
        Assert.False(step.isPlaying);
        run(0.3f);
        // ProgressDone fires once, even though the disc stays full for another 0.3 s.
        Assert.Equal(1, done);
        helper.StopProgress();
        // A quarter second of the 0.5 s drain leaves about half the disc, with no reset sound yet.
        run(0.25f);
        Assert.InRange(Drawn(disc), 0.4f, 0.6f);
        Assert.Empty(played);
        run(0.3f);
        sub.Unsubscribe();
        Assert.Equal(0f, Drawn(disc));
        // Once fully drained, the reset sound was requested exactly once.
        Assert.Equal(new[] { look.Settings.ProgressResetSound }, played);

        // With its own textures and auto size the disc is as wide as the texture.
        var own = new RadialProgressIndicatorLook.LookSettings { AutoTextures = false, AutoSize = true, Textures = new List<Texture2D> { new Texture2D(64, 64), new Texture2D(64, 64) } };
        Assert.Equal(32f, RadialProgressIndicator.CreateInstance(Go("own"), own).GetGameObject().transform.localScale.x);
    }

    [Fact]
    public void ComplexIndicatorFillsInTheActiveZoneDrainsOutsideAndMovesAlongItsBar()
    {
        var host = Go("complex");
        var look = host.AddComponent<ComplexIndicatorLook>();
        look.ZoneIndicatorLook.ElementsMaterial = new Material(Shader.Find("Diffuse"));
        look.RadialIndicatorLook.ProgressStepSound = Clip("step", 100);
        var ci = host.AddComponent<ComplexIndicator>();
        ci.IndicatorLook = look;
        ci.TargetTime = 1f;
        ci.ResetTargetTime = 0.5f;
        Log((ci.ProgressDone, "done"));
        On(host);
        Engine.Step(0.02f);
        GameObject disc = host.transform.GetChild(0).gameObject;
        Assert.Equal("Progress Indicator", disc.name);
        // At its starting position the disc sits at x -140.
        Assert.Equal(-140f, disc.transform.position.x, 3);

        // Setting TargetPosition moves the disc at once, before any step runs.
        ci.TargetPosition = 0.5f;
        Assert.Equal(0f, disc.transform.position.x, 3);
        Engine.Step(0.02f);
        Assert.True(host.audio.isPlaying);
        Engine.Run(0.5f);
        Assert.InRange(Drawn(disc), 0.45f, 0.6f);
        Engine.Run(0.6f);
        Assert.Equal(new[] { "done" }, Events);
        Assert.Equal(1f, Drawn(disc));
        Assert.False(host.audio.isPlaying);
        Engine.Run(0.3f);
        // Moving to 0.9 leaves the active zone, so the full disc drains instead of filling.
        ci.TargetPosition = 0.9f;
        Assert.Equal(140f, disc.transform.position.x, 3);
        Engine.Run(0.25f);
        Assert.InRange(Drawn(disc), 0.4f, 0.6f);
        Engine.Run(0.3f);
        Assert.Equal(0f, Drawn(disc));
        // Draining to zero does not raise ProgressDone a second time.
        Assert.Equal(new[] { "done" }, Events);
    }

    [Fact]
    public void MultiZoneIndicatorRaisesEnterStayAndLeaveAndMovesItsSlider()
    {
        var host = Go("multi");
        var multi = host.AddComponent<MultiZoneIndicator>();
        // The offsets 0.3, 0.7 and 1 set up three zones on the 0 to 1 track.
        multi.Settings.Zones = new List<MultiZoneIndicator.ZoneEntry> {
            new MultiZoneIndicator.ZoneEntry { Index = 0, Offset = 0.3f }, new MultiZoneIndicator.ZoneEntry { Index = 1, Offset = 0.7f },
            new MultiZoneIndicator.ZoneEntry { Index = 2, Offset = 1f } };
        multi.LookSettings.IndicatorMaterial = new Material(Shader.Find("Diffuse"));
        var slider = Go("slider");
        multi.ControlledTransform = slider.transform;
        On(host, slider);
        var controller = multi.Controller;
        controller.EnterZone += i => Events.Add("enter" + i);
        controller.LeaveZone += i => Events.Add("leave" + i);
        controller.StayInZone += i => Events.Add("stay" + i);
        Engine.Step(0.02f);
        // No zone event is expected before the position first changes.
        Assert.Empty(Events);

        controller.Position = 0.1f;
        Engine.Step(0.02f);
        controller.Position = 0.5f;
        Assert.Equal(0f, slider.transform.position.x, 3);
        controller.Position = 0.6f;
        Engine.Step(0.02f);
        controller.Position = 1f;
        Assert.Equal(238f, slider.transform.position.x, 3);
        // Moving through 0.1, 0.5, 0.6 and 1 crosses from zone 0 into 1 and then 2, with each
        // enter followed by stay and leave in order.
        Assert.Equal(new[] { "enter0", "stay0", "leave0", "enter1", "stay1", "leave1", "enter2" }, Events);
    }
}
