using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class ActionsTests : EngineTest
{
    /// <summary>
    /// Hit is private and is reached only by the name "Hit" through ActionUnityMessage. Got keeps
    /// values in arrival order, so one list shows both the direct send and the broadcast.
    /// </summary>
    public class Receiver : MonoBehaviour
    {
        public List<object> Got = new List<object>();
        void Hit(object value) { Got.Add(value); }
    }

    /// <summary>
    /// ActionSplitActions is given this component and the method name "IsOn", so On alone decides
    /// which branch runs.
    /// </summary>
    public class Flag : MonoBehaviour
    {
        public bool On;
        public bool IsOn() { return On; }
    }

    /// <summary>
    /// Setup runs before the action is attached, so it is fully configured when the point first
    /// sees it. The point keeps actions in the order the test adds them, and the action is returned
    /// so its own nested points can be hooked.
    /// </summary>
    static T Add<T>(EventPoint point, GameObject host, Action<T> setup = null) where T : ActionBase
    {
        T action = host.AddComponent<T>();
        if (setup != null) setup(action);
        point.AttachedActions.Add(action);
        return action;
    }

    /// <summary>
    /// The type is set before the method name. After SetMethod, CallParameters must have an entry
    /// for each argument, or the indexing throws. Each argument goes into the slot that matches its
    /// runtime type: int to IntParam, float to FloatParam, and anything else is cast to string.
    /// That cast throws for other types, such as a double written without the f suffix.
    /// </summary>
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
        // Once limits this call to the first Raise. The test sets the key back to 0 between the
        // two raises, so the final 0 proves the second Raise skipped it.
        Add<ActionCallMethod>(point, host, a => { Call(a, typeof(PlayerPrefs), "SetInt", "count", 3); a.Once = true; });
        Add<ActionCallMethod>(point, host, a => Call(a, typeof(Application), "OpenURL", "http://book/page"));
        // Each Raise steps the clock by 0.25, and two raises give the 0.5 that Time.time is
        // checked against, counted from zero at the test's start.
        Add<ActionCallMethod>(point, host, a => Call(a, typeof(Engine), "Step", 0.25f));
        // Actions without a TargetObject work on the object passed to Raise, as the z check on
        // sender shows. DontUse has to keep this deactivation from running for sender to stay
        // active.
        Add<ActionChangeActive>(point, host, a => { a.Activate = false; a.DontUse = true; });
        // With a TargetObject set, the deactivation lands on hidden instead of the sender.
        Add<ActionChangeActive>(point, host, a => { a.Activate = false; a.TargetObject = hidden; });
        Add<ActionSetZPosition>(point, host, a => a.ZPosition = 5f);
        // A plain send reaches only other, while the broadcast below also reaches its child. Each
        // Raise therefore gives other 7 then "hi" and the child only "hi", and the two raises
        // double both lists.
        Add<ActionUnityMessage>(point, host, a => { a.TargetObject = other.gameObject; a.MethodName = "Hit"; a.ParamType = ActionUnityMessage.ParameterType.Integer; a.IntParam = 7; });
        Add<ActionUnityMessage>(point, host, a => { a.TargetObject = other.gameObject; a.HowToSend = ActionUnityMessage.SendType.Broadcast; a.MethodName = "Hit"; a.ParamType = ActionUnityMessage.ParameterType.String; a.StringParam = "hi"; });
        Add<ActionToLog>(point, host, a => a.Text = "page ready");
        // Console output is captured so ActionToLog's line can be matched, and it is restored
        // before any assertion can fail.
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        point.Raise(sender);
        PlayerPrefs.SetInt("count", 0);
        point.Raise(sender);
        Console.SetOut(console);
        Assert.Equal(0, PlayerPrefs.GetInt("count"));
        Assert.Equal(new[] { "http://book/page", "http://book/page" }, Engine.OpenedUrls);
        Assert.Equal(0.5f, Time.time, 3);
        Assert.True(sender.activeSelf);
        Assert.False(hidden.activeSelf);
        Assert.Equal(5f, sender.transform.position.z);
        Assert.Equal(new object[] { 7, "hi", 7, "hi" }, other.Got);
        Assert.Equal(new object[] { "hi", "hi" }, child.Got);
        // The pattern lets anything follow the sender's name inside the quotes.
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
        var gone = new GameObject("gone");
        Add<ActionDestroyObject>(stop, counted, a => { a.TargetObject = gone; a.Delayed = false; });
        var ticks = RecordAction.On(counter.OnTime, counted);
        var done = RecordAction.On(counter.OnDone, counted);
        var endlessTicks = RecordAction.On(ticker.OnTime, endless);
        var endlessDone = RecordAction.On(ticker.OnDone, endless);
        start.Raise(counted);
        // A 0.55 s run holds tick times 0.1 to 0.5. The counter stops after its 3 repeats and
        // reports OnDone once, while the ticker, with no repeat count, fires all 5 times.
        Engine.Run(0.55f);
        Assert.Equal(new[] { "counted", "counted", "counted" }, ticks.Got);
        Assert.Equal(new[] { "counted" }, done.Got);
        Assert.Equal(5, endlessTicks.Got.Count);
        stop.Raise(counted);
        // This relies on UnityEngine.Object's == treating a destroyed object as null. Right after
        // the Raise, the delayed destroy has not yet removed doomed.
        Assert.True(doomed != null);
        Engine.Run(0.3f);
        Assert.True(doomed == null && gone == null);
        // Had the ticker kept running, it would tick 3 more times in 0.3 s. The range allows at
        // most one tick around the stop, and stopping reports OnDone for the stopped object.
        Assert.InRange(endlessTicks.Got.Count, 5, 6);
        Assert.Equal(new[] { "endless" }, endlessDone.Got);
    }

    [Fact]
    public void AnimationActionsPlayRewindStopAndReportDone()
    {
        var actor = new GameObject("actor");
        var anim = actor.AddComponent<Animation>();
        anim.AddClip(new AnimationClip { name = "wave", length = 0.3f }, "wave");
        var frames = new exSpriteAnimClip { name = "blink", frameInfos = { new exSpriteAnimClip.FrameInfo { length = 0.5f } } };
        actor.AddComponent<exSpriteAnimation>().animations.Add(frames);
        var play = new EventPoint();
        // The same action plays the 0.3 s "wave" clip and the 0.5 s "blink" sprite clip together.
        var playAction = Add<ActionPlayAnimation>(play, actor, a => { a.AnimationName = "wave"; a.SpriteAnimationName = "blink"; });
        var done = RecordAction.On(playAction.OnAnimationDone, actor);
        var rewind = new EventPoint();
        var special = Add<ActionPlayAnimationSpecial>(rewind, actor, a => { a.AnimationName = "wave"; a.Rewind = true; a.Speed = 2f; a.AnimationWrapMode = WrapMode.Once; });
        var rewound = RecordAction.On(special.OnAnimationDone, actor);
        var stop = new EventPoint();
        Add<ActionStopAnimation>(stop, actor);

        play.Raise(actor);
        Assert.True(anim.IsPlaying("wave"));
        // At 0.4 s the wave clip has ended but nothing is reported yet. OnAnimationDone fires only
        // once the longer 0.5 s sprite clip has also ended, which happens within the next 0.2 s.
        Engine.Run(0.4f);
        Assert.False(anim.IsPlaying("wave"));
        Assert.Empty(done.Got);
        Engine.Run(0.2f);
        Assert.Equal(new[] { "actor" }, done.Got);

        rewind.Raise(actor);
        // Rewind starts the clip at its end, 0.3, as this check shows. At speed 2 that is 0.15 s
        // of play, which fits inside the 0.2 s run before its done report.
        Assert.Equal(0.3f, anim["wave"].time, 3);
        Engine.Run(0.2f);
        Assert.Equal(new[] { "actor" }, rewound.Got);

        // The special action left the clip at speed 2, so the speed is put back before the plain
        // replay.
        anim["wave"].speed = 1f;
        play.Raise(actor);
        Engine.Step(0.1f);
        // Stopping 0.1 s into the replay must also drop its pending done report: across 0.6 s
        // more, done keeps only its earlier single entry.
        stop.Raise(actor);
        Assert.False(anim.IsPlaying("wave"));
        Engine.Run(0.6f);
        Assert.Single(done.Got);
    }

    [Fact]
    public void TransformActionsMoveTurnScalePunchAndBranch()
    {
        var host = new GameObject("actions");
        var box = new GameObject("box");
        var mark = new GameObject("mark");
        mark.transform.position = new Vector3(4, 5, 6);
        var point = new EventPoint();
        Add<ActionSetPosition>(point, host, a => a.Target = mark.transform);
        // Turning 90 degrees about z carries the box's right axis (1, 0, 0) onto (0, 1, 0), which
        // the check below compares within 1e-5.
        Add<ActionSetRotation>(point, host, a => a.Angles = new Vector3(0, 0, 90));
        // Only x and y are given, so the box's z scale stays at 1. The 0.3 s run outlasts the 0.2
        // s ScaleTime.
        var scale = Add<ActionScaleTo>(point, host, a => { a.TargetScale = new Vector2(2, 3); a.ScaleTime = 0.2f; });
        var scaled = RecordAction.On(scale.OnComplete, host);
        point.Raise(box);
        Assert.Equal(mark.transform.position, box.transform.position);
        Assert.True((box.transform.right - Vector3.up).magnitude < 1e-5f);
        Engine.Run(0.3f);
        Assert.Equal(new Vector3(2, 3, 1), box.transform.localScale);
        // OnComplete reports the action's own object, "actions", not the scaled box, whereas the
        // split branches below report the object that was raised.
        Assert.Equal(new[] { "actions" }, scaled.Got);

        var move = new EventPoint();
        Add<ActionSetPosition>(move, host, a => a.Position = new Vector3(1, 1, 0));
        Add<ActionPunchScale>(move, host, a => { a.PunchTime = 0.5f; a.TargetObject = mark; });
        move.Raise(box);
        Assert.Equal(new Vector3(1, 1, 0), box.transform.position);
        Engine.Run(0.1f);
        Assert.NotEqual(Vector3.one, mark.transform.localScale);
        Engine.Run(0.5f);
        Assert.Equal(Vector3.one, mark.transform.localScale);

        var flag = host.AddComponent<Flag>();
        var split = new EventPoint();
        var branch = Add<ActionSplitActions>(split, host, a => { a.ObjectClass = flag; a.SplitCheckMethod = "IsOn"; });
        var yes = RecordAction.On(branch.OnTrueAction, host);
        var no = RecordAction.On(branch.OnFalseAction, host);
        var uids = new List<string>();
        Watch<PageCalls.RaiseEvent>(e => uids.Add(e.EventUid));
        // ActionPageEvent sits after the branch on the same point, so it runs on both raises
        // whichever branch is taken, and both raise "door-open".
        Add<ActionPageEvent>(split, host, a => a.EventUid = "door-open");
        split.Raise(box);
        flag.On = true;
        split.Raise(mark);
        Assert.Equal(new[] { "box" }, no.Got);
        Assert.Equal(new[] { "mark" }, yes.Got);
        Assert.Equal(new[] { "door-open", "door-open" }, uids);
    }

    [Fact]
    public void ExplosionBreaksSpriteIntoPartsThatFlyOff()
    {
        MainCamera();
        var atlas = new exAtlas { elements = new[] { new exAtlas.Element { name = "pot", coords = new Rect(0, 0, 0.5f, 0.5f) } } };
        var sprite = Make<exSprite>("pot");
        sprite.width = 100;
        sprite.height = 100;
        sprite.SetSprite(atlas, 0, true);
        var point = new EventPoint();
        // With SquareSize 2, the 100 by 100 sprite is expected to break into four "Cell_" parts.
        Add<ActionObjectExplosion>(point, new GameObject("actions"), a => { a.SquareSize = 2; a.ParticleSpeed = 1000; a.ParticleRotation = 90; });
        point.Raise(sprite.gameObject);
        var parts = Array.FindAll((MeshFilter[])Object.FindObjectsOfType(typeof(MeshFilter)), f => f.name.StartsWith("Cell_"));
        Assert.Equal(4, parts.Length);
        // The atlas rect spans 0.5 by 0.5 of the texture. The part at index 3 of the find result
        // is expected to start at UV (0.25, 0.25), the centre of that rect.
        Assert.Equal(new Vector2(0.25f, 0.25f), parts[3].mesh.uv[0]);
        Engine.Run(0.05f);
        Assert.All(parts, p => Assert.NotEqual(Vector3.zero, p.transform.position));
        Engine.Run(1.5f);
        // After 1.5 s more, every part has been destroyed and compares equal to null.
        Assert.All(parts, p => Assert.True(p == null));
    }

    [Fact]
    public void CloningCopiesMissingFrameworkComponentsWithTheirActions()
    {
        var lamp = new GameObject("lamp");
        var source = new GameObject("source");
        var touch = source.AddComponent<CTouchable>();
        Add<ActionChangeActive>(touch.OnTouch, source, a => { a.Activate = false; a.TargetObject = lamp; });
        RecordAction.On(source.AddComponent<CInputKeyListener>().OnKey, source);
        var copy = new GameObject("copy");
        copy.AddComponent<CInputKeyListener>();
        source.GetComponent<FrameworkObject>().CloneFrameworkComponents(copy);
        // The copy already had a CInputKeyListener, so cloning leaves it alone, and the recorder
        // on the source's listener is not carried over.
        Assert.Empty(copy.GetComponent<CInputKeyListener>().OnKey.AttachedActions);
        var cloned = copy.GetComponent<CTouchable>();
        var action = Assert.IsType<ActionChangeActive>(Assert.Single(cloned.OnTouch.AttachedActions));
        // Only the missing CTouchable is copied, together with its action, which now lives on the
        // copy's GameObject rather than on source.
        Assert.Same(copy, action.gameObject);
        copy.SendMessage("Touched");
        // The "Touched" message reaches the copied CTouchable, whose copied action deactivates
        // lamp.
        Assert.False(lamp.activeSelf);
    }

    public abstract class Editor<T> { }
    public class IntEditor : Editor<int> { }
    public class WideIntEditor : IntEditor { }

    [Fact]
    public void GenericEditorsMapEachArgumentToTheEditorDerivingFromTheBase()
    {
        var editors = ReflectionHelper.GetAllGenericEditors(typeof(Editor<>));
        // WideIntEditor reaches Editor<int> only through IntEditor, and it must neither add a
        // second entry nor replace IntEditor for int.
        Assert.Equal(typeof(IntEditor), Assert.Single(editors).Value);
        Assert.Equal(typeof(int), Assert.Single(editors).Key);
    }
}
