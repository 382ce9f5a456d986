using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// Records the objects an event point hands to it, as any attached action would get them.
public class RecordAction : ActionBase
{
    public List<string> Got = new List<string>();
    protected override void DoActionImpl(GameObject target) { Got.Add(target.name); }

    public static RecordAction On(EventPoint point, GameObject host)
    {
        var rec = host.AddComponent<RecordAction>();
        point.AttachedActions.Add(rec);
        return rec;
    }
}

public class ActionsTests : EngineTest
{
    public class Receiver : MonoBehaviour
    {
        public List<object> Got = new List<object>();
        void Hit(int value) { Got.Add(value); }
        void Hello(string text) { Got.Add(text); }
    }

    public class Flag : MonoBehaviour
    {
        public bool On;
        public bool IsOn() { return On; }
    }

    static T Add<T>(EventPoint point, GameObject host, Action<T> setup = null) where T : ActionBase
    {
        T action = host.AddComponent<T>();
        if (setup != null) setup(action);
        point.AttachedActions.Add(action);
        return action;
    }

    static void Call(ActionCallMethod action, Type type, string method, params object[] args)
    {
        action.UsedType.SetType(type);
        action.SetMethod(method);
        for (int i = 0; i < args.Length; i++)
        {
            var p = action.CallParameters[i];
            if (args[i] is int) p.IntParam = (int)args[i];
            else if (args[i] is float) p.FloatParam = (float)args[i];
            else p.StringParam = (string)args[i];
        }
    }

    [Fact]
    public void EventPointRunsItsActionsOnceUnusedOnTargetOrSender()
    {
        var host = new GameObject("actions");
        var sender = new GameObject("sender");
        var other = new GameObject("other").AddComponent<Receiver>();
        var child = new GameObject("child").AddComponent<Receiver>();
        child.transform.parent = other.transform;
        var hidden = new GameObject("hidden");
        var point = new EventPoint();
        Add<ActionCallMethod>(point, host, a => { Call(a, typeof(PlayerPrefs), "SetInt", "count", 3); a.Once = true; });
        Add<ActionCallMethod>(point, host, a => Call(a, typeof(Application), "OpenURL", "http://book/page"));
        Add<ActionCallMethod>(point, host, a => Call(a, typeof(Engine), "Step", 0.25f));
        Add<ActionChangeActive>(point, host, a => { a.Activate = false; a.DontUse = true; });
        Add<ActionChangeActive>(point, host, a => { a.Activate = false; a.TargetObject = hidden; });
        Add<ActionSetZPosition>(point, host, a => a.ZPosition = 5f);
        Add<ActionUnityMessage>(point, host, a => { a.TargetObject = other.gameObject; a.MethodName = "Hit"; a.ParamType = ActionUnityMessage.ParameterType.Integer; a.IntParam = 7; });
        Add<ActionUnityMessage>(point, host, a => { a.TargetObject = other.gameObject; a.HowToSend = ActionUnityMessage.SendType.Broadcast; a.MethodName = "Hello"; a.ParamType = ActionUnityMessage.ParameterType.String; a.StringParam = "hi"; });
        Add<ActionToLog>(point, host, a => a.Text = "page ready");
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            point.Raise(sender);
            PlayerPrefs.SetInt("count", 0);
            point.Raise(sender);
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.True(point.IsRaised);
        Assert.Equal(0, PlayerPrefs.GetInt("count"));
        Assert.Equal(8, point.AttachedActions.Count);
        Assert.Equal(new[] { "http://book/page", "http://book/page" }, Engine.OpenedUrls);
        Assert.Equal(0.5f, Time.time, 3);
        Assert.True(sender.activeSelf);
        Assert.False(hidden.activeSelf);
        Assert.Equal(5f, sender.transform.position.z);
        Assert.Equal(new object[] { 7, "hi", 7, "hi" }, other.Got);
        Assert.Equal(new object[] { "hi", "hi" }, child.Got);
        Assert.Matches("from 'sender.*': 'page ready'", output.ToString());
    }

    [Fact]
    public void TimersTickStopAndDestroyActionRemovesObject()
    {
        var counted = new GameObject("counted");
        var endless = new GameObject("endless");
        var start = new EventPoint();
        var stop = new EventPoint();
        var counter = Add<ActionStartTimer>(start, counted, a => { a.Period = 0.1f; a.Repeats = 3; });
        var ticker = Add<ActionStartTimer>(start, endless, a => { a.Period = 0.1f; a.TargetObject = endless; });
        Add<ActionStopTimer>(stop, counted, a => a.TargetObject = endless);
        var doomed = new GameObject("doomed");
        Add<ActionDestroyObject>(stop, counted, a => a.TargetObject = doomed);
        var ticks = RecordAction.On(counter.OnTime, counted);
        var done = RecordAction.On(counter.OnDone, counted);
        var endlessTicks = RecordAction.On(ticker.OnTime, endless);
        var endlessDone = RecordAction.On(ticker.OnDone, endless);
        start.Raise(counted);
        Engine.Run(0.55f);
        Assert.Equal(new[] { "counted", "counted", "counted" }, ticks.Got);
        Assert.Equal(new[] { "counted" }, done.Got);
        Assert.Equal(5, endlessTicks.Got.Count);
        stop.Raise(counted);
        Assert.True(doomed != null);
        Engine.Run(0.3f);
        Assert.True(doomed == null);
        Assert.InRange(endlessTicks.Got.Count, 5, 6);
        Assert.Equal(new[] { "endless" }, endlessDone.Got);
    }
}
