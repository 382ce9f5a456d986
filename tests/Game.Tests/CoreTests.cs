/*
 * Tests the global event bus GEvents with action, function and async events, handler requirements
 * and host filters. It also tests AppLaunchState across scene loads and RoutineManager's stepping
 * of nested coroutines. Handlers subscribe either as lambdas through GEvents.I, or as
 * [EventHandler] methods on a MonoBehaviour that sits next to an AutoSubscriber. Each test
 * unsubscribes or removes what it registered, so later tests start from a bus without its
 * handlers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static GEvents;

public class CoreTests : EngineTest
{
    /// <summary>
    /// Ping delivers a value to every handler, Ask returns an int from its handler, and Slow is run
    /// as coroutines. MustHandle is marked as requiring a handler.
    /// </summary>
    public class Ping : ActionEvent<Ping> { public int Value; }
    public class Ask : FuncEvent<Ask, int> { public int Value; }
    public class Slow : AsyncEvent<Slow> { }
    [EventDescription(HandlerRequirement = HandlerRequirementType.Required)]
    public class MustHandle : ActionEvent<MustHandle> { }

    public class PingListener : MonoBehaviour
    {
        public List<int> Got = new List<int>();
        /// <summary>
        /// Reached without an explicit Subscribe call, through the AutoSubscriber added to the same
        /// object.
        /// </summary>
        [EventHandler] void OnPing(Ping p) { Got.Add(p.Value); }
    }

    [Fact]
    public void EventBusReachesSubscribedAndAutoSubscribedHandlers()
    {
        var got = new List<int>();
        ISubscriber once = null;
        // The handler unsubscribes itself during its first call, so the bus must allow removal
        // while it dispatches. `once` is assigned before Ping.Call can reach the lambda.
        once = GEvents.I.Subscribe<Ping>(p => once.Unsubscribe());
        var sub = GEvents.I.Subscribe<Ping>(p => got.Add(p.Value));
        var go = new GameObject("listener");
        var listener = go.AddComponent<PingListener>();
        go.AddComponent<AutoSubscriber>();
        Ping.Call(new Ping { Value = 1 });
        // Deactivating the listener's object stops delivery to it: the lambda gets 1 and 2, the
        // listener only 1.
        go.SetActive(false);
        Ping.Call(new Ping { Value = 2 });
        sub.Unsubscribe();
        Assert.Equal(new[] { 1, 2 }, got);
        Assert.Equal(new[] { 1 }, listener.Got);

        var fsub = GEvents.I.Subscribe<Ask, int>(a => a.Value * 2);
        Assert.Equal(42, Ask.Call(new Ask { Value = 21 }));
        fsub.Unsubscribe();

        int steps = 0;
        bool done = false;
        // With no async handler subscribed, draining the prepared routine still runs the
        // completion callback.
        var idle = Slow.Prepare(s => done = true);
        while (idle.MoveNext()) { }
        Assert.True(done);
        done = false;
        // The handler's routine yields three times. Draining Slow's routine runs all three steps
        // and then the callback, so steps ends at 3 and done is true.
        var asub = GEvents.I.SubscribeAsync<Slow>(s => Count(() => steps++));
        var routine = Slow.Prepare(s => done = true);
        while (routine.MoveNext()) { }
        asub.Unsubscribe();
        Assert.Equal(3, steps);
        Assert.True(done);
    }

    static IEnumerator Count(System.Action step)
    {
        for (int i = 0; i < 3; i++) { step(); yield return null; }
    }

    [Fact]
    public void RequiredEventWithoutHandlerThrowsAndFiltersStopCalls()
    {
        // This filter empties the host list, so the required event finds no handler and Call
        // throws EventRequirementException.
        GEvents.I.RegisterEventsFilter<MustHandle>(0, (e, hosts) => hosts.Clear());
        Assert.Throws<EventRequirementException>(() => MustHandle.Call());

        var a = new GameObject("a").AddComponent<PingListener>();
        a.gameObject.AddComponent<AutoSubscriber>();
        var b = new GameObject("b").AddComponent<PingListener>();
        b.gameObject.AddComponent<AutoSubscriber>();
        // The filter drops host a from this call's recipients, so only b records 7.
        var filter = GEvents.I.RegisterEventsFilter<Ping>(0, (p, hosts) => hosts.Remove(a));
        Ping.Call(new Ping { Value = 7 });
        GEvents.I.RemoveEventsFilter(filter);
        Assert.Empty(a.Got);
        Assert.Equal(new[] { 7 }, b.Got);
    }

    [Fact]
    public void AppLaunchSurvivesLoadsCountsLaunchesAndKeepsOneInstance()
    {
        int justLaunched = 0;
        var launches = new List<int>();
        var s1 = GEvents.I.Subscribe<AppLaunchState.AppJustLaunched>(e => justLaunched++);
        var s2 = GEvents.I.Subscribe<AppLaunchState.MainMenuShowed>(e => launches.Add(e.LaunchNumber));
        // Each load of level 0 builds a new AppLaunchState. The test expects AppJustLaunched once
        // and MainMenuShowed on each load with launch numbers rising by one. Only one
        // AppLaunchState may remain afterwards.
        Engine.RegisterScene("Menu", () => new GameObject("launch").AddComponent<AppLaunchState>());
        Application.LoadLevel(0);
        Engine.Run(0.1f);
        Application.LoadLevel(0);
        Engine.Run(0.1f);
        s1.Unsubscribe();
        s2.Unsubscribe();
        Assert.Equal(1, justLaunched);
        Assert.Equal(2, launches.Count);
        Assert.Equal(launches[0] + 1, launches[1]);
        Assert.Single(Object.FindObjectsOfType(typeof(AppLaunchState)));
    }

    [Fact]
    public void RoutineManagerStepsNestedRoutinesAndStopsByMarker()
    {
        var log = new List<string>();
        var manager = new RoutineManager();
        manager.RunRoutine(Outer(log), "a");
        manager.RunRoutine(Inner(log, "b"), "b");
        // The first Update logs "outer" and "b0", and the Inner nested in a starts only on a later
        // frame, so a0 follows b0. Stopping "b" keeps b1 out of the log. Counting the Updates that
        // return true gives four frames, the first included.
        manager.Update();
        manager.StopRoutines("b");
        int frames = 1;
        while (manager.Update()) frames++;
        Assert.Equal(new[] { "outer", "b0", "a0", "a1", "after" }, log);
        Assert.Equal(4, frames);

        // routines that start and stop others while they run
        log.Clear();
        // A routine started from inside another routine during Update still runs (c0, c1).
        // Stopping "d" from an earlier routine removes d before it logs anything.
        manager.RunRoutine(Act(() => manager.RunRoutine(Inner(log, "c"), "c")));
        manager.RunRoutine(Act(() => manager.StopRoutines("d")));
        manager.RunRoutine(Inner(log, "d"), "d");
        while (manager.Update()) { }
        Assert.Equal(new[] { "c0", "c1" }, log);
    }

    static IEnumerator Act(System.Action act)
    {
        act();
        yield break;
    }

    static IEnumerator Outer(List<string> log)
    {
        log.Add("outer");
        yield return Inner(log, "a");
        log.Add("after");
    }

    static IEnumerator Inner(List<string> log, string name)
    {
        for (int i = 0; i < 2; i++) { log.Add(name + i); yield return null; }
    }
}
