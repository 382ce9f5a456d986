/*
 * Tests that connector components turn engine events into their event points. The components
 * covered are a page connector wired to page events by uid, animation-event, key, touch and
 * drag-and-drop connectors, and a screen-position watcher. Each test builds objects in the test
 * engine and records raised points with RecordAction. It then drives frames with Engine.Step or
 * Engine.Run and checks how often each point fired and with which object.
 */
using UnityEngine;
using Xunit;

public class ConnectorsTests : EngineTest
{
    [Fact]
    public void EventsConnectorRaisesItsPointsOnPageEventsByUid()
    {
        // The page event has uid "u-door" and name "Door", but the connector entry refers to it
        // only by uid. Raising it by name later must still reach that entry.
        Scene<Page>("page", p => p.Events.Add(new Page.PageEvent { Uid = "u-door", Name = "Door" }));
        var connector = Scene<CEventsConnector>("connector", c => c.PageEvents.Add(new CEventsConnector.PageEventEntry { EventUid = "u-door" }));
        var started = RecordAction.On(connector.OnStart, connector.gameObject);
        var enabled = RecordAction.On(connector.OnEnabled, connector.gameObject);
        var appear = RecordAction.On(connector.OnPageAppear, connector.gameObject);
        var teller = RecordAction.On(connector.OnTellerFinished, connector.gameObject);
        var door = RecordAction.On(connector.PageEvents[0].OnPageEvent, connector.gameObject);
        // The recorders are attached after the connector was created, so this re-enable is the
        // only OnEnabled they can see. Start runs on the following step.
        connector.gameObject.SetActive(false);
        connector.gameObject.SetActive(true);
        Engine.Step(0.02f);
        Page.I.RaiseEventByName("Door");
        Page.PageAppear.Call();
        GEvents.ActionEvent<TellerControl.TellerFinished>.Call(new TellerControl.TellerFinished());
        // PageAppear is called again while the connector is inactive, and appear is still expected
        // once, so an inactive connector raises nothing.
        connector.gameObject.SetActive(false);
        Page.PageAppear.Call();
        Assert.Single(started.Got);
        Assert.Single(enabled.Got);
        Assert.Equal(new[] { "connector" }, door.Got);
        Assert.Single(appear.Got);
        Assert.Single(teller.Got);
        // The page entries also appear in the connector's event point list. The last one is named
        // "Page - " plus the event's name and holds the very action object of the entry.
        var names = ((IEventsProvider)connector).EventPoints;
        Assert.Equal("Page - Door", names[names.Count - 1].Name);
        Assert.Same(connector.PageEvents[0].OnPageEvent, names[names.Count - 1].EventPoint);
    }

    [Fact]
    public void AnimationEventsKeysAndMessagesRaiseTheirPoints()
    {
        var actor = new GameObject("actor");
        var clip = new AnimationClip { name = "jump", length = 0.5f };
        // The clip's event at 0.2 s calls the CAnimationEvents function with "land" as its string,
        // so only the "land" entry may fire and "take-off" stays silent.
        clip.AddEvent(new AnimationEvent { time = 0.2f, functionName = CAnimationEvents.FuncName, stringParameter = "land" });
        var anim = actor.AddComponent<Animation>();
        anim.AddClip(clip, "jump");
        var events = actor.AddComponent<CAnimationEvents>();
        events.EventEntries.Add(new CAnimationEvents.EventEntry { EventName = "take-off" });
        events.EventEntries.Add(new CAnimationEvents.EventEntry { EventName = "land" });
        var takeOff = RecordAction.On(events.EventEntries[0].OnEvent, actor);
        var land = RecordAction.On(events.EventEntries[1].OnEvent, actor);
        anim.Play("jump");
        // At 0.1 s the event time of 0.2 s has not been reached; after another 0.2 s (0.3 s in
        // all) it has.
        Engine.Run(0.1f);
        Assert.Empty(land.Got);
        Engine.Run(0.2f);
        Assert.Equal(new[] { "actor" }, land.Got);
        Assert.Empty(takeOff.Got);

        var key = actor.AddComponent<CInputKeyListener>();
        var keyed = RecordAction.On(key.OnKey, actor);
        // One step lets the listener start before F4 goes down. F4 is then held through 0.1 s of
        // frames, yet exactly one OnKey is expected.
        Engine.Step(0.02f);
        Input.SetKey(KeyCode.F4, true);
        Engine.Run(0.1f);
        Input.SetKey(KeyCode.F4, false);
        Engine.Step(0.02f);
        Assert.Single(keyed.Got);

        var touchable = actor.AddComponent<CTouchable>();
        var dragged = actor.AddComponent<CDragAndDropEvents>();
        var touched = RecordAction.On(touchable.OnTouch, actor);
        var drag = RecordAction.On(dragged.OnStart, actor);
        // The perform and stop recorders share the start recorder's list, so all three drag points
        // land in one list and a count of 3 means each fired once.
        RecordAction.On(dragged.OnPerform, actor).Got = drag.Got;
        RecordAction.On(dragged.OnStop, actor).Got = drag.Got;
        actor.SendMessage("Touched");
        actor.SendMessage("OnDragStart");
        actor.SendMessage("OnDragPerform", (IDragDestination)null);
        actor.SendMessage("OnDragStop");
        Assert.Single(touched.Got);
        // The test expects a BoxCollider on the object after CTouchable was added to it.
        Assert.NotNull(actor.GetComponent<BoxCollider>());
        Assert.Equal(3, drag.Got.Count);
    }

    [Fact]
    public void ScreenPositionReportsEnteringAndLeavingOnce()
    {
        MainCamera(5);
        var watched = Make<CScreenPosition>("bird");
        watched.transform.position = new Vector3(-20, 0, 0);
        var came = RecordAction.On(watched.OnScreenIn, watched.gameObject);
        var left = RecordAction.On(watched.OnScreenOut, watched.gameObject);
        // The object moves in, out, back in and out again (x -20, 0, 1, 20, 0, 20), yet one
        // OnScreenIn and one OnScreenOut are expected in total.
        foreach (float x in new[] { -20f, 0f, 1f, 20f, 0f, 20f })
        {
            watched.transform.position = new Vector3(x, 0, 0);
            Engine.Step(0.02f);
        }
        Assert.Single(came.Got);
        Assert.Single(left.Got);
    }
}
