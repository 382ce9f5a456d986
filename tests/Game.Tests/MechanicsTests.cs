/*
 * Builds page mini-games from components wired the way the editor wires them, and checks their
 * event sequences. MechanicsScene creates objects inactive, fills their fields by reflection with
 * Set and connects event points to actions with Wire. Log attaches one Rec per logged event point,
 * so each point that fires appends its name to the shared Events list; On then activates the
 * objects together. TellerDone raises the page's teller-finished event, which the games wait for
 * before accepting input. Each MechanicsTests case plays one game through taps, presses, sent
 * messages and timed runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static GEvents;
using Obj = UnityEngine.Object;

// Page scenes built as the editor holds them: objects made inactive, fields set, then activated together.
public abstract class MechanicsScene : EngineTest
{
    /// <summary>
    /// Shared by every Rec that Log creates; tests read it and clear it between phases.
    /// </summary>
    protected readonly List<string> Events = new List<string>();
    /// <summary>
    /// Created active; it only holds the Rec components.
    /// </summary>
    readonly GameObject m_recorder = new GameObject("recorder");

    /// <summary>
    /// An action that appends its Name to Log each time the event point it is attached to fires.
    /// </summary>
    public class Rec : ActionBase
    {
        public List<string> Log;
        public string Name;
        protected override void DoActionImpl(GameObject target) { Log.Add(Name); }
    }

    // Fields as the inspector sets them, by name.
    protected static T Set<T>(T c, object fields)
    {
        // Each property of the anonymous object is copied into the public field of the same name;
        // a property with no such field makes GetField return null and the call throws.
        foreach (var f in fields.GetType().GetProperties()) c.GetType().GetField(f.Name).SetValue(c, f.GetValue(fields));
        return c;
    }

    protected static Vector3 P(float x, float y) { return new Vector3(x, y, 0); }

    protected static GameObject Go(string name, float x = 0, float y = 0, params Type[] types)
    {
        // Created inactive so that the components and fields added afterwards are all in place
        // before Awake and OnEnable run on activation.
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = P(x, y);
        foreach (Type t in types) go.AddComponent(t);
        return go;
    }

    // An active marker (board, target point), optionally under a parent.
    protected static Transform At(float x, float y, Transform parent = null)
    {
        var t = new GameObject("at").transform;
        t.position = P(x, y);
        // Setting the parent after the position keeps the world position, so x and y stay world
        // coordinates even under a parent.
        t.parent = parent;
        return t;
    }

    protected static T Box<T>(GameObject go, float size, bool trigger = false) where T : Component
    {
        var box = go.AddComponent<BoxCollider>();
        // A square box with the given side, one unit deep.
        box.size = new Vector3(size, size, 1);
        box.isTrigger = trigger;
        return go.AddComponent<T>();
    }

    protected static GameObject Tagged(string tag, float x, float y, float size)
    {
        // Active right away and tagged, so games that search by tag find it; Finish, Respawn and
        // Untagged are Unity's built-in tags.
        var go = new GameObject(tag) { tag = tag };
        go.transform.position = P(x, y);
        go.AddComponent<BoxCollider>().size = new Vector3(size, size, 1);
        return go;
    }

    protected static void On(params GameObject[] gos) { foreach (GameObject go in gos) go.SetActive(true); }

    // An Unity Message action on the page: the event point sends the method to the target.
    protected static ActionUnityMessage Wire(EventPoint ep, GameObject target, string method)
    {
        // The action lives on the target and sends to it, so the target must have the named
        // method.
        var a = target.AddComponent<ActionUnityMessage>();
        a.TargetObject = target;
        a.MethodName = method;
        ep.AttachedActions.Add(a);
        return a;
    }

    protected void Log(params (EventPoint ep, string name)[] points)
    {
        foreach (var p in points)
        {
            // Each logged point gets its own Rec on the recorder object, and all of them write to
            // Events.
            var r = m_recorder.AddComponent<Rec>();
            r.Log = Events;
            r.Name = p.name;
            p.ep.AttachedActions.Add(r);
        }
    }

    /// <summary>
    /// Throws when Events is empty.
    /// </summary>
    protected string Last { get { return Events[Events.Count - 1]; } }

    /// <summary>
    /// Taps the object's world position.
    /// </summary>
    protected static void Tap(GameObject go) { Tap(go.transform.position); }

    protected static void TellerDone() { ActionEvent<Page.StartTellerIsDone>.Call(); }

    // The progress bar's total that the teller's end resets.
    protected static int TellerDoneResetsProgressTo()
    {
        int total = 0;
        // The subscription lasts only around TellerDone; the last reset reported during it wins,
        // and 0 means none was sent.
        var sub = GEvents.I.Subscribe<ProgressTextHelper.ProgressReset>(e => total = e.Total);
        TellerDone();
        sub.Unsubscribe();
        return total;
    }

    /// <summary>
    /// Adds a restart action to the object and runs it at once against that object.
    /// </summary>
    protected static void Restart(GameObject go) { go.AddComponent<ActionRestartGame>().DoAction(go); }

    protected static Vector3[] Dots()
    {
        // Positions of every exSprite in the scene: the aiming dots, but also any other object
        // with an exSprite.
        return Array.ConvertAll(Obj.FindObjectsOfType(typeof(exSprite)), d => ((exSprite)d).transform.position);
    }

    /// <summary>
    /// A prefab holding one exSprite, instantiated as an aiming dot.
    /// </summary>
    protected static GameObject DotPrefab() { return Engine.MakePrefab(new GameObject("dot", typeof(exSprite))); }
}

public class MechanicsTests : MechanicsScene
{
    /// <summary>
    /// A kid is a touchable with a 100-unit box and KinderLogic; its ball points are children at y
    /// 60, 50 and -200 at the kid's x.
    /// </summary>
    GameObject Kid(string name, float x, GameObject ckc, GameObject tkc)
    {
        var kid = Go(name, x, 0, typeof(CTouchable));
        var k = Box<KinderLogic>(kid, 100);
        Set(k, new { CKC = ckc, BallInitPosition = k.RootForBall = At(x, 60, kid.transform), TrueTargetBallPoint = At(x, 50, kid.transform), FalseTargetBallPoint = At(x, -200, kid.transform) });
        // The action on the aimed throw gets ThrowResult true; the one on the missed throw keeps
        // its default.
        kid.AddComponent<ActionThrowBall>().ThrowResult = true;
        k.OnPrepareToTargetThrow.AttachedActions.Add(kid.GetComponent<ActionThrowBall>());
        k.OnPrepareToMissThrow.AttachedActions.Add(kid.AddComponent<ActionThrowBall>());
        // Throwing sends DoMoveBall to the thrower controller, and ready, idle, catch and fail are
        // logged under the kid's name.
        Wire(k.OnThrowBall, tkc, "DoMoveBall");
        Log((k.OnReadyToCatch, name + " ready"), (k.OnIdle, name + " idle"), (k.OnCatch, name + " catch"), (k.OnFail, name + " fail"));
        return kid;
    }

    [Fact]
    public void BallGameThrowsToTheReadyKidAndSwapsSidesMissesOnTheWrongOne()
    {
        TouchRig();
        var ckcGo = Go("catchers", 0, 0, typeof(AutoSubscriber));
        var tkcGo = Go("throwers", 0, 0, typeof(AutoSubscriber));
        var changerGo = Go("changer");
        var ckc = ckcGo.AddComponent<CatchKinderController>();
        var tkc = tkcGo.AddComponent<ThrowingKinderController>();
        var changer = changerGo.AddComponent<KinderChanger>();
        Set(ckc, new { CatchBallTime = 2f, PauseBeforeNewCatch = 0.5f, Hand = new GameObject("hand") });
        Set(tkc, new { Ball = new GameObject("ball"), UpperPointBall = At(0, 300), BallMoveSpeed = 1f, RotationTime = 0.5f });
        var kids = new List<GameObject> { Kid("L1", -400, ckcGo, tkcGo), Kid("L2", -250, ckcGo, tkcGo), Kid("R1", 250, ckcGo, tkcGo), Kid("R2", 400, ckcGo, tkcGo) };
        Set(changer, new { KinderLeft = kids.GetRange(0, 2), KinderRight = kids.GetRange(2, 2), TKC = tkc, CKC = ckc });
        Wire(tkc.OnTargetBall, changerGo, "ExchangeKinder");
        Wire(tkc.OnMissBall, tkcGo, "RepeatThrow");
        Wire(tkc.OnMissBall, ckcGo, "NewCatch");
        Wire(changer.OnExchangeKinder, ckcGo, "NewCatch");
        Log((ckc.OnShowHelp, "help"), (tkc.OnBallFly, "fly"));
        On(ckcGo, tkcGo, changerGo);
        On(kids.ToArray());
        Engine.Step(0.02f);

        // The ball hangs under the thrower's RootForBall, so its grandparent is the thrower, and
        // the catchers are the other side's pair.
        GameObject thrower = tkc.Ball.transform.parent.parent.gameObject;
        List<GameObject> catchers = changer.KinderLeft.Contains(thrower) ? changer.KinderRight : changer.KinderLeft;
        // The thrower cannot be tapped, while the catching side can.
        Assert.False(thrower.collider.enabled);
        Assert.True(catchers.TrueForAll(c => c.collider.enabled));
        // Once the teller finishes, one catcher becomes ready and the help is shown.
        TellerDone();
        GameObject ready = catchers.Find(c => Events.Contains(c.name + " ready"));
        Assert.Contains("help", Events);
        // With CatchBallTime 2 the ready kid goes idle without a tap; after the 0.5 s pause
        // another catcher becomes ready.
        Engine.Run(2.1f);
        Assert.Contains(ready.name + " idle", Events);
        Events.Clear();
        Engine.Run(0.6f);
        ready = catchers.Find(c => Events.Contains(c.name + " ready"));

        float top = tkc.Ball.transform.position.y;
        // Tapping the ready kid throws. Over 90 frames of 1/60 s the ball climbs above 150 towards
        // the upper point at 300, the kid catches it, the ball then hangs under that kid, and the
        // thrower becomes tappable.
        Tap(ready);
        for (int i = 0; i < 90; i++)
        {
            Engine.Step(1f / 60f);
            top = Mathf.Max(top, tkc.Ball.transform.position.y);
        }
        Assert.True(top > 150f);
        Assert.Contains(ready.name + " catch", Events);
        Assert.Equal(ready.transform, tkc.Ball.transform.parent.parent);
        Assert.True(thrower.collider.enabled);

        Engine.Run(0.6f);
        GameObject holder = ready;
        // The sides have swapped, so the next catchers are the former thrower's pair.
        List<GameObject> newCatchers = changer.KinderLeft.Contains(thrower) ? changer.KinderLeft : changer.KinderRight;
        ready = newCatchers.Find(c => Events.Contains(c.name + " ready"));
        GameObject wrong = newCatchers.Find(c => c != ready);
        // Tapping the kid that is not ready is a miss: it fails and the ball goes back to the
        // holder's RootForBall.
        Tap(wrong);
        Engine.Run(1.5f);
        Assert.Contains(wrong.name + " fail", Events);
        Assert.Equal(holder.GetComponent<KinderLogic>().RootForBall, tkc.Ball.transform.parent);
    }

    [Fact]
    public void OldMansSequenceAdvancesOnTheExpectedActionsAndResetsOnWrongOnes()
    {
        TouchRig();
        var pageGo = Go("page");
        var page = pageGo.AddComponent<Page>();
        var connector = pageGo.AddComponent<CEventsConnector>();
        var cab = Go("buttons").AddComponent<CActionButton>();
        var man = Go("old mans").AddComponent<COldMansLogic>();
        cab.OldMans = man.gameObject;
        cab.ActionButtons = new List<GameObject>();
        var slots = new List<float>();
        // Six buttons start at x -300 and step by 120 at y -250, and a touch on each runs that
        // button's action. For each, a TYPE_HIDE page event is declared, and the connector logs it
        // and deactivates that button.
        for (int i = 0; i < 6; i++)
        {
            var type = (CActionButton.ActionTouch.ActionType)i;
            var b = Go(type.ToString(), -300 + 120 * i, -250);
            Box<exSprite>(b, 100);
            var act = b.AddComponent<ActionTouchActionButton>();
            act.Action = type;
            b.AddComponent<CTouchable>().OnTouch.AttachedActions.Add(act);
            cab.ActionButtons.Add(b);
            slots.Add(b.transform.position.x);
            string hide = type + "_HIDE";
            page.Events.Add(new Page.PageEvent { Uid = "uid-" + hide, Name = hide });
            var entry = new CEventsConnector.PageEventEntry { EventUid = "uid-" + hide };
            Log((entry.OnPageEvent, hide));
            var off = b.AddComponent<ActionChangeActive>();
            off.Activate = false;
            entry.OnPageEvent.AttachedActions.Add(off);
            off.TargetObject = b;
            connector.PageEvents.Add(entry);
        }
        Log((man.OnWriteState, "write"), (man.OnPutState, "put"), (man.OnMarkaState, "marka"), (man.OnLampaState, "lampa"),
            (cab.OnGoodAction, "good"), (cab.OnBadAction, "bad"), (cab.OnFinish, "finish"));
        On(pageGo, cab.gameObject, man.gameObject);
        On(cab.ActionButtons.ToArray());
        Engine.Step(0.02f);

        Func<string, GameObject> button = n => cab.ActionButtons.Find(b => b.name == n);
        // Plays one action. While it runs, WRITE cannot be tapped and PUT is dimmed to half alpha;
        // AnimationComplete is sent by hand after 1.1 s.
        Action<string> play = n =>
        {
            Tap(button(n));
            Assert.False(button("WRITE").collider.enabled);
            Assert.Equal(0.5f, button("PUT").GetComponent<exSprite>().color.a);
            Engine.Run(1.1f);
            cab.SendMessage("AnimationComplete");
        };
        // Taps before the teller has finished are ignored.
        Tap(button("WRITE"));
        Assert.Empty(Events);
        TellerDone();
        play("LAMPA");
        // With LAMPA hidden, the other five buttons occupy the last five slots.
        var rest = cab.ActionButtons.FindAll(b => b.name != "LAMPA").ConvertAll(b => b.transform.position.x);
        rest.Sort();
        Assert.Equal(slots.GetRange(1, 5), rest);
        play("PUT");
        // WRITE becomes tappable again once the PUT action has completed.
        Assert.True(button("WRITE").collider.enabled);
        play("WRITE");
        play("PUT");
        play("MARKA");
        // LAMPA and the first PUT are both bad: LAMPA is still hidden, PUT is not. WRITE, PUT and
        // MARKA then come in the expected order, and MARKA's marka is followed by finish and then
        // good.
        Assert.Equal(new[] { "LAMPA_HIDE", "lampa", "bad", "put", "bad", "WRITE_HIDE", "write", "good", "PUT_HIDE", "put", "good",
            "MARKA_HIDE", "marka", "finish", "good" }, Events);
        // At the finish every button is inactive, including the two that were never tapped.
        Assert.True(cab.ActionButtons.TrueForAll(b => !b.activeSelf));
    }

    [Fact]
    public void RefereeGivesTurnsAndTheKidThrowsAlongTheAimedParabola()
    {
        TouchRig();
        var judge = Go("judge", 0, 0, typeof(AutoSubscriber)).AddComponent<JudgeKidLogic>();
        judge.PauseBeforeNextFigure = 0.5f;
        var left = Go("left kid", -300, -100, typeof(AutoSubscriber)).AddComponent<ThrowingKidLogic>();
        var kid = Go("right kid", 300, -100).AddComponent<ThrowingKidLogic>();
        var helper = Go("touch helper", 0, 0, typeof(AutoSubscriber)).AddComponent<CTouchHelper>();
        // Touches on the page go through the helper to the right kid.
        helper.TouchInterfaceObject = kid.gameObject;
        Set(kid, new { ParabollaStartPoint = kid.transform, UpperBoard = At(0, 300), BottomBoard = At(0, 0), FlySpeed = 100f, DotCount = 10, DotObj = DotPrefab() });
        var ball = new GameObject("snezhok");
        // The snowball prefab carries a one-unit trigger that reports target hits and other
        // collisions back to the kid.
        var redirect = Box<RedirectOnTrigger>(ball, 1, true);
        Wire(redirect.OnTarget, kid.gameObject, "OnTargetHit");
        Wire(redirect.OnCollision, kid.gameObject, "OnCollision");
        kid.Snezhok = Engine.MakePrefab(ball);
        // The target figure, tagged Finish, stands at (-300,-100) with three parts; an untagged
        // 40-unit obstacle stands between it and the kid at (-100,-100).
        var figure = Tagged("Finish", -300, -100, 80);
        var figureLogic = figure.AddComponent<FigureLogic>();
        for (int i = 0; i < 3; i++) new GameObject("part").transform.parent = figure.transform;
        figureLogic.OnDestruct.AttachedActions.Add(figure.AddComponent<ActionFigureDestruction>());
        Tagged("Untagged", -100, -100, 40);
        Wire(judge.OnLeftKidBuilding, left.gameObject, "BuildFigure");
        Wire(left.OnBuildFigure, judge.gameObject, "BuildingComplete");
        Wire(judge.OnRightKidShootMode, kid.gameObject, "ShootMode");
        Wire(kid.OnThrow, kid.gameObject, "SnezhokThrow");
        Wire(kid.OnTarget, judge.gameObject, "ShootComplete");
        Wire(judge.OnProgress, judge.gameObject, "JumpComplete");
        Log((kid.OnShowFlyPath, "aim"), (kid.OnFlySnow, "fly"), (judge.OnProgress, "progress"), (judge.OnRightKidBuilding, "right builds"));
        On(judge.gameObject, left.gameObject, kid.gameObject, helper.gameObject);
        Engine.Step(0.02f);
        TellerDone();

        // Holding at (100,150) aims without throwing. The dots run from the kid at (300,-100)
        // through that point to (-100,-100), the mirror of the start about x = 100, so the press
        // sets the top of the parabola.
        Press(P(100, 150), true);
        Assert.Equal(new[] { "aim" }, Events);
        Assert.Contains(Dots(), d => Vector3.Distance(d, P(100, 150)) < 0.1f);
        Assert.Contains(Dots(), d => Vector3.Distance(d, P(-100, -100)) < 0.1f);
        // A press above the upper board keeps the top at the board's y of 300.
        Press(P(100, 900), true);
        Assert.Contains(Dots(), d => Mathf.Abs(d.y - 300) < 0.1f);
        // Releasing throws along the aimed path: the dots go, the snowball stops at the obstacle
        // near x = -100, and the figure keeps its three parts.
        Press(P(100, 150), true);
        Press(P(100, 150), false);
        Engine.Run(1.2f);
        Assert.Empty(Dots());
        Assert.Equal(new[] { "aim", "fly" }, Events);
        Assert.Equal(3, figure.transform.childCount);
        var stopped = (RedirectOnTrigger)Obj.FindObjectOfType(typeof(RedirectOnTrigger));
        Assert.InRange(stopped.transform.position.x, -130f, -60f);

        // A tap at (0,200) aims and throws at once; the path comes down at the mirror point x =
        // -300, hits the figure, and the judge records progress.
        Tap(P(0, 200));
        Engine.Run(1.2f);
        Assert.Equal(new[] { "aim", "fly", "aim", "fly", "progress" }, Events);
        // After the 0.5 s pause the figure is destroyed and the judge hands building to the right
        // kid; later taps add no events.
        Engine.Run(0.5f);
        Assert.Equal(0, figure.transform.childCount);
        Assert.Equal("right builds", Last);
        Tap(P(0, 200));
        Assert.Equal(6, Events.Count);
    }

    [Fact]
    public void SnowballGrowsShrinksInWaterIsCarriedByGrandpaAndStopsAtTheFence()
    {
        TouchRig();
        var ball = Box<SnowBallLogic>(Go("snowball", 0, 0, typeof(AutoSubscriber)), 100, true);
        // The scale grows from 1 to 2 in 4 steps of 0.25, one every 0.5 s.
        Set(ball, new { SnowBallChild = At(0, 0, ball.transform).gameObject, RotationTime = 1f, MinSize = 1f, MaxSize = 2f, ProgressStepTime = 0.5f, ProgressStepCount = 4, DecreaseProgressTime = 0.1f });
        var ded = Box<DedLogicS3>(Go("ded", 0, 200, typeof(AutoSubscriber), typeof(CTouchable)), 100);
        Wire(ded.GetComponent<CTouchable>().OnTouch, ded.gameObject, "Touch");
        // Touching the grandpa calls Touch, and he carries the ball at RootForCarry, world y 150,
        // 50 below him.
        Set(ded, new { SnowBallRoot = ball.gameObject, RootForCarry = At(0, 150, ded.transform), TorsHelperAnim = ded.gameObject.AddComponent<Animation>(), MoveSnowBall = new AnimationClip { name = "move", length = 1f } });
        ded.TorsHelperAnim.AddClip(ded.MoveSnowBall, "move");
        ded.UpDownTime = 0.25f;
        ball.Ded = ded.gameObject;
        var obstacles = Go("obstacles", 0, 0, typeof(AutoSubscriber)).AddComponent<CObstacleLogicS3>();
        // One water obstacle, tagged Respawn, moves from x 600 to -600.
        obstacles.Obstacles = new List<CObstacleLogicS3.ObstacleObjectData> { new CObstacleLogicS3.ObstacleObjectData
            { Obj = Engine.MakePrefab(Tagged("Respawn", 0, 0, 100)), BirthPoint = At(600, 0), EndPoint = At(-600, 0) } };
        obstacles.MoveSpeed = 1f;
        obstacles.ObstacleFreq = 1f;
        Log((ball.OnProgress, "progress"), (ball.OnWaterIce, "water"), (ball.OnFence, "fence"), (ball.OnRestart, "restart"), (ded.OnCarryBall, "carry"));
        On(ball.gameObject, ded.gameObject, obstacles.gameObject);
        Engine.Step(0.02f);
        Func<Vector3> water = () => GameObject.FindGameObjectsWithTag("Respawn")[0].transform.position;
        // The teller's end resets the progress total to the four steps.
        Assert.Equal(4, TellerDoneResetsProgressTo());
        // After 1.05 s two steps have passed, giving scale 1 + 2 × 0.25 = 1.5, and the water has
        // only just left x 600.
        Engine.Run(1.05f);
        Assert.Equal(new[] { "progress", "progress" }, Events);
        Assert.Equal(1.5f, ball.transform.localScale.x, 2);
        Assert.Equal(0.35f, ded.TorsHelperAnim["move"].normalizedTime, 2);
        Assert.InRange(water().x, 540f, 600f);
        Engine.Run(0.7f);
        // The water reaching the ball raises two water events and takes one step off, down to
        // 1.25.
        Assert.Equal(new[] { "progress", "progress", "water", "water" }, Events);
        Assert.Equal(1.25f, ball.transform.localScale.x, 2);

        // Touching the grandpa makes him carry the ball: it is parented to RootForCarry and keeps
        // its scale.
        Tap(ded.gameObject);
        Engine.Run(0.95f);
        Assert.Equal("carry", Events[4]);
        Assert.Equal(ded.RootForCarry, ball.transform.parent);
        Assert.Equal(1.25f, ball.transform.localScale.x, 2);
        // CarryElapsed ends the carry, and the ball is released within 0.3 s.
        ded.SendMessage("CarryElapsed");
        Engine.Run(0.3f);
        Assert.Null(ball.transform.parent);
        Engine.Run(0.5f);
        Assert.Equal("progress", Events[5]);
        Assert.InRange(ball.transform.localScale.x, 1.25f, 1.3f); // carried over the water, no step gained

        // With the fence wired to StopMoving, a Finish object placed at the ball halts the water
        // where it is.
        Wire(ball.OnFence, obstacles.gameObject, "StopMoving");
        Tagged("Finish", 0, 0, 1);
        Engine.Step(0.02f);
        var stopped = water();
        Engine.Run(0.3f);
        Assert.Equal(stopped, water());
        Assert.Equal("fence", Last);
        // At the fence the ball has no running iTween; restarting resets the scale to 1 at once,
        // and the next step removes the water.
        Assert.Equal(0, iTween.Count(ball.gameObject));
        Restart(ball.gameObject);
        Assert.Equal(1f, ball.transform.localScale.x);
        Engine.Step(0.02f);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Respawn"));
        Assert.Equal("restart", Last);
    }

    /// <summary>
    /// An 80-unit touchable at (x, -300) whose tap sends method to target; the object is named
    /// after the method.
    /// </summary>
    GameObject Button(float x, GameObject target, string method)
    {
        var b = Go(method, x, -300);
        Wire(Box<CTouchable>(b, 80).OnTouch, target, method);
        return b;
    }

    [Fact]
    public void FacePickerCyclesElementsPerPartAndLocksWhenAllAreRight()
    {
        TouchRig();
        var texts = new List<string>();
        Watch<ServiceText.SetTaskText>(e => texts.Add(e.Text));
        var elements = Go("elements").AddComponent<ChangeElementController>();
        var parts = Go("parts", 0, 0, typeof(AutoSubscriber)).AddComponent<ChangePartController>();
        // Five task headers, with arrow positions at x 300 from y 200 downwards in steps of 100.
        Set(parts, new { ElementController = elements.gameObject, HorizontalArrow = new GameObject("arrow"), TaskHeaders = new[] { "Hair", "Eye", "Nose", "Mouth", "Body" }, PartPositions = new Transform[5] });
        for (int i = 0; i < 5; i++) parts.PartPositions[i] = At(300, 200 - 100 * i);
        var all = new List<ChangeElementController.BodyElementData>();
        // Adds the two elements of one part to all, the second marked right, and returns that
        // pair.
        Func<List<ChangeElementController.BodyElementData>> part = () =>
        {
            for (int i = 0; i < 2; i++)
                all.Add(new ChangeElementController.BodyElementData { Element = Go("element"), isTrue = i == 1, Contour = new GameObject("contour") });
            return all.GetRange(all.Count - 2, 2);
        };
        Set(elements, new { Head = new ChangeElementController.BodyElementData { Element = Go("head"), Contour = new GameObject("head contour") }, Hair = part(), Eye = part(), Nose = part(), Mouth = part(), Body = part() });
        // Showing and hiding elements are done by ChangeActive actions on the controller's events.
        elements.OnShowElement.AttachedActions.Add(elements.gameObject.AddComponent<ActionChangeActive>());
        var hide = elements.gameObject.AddComponent<ActionChangeActive>();
        hide.Activate = false;
        elements.OnHideElement.AttachedActions.Add(hide);
        // A cycle change both places the arrow and reports the move complete, so switching parts
        // finishes at once.
        Wire(parts.OnCicleChange, parts.gameObject, "SetCiclePos");
        Wire(parts.OnCicleChange, parts.gameObject, "OnMoveComplete");
        Log((elements.OnTrueElement, "true"), (elements.OnFalseElement, "false"), (parts.OnChanged, "changed"));
        var right = Button(200, elements.gameObject, "ElementRight");
        var down = Button(-200, parts.gameObject, "PartDown");
        On(elements.gameObject, parts.gameObject, right, down);
        Engine.Step(0.02f);
        TellerDone();

        for (int p = 0; p < 5; p++)
        {
            var pair = all.GetRange(2 * p, 2);
            // Tapping right shows one of the pair. If that is the wrong one, a second tap hides it
            // and shows the right one, which also hides its contour and logs true.
            Tap(right);
            if (!pair[1].Element.activeSelf)
            {
                Assert.True(pair[0].Element.activeSelf);
                Tap(right);
                Assert.False(pair[0].Element.activeSelf);
            }
            Assert.True(pair[1].Element.activeSelf);
            Assert.False(pair[1].Contour.activeSelf);
            Assert.Equal("true", Last);
            // On the first part, cycling on shows the wrong element, and cycling again shows the
            // right one.
            if (p == 0)
            {
                Tap(right);
                Assert.Equal("false", Last);
                Tap(right);
                Assert.Equal("true", Last);
            }
            // PartDown moves the arrow to the next part's position, wrapping from the fifth back
            // to the first.
            Tap(down);
            Engine.Run(0.3f);
            Assert.Equal(parts.PartPositions[(p + 1) % 5].position, parts.HorizontalArrow.transform.position);
        }
        int count = Events.Count;
        // With every part right the picker is locked, and a tap adds no event.
        Tap(right);
        Assert.Equal(count, Events.Count);
        Assert.True(all.TrueForAll(e => e.Element.activeSelf == e.isTrue));
        // Each part switch sets its header upper-cased, including the wrap back to the first part,
        // and five changes are logged.
        Assert.Equal(new[] { "HAIR", "EYE", "NOSE", "MOUTH", "BODY", "HAIR" }, texts);
        Assert.Equal(5, Events.FindAll(e => e == "changed").Count);
        // The head is shown without its contour.
        Assert.False(elements.Head.Contour.activeSelf || !elements.Head.Element.activeSelf);
    }

    [Fact]
    public void GirlJumpsOnTapSpinsWhenHitAndObstaclesComeWithProgress()
    {
        TouchRig();
        var girl = Box<SnowGirlLogicS5>(Go("girl", 0, 0, typeof(AutoSubscriber)), 100, true);
        // She jumps to y 300 in 0.25 s, and a hit lasts 0.5 s.
        Set(girl, new { JumpTarget = At(0, 300), JumpTime = 0.25f, CollisionTime = 0.5f });
        var obstacles = Go("obstacles", 0, 0, typeof(AutoSubscriber)).AddComponent<CObstacleLogicS5>();
        obstacles.Obstacles = new List<CObstacleLogicS5.ObstacleObjectData> { new CObstacleLogicS5.ObstacleObjectData
            { Obj = Engine.MakePrefab(Tagged("Respawn", 0, 0, 100)), BirthPoint = At(600, 0), EndPoint = At(-600, 0) } };
        Set(obstacles, new { GameTime = 3f, ProgressStepCount = 4, MoveSpeed = 1f, ObstacleFreq = 1f });
        Log((girl.OnJump, "jump"), (girl.OnLanding, "landing"), (girl.OnCollision, "collision"), (obstacles.OnProgress, "progress"), (obstacles.OnRestart, "restart"));
        On(girl.gameObject, obstacles.gameObject);
        Engine.Step(0.02f);
        // Taps before the teller has finished are ignored.
        Tap(Vector3.zero);
        Assert.Empty(Events);
        Assert.Equal(4, TellerDoneResetsProgressTo());

        // After 1.28 s one progress step has come, and the first obstacle is between x 200 and
        // 400.
        Engine.Run(1.28f);
        Assert.Equal(new[] { "progress" }, Events);
        Assert.InRange(GameObject.FindGameObjectsWithTag("Respawn")[0].transform.position.x, 200f, 400f);
        // A tap anywhere starts a jump: she is at the top after 0.25 s and has landed 0.3 s later.
        Tap(P(-300, 300));
        Engine.Run(0.25f);
        Assert.Equal(300f, girl.transform.position.y, 0);
        Engine.Run(0.3f);
        Assert.Equal(new[] { "progress", "jump", "landing" }, Events);
        // The next obstacle then hits her, after another progress step.
        Engine.Run(0.75f);
        Assert.Equal(new[] { "progress", "jump", "landing", "progress", "collision" }, Events);
        // Right after a tap during the hit she is still turned and at y 0; once the 0.5 s hit is
        // over, a tap jumps again.
        Tap(Vector3.zero);
        Assert.NotEqual(Quaternion.identity, girl.transform.rotation);
        Assert.Equal(0f, girl.transform.position.y);
        Engine.Run(0.5f);
        Tap(Vector3.zero);
        Assert.Equal("jump", Last);
        Engine.Run(0.6f);
        Events.Clear();

        // After EndGame on both, the next 2 s log one more jump and landing and nothing else, and
        // every obstacle is removed.
        obstacles.SendMessage("EndGame");
        girl.SendMessage("EndGame");
        Engine.Run(2f);
        Assert.Equal(new[] { "jump", "landing" }, Events);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Respawn"));
        // Restart straightens her and starts the game again: a progress step and a single new
        // obstacle, then a collision since she does not jump.
        Restart(girl.gameObject);
        Assert.Equal("restart", Last);
        Assert.Equal(Quaternion.identity, girl.transform.rotation);
        Engine.Run(1.1f);
        Assert.Equal("progress", Last);
        Assert.Single(GameObject.FindGameObjectsWithTag("Respawn"));
        Engine.Run(0.6f);
        Assert.Equal("collision", Last);
    }

    [Fact]
    public void CatJumpsObstaclesAcceleratesAndFailsOffScreenAndStepsAreCounted()
    {
        TouchRig();
        var cat = Box<KotLogic>(Go("cat", 0, 0, typeof(AutoSubscriber)), 100, true);
        // The jump target is a child of the cat, 300 above it.
        Set(cat, new { JumpTarget = At(0, 300, cat.transform), JumpTime = 0.25f, AccelerationDistance = 300f, AccelerationSpeed = 0.5f });
        var s6 = Go("controller").AddComponent<GameControllerS6>();
        s6.SarafanSteps = 3;
        Log((cat.OnJump, "jump"), (cat.OnLanding, "landing"), (cat.OnFailGame, "fail"), (cat.OnRestart, "restart"),
            (s6.OnShowClock, "clock"), (s6.OnHideSarafan, "sarafan"));
        On(cat.gameObject, s6.gameObject);
        Engine.Step(0.02f);

        // An obstacle at the cat makes it jump on its own, reaching about y 300 after 0.25 s and
        // then landing.
        var obstacle = Tagged("Respawn", 0, 0, 100);
        Engine.Run(0.25f);
        Assert.InRange(cat.transform.position.y, 290f, 300f);
        Engine.Run(0.3f);
        Assert.Equal(new[] { "jump", "landing" }, Events);
        Obj.Destroy(obstacle);
        // Acceleration moves the cat 300 to the right, and 0.7 s later it is at (300,0).
        cat.SendMessage("Acceleration");
        Engine.Run(0.7f);
        Assert.Equal(P(300, 0), cat.transform.position);
        Tagged("Respawn", 300, 0, 100);
        Engine.Run(0.1f);
        // A second Acceleration, sent during the jump over the new obstacle, still carries the cat
        // on to x 600, which ends the game with fail.
        cat.SendMessage("Acceleration");
        Assert.Equal(300f, cat.transform.position.x);
        Engine.Run(0.5f);
        Assert.Equal(new[] { "jump", "landing", "jump", "landing" }, Events);
        Engine.Run(0.7f);
        Assert.Equal(600f, cat.transform.position.x);
        Assert.Equal("fail", Events[4]);
        // Restart puts the cat back at the origin.
        Restart(cat.gameObject);
        Assert.Equal(Vector3.zero, cat.transform.position);
        Assert.Equal("restart", Events[5]);

        // Sarafan progress is silent until the third of the three steps, which shows the clock and
        // hides the sarafan.
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(6, Events.Count);
            s6.SendMessage("SarafanProgress");
        }
        Assert.Equal(new[] { "clock", "sarafan" }, Events.GetRange(6, 2));
    }

    [Fact]
    public void ParkourKidAimsJumpsAlongThePathFailsOnFinishAndRestarts()
    {
        TouchRig();
        var kid = Box<KidJumpingLogic>(Go("kid", -300, -100, typeof(AutoSubscriber)), 50, true);
        // The boards bound the aim to x -400..400 and y -100..300; a jump takes 0.5 s.
        Set(kid, new { isFirst = true, isRight = false, ParabollaStartPoint = kid.transform, UpperBoard = At(0, 300), BottomBoard = At(0, -100), LeftBoard = At(-400, 0), RightBoard = At(400, 0), JumpTime = 0.5f, DotCount = 10, DotObj = DotPrefab() });
        Wire(kid.OnMoveToStartPos, kid.gameObject, "Activate");
        Wire(kid.OnJump, kid.gameObject, "Jump");
        Log((kid.OnShowFlyPath, "aim"), (kid.OnJump, "jump"), (kid.OnLanding, "landing"), (kid.OnFail, "fail"));
        On(kid.gameObject);
        Engine.Step(0.02f);
        // A tap before the teller has finished does nothing.
        Tap(Vector3.zero);
        Assert.Empty(Events);
        TellerDone();

        // The first tap only aims, and no dots are left after a step.
        Tap(P(0, 200));
        Assert.Equal(new[] { "aim" }, Events);
        Engine.Step(0.02f);
        Assert.Empty(Dots());
        // Dragging to (600,900) clamps the path to the right and upper boards, putting a dot at
        // (400,300).
        Press(P(0, 100), true);
        Press(P(600, 900), true);
        Assert.Contains(Dots(), d => Vector3.Distance(d, P(400, 300)) < 0.1f);
        // Releasing at (0,200) jumps along a path topped there: the kid rises to about 200 by
        // mid-jump and lands at the mirror point (300,-100) after 0.5 s.
        Press(P(0, 200), true);
        Press(P(0, 200), false);
        Engine.Run(0.25f);
        Assert.InRange(kid.transform.position.y, 150f, 201f);
        Engine.Run(0.3f);
        Assert.Equal(new[] { "aim", "aim", "jump", "landing" }, Events);
        Assert.True(Vector3.Distance(P(300, -100), kid.transform.position) < 1f);
        // After landing, further taps do nothing.
        Tap(P(0, 200));
        Assert.Equal(4, Events.Count);

        // Restart returns the kid to (-300,-100); a Finish object at the top of the next path
        // makes that jump fail, and the kid stops between x -100 and 0.
        Restart(kid.gameObject);
        Assert.Equal(P(-300, -100), kid.transform.position);
        Tagged("Finish", 0, 200, 50);
        Tap(P(0, 200));
        Engine.Run(0.6f);
        Assert.Equal("fail", Last);
        Assert.InRange(kid.transform.position.x, -100f, 0f);
    }

    [Fact]
    public void RunnerRaisesZonesAndGrandpaPhasesOnlyInTheGreenZone()
    {
        TouchRig();
        var runner = Go("indicator").AddComponent<CRunnerIndicatorLogic>();
        runner.gameObject.AddComponent<AutoSubscriber>();
        // The runner moves between y -200 and 200 in cycles of 1 s, with the green zone from 50 to
        // 150.
        Set(runner, new { Runner = new GameObject("runner"), LowerBoard = At(400, -200), UpperBoard = At(400, 200), GreenZoneLower = At(400, 50), GreenZoneUpper = At(400, 150), TimeCicle = 1f, TimeCicleIncrease = 2f });
        var ded = Box<CDedLogicS9>(Go("ded", 0, 0, typeof(AutoSubscriber), typeof(CTouchable)), 100);
        Wire(ded.GetComponent<CTouchable>().OnTouch, ded.gameObject, "Touch");
        // Entering green sends SetGreenZone with 1; entering red sends it with an integer
        // parameter left at its default.
        var green = Wire(runner.OnGreenZone, ded.gameObject, "SetGreenZone");
        green.ParamType = ActionUnityMessage.ParameterType.Integer;
        green.IntParam = 1;
        Wire(runner.OnRedZone, ded.gameObject, "SetGreenZone").ParamType = ActionUnityMessage.ParameterType.Integer;
        Log((runner.OnGreenZone, "green"), (runner.OnRedZone, "red"), (runner.OnShowHelp, "help"), (ded.OnPhase1, "phase1"), (ded.OnPhase2, "phase2"), (ded.OnFail, "fail"));
        On(runner.gameObject, ded.gameObject);
        Engine.Step(0.02f);
        // The grandpa cannot be touched until the teller has finished.
        Assert.False(ded.collider.enabled);
        TellerDone();
        Assert.True(ded.collider.enabled);

        Engine.Run(0.3f);
        // A touch outside the green zone fails.
        Tap(ded.gameObject);
        Assert.Equal(new[] { "fail" }, Events);
        Engine.Run(0.35f);
        Assert.Equal(new[] { "fail", "green", "help" }, Events);
        // A touch in green plus NextPhase gives phase one, and the next touch in green gives phase
        // two; help is shown each time green is entered.
        Tap(ded.gameObject);
        ded.SendMessage("NextPhase");
        Engine.Run(0.3f);
        Assert.Equal(new[] { "fail", "green", "help", "phase1", "red" }, Events);
        Engine.Run(0.3f);
        Tap(ded.gameObject);
        Assert.Equal(new[] { "fail", "green", "help", "phase1", "red", "green", "help", "phase2" }, Events);

        // After IncreaseSpeed the runner reaches the upper board within 0.52 s.
        runner.SendMessage("IncreaseSpeed");
        Engine.Run(0.52f);
        Assert.Equal(200f, runner.Runner.transform.position.y, 0);
        Assert.Equal(2, Events.FindAll(e => e == "help").Count);
    }

    [Fact]
    public void SpeedIndicatorRunsDownRefillsOnTapsAndDrivesScrollAndPitch()
    {
        TouchRig();
        var area = Go("back", 0, 0, typeof(MeshRenderer)).AddComponent<CAreaObjectLogic>();
        area.renderer.material = new Material(Shader.Find("Diffuse"));
        var speed = Go("speed", 0, 0, typeof(AutoSubscriber)).AddComponent<SpeedIndicator>();
        speed.AreaObject = area.gameObject;
        speed.EngineAudio = speed.gameObject.AddComponent<AudioSource>();
        speed.EngineAudio.pitch = 1.5f;
        // Speed falls after a 0.5 s pause, and each pedal tap adds 0.5. Area speed is kept within
        // 0.1..1 and pitch within 0.5..1.5.
        Set(speed, new { SpeedDecrease = 1f, AccelerateSpeed = 4f, AccelerateValue = 0.5f, PauseBeforeDecreaseSpeed = 0.5f, ProgressSteps = 3, ProgressStepTimeMin = 0.5f, ProgressStepTimeMax = 1.5f, AreaSpeedMin = 0.1f, AreaSpeedMax = 1f, PitchMin = 0.5f, PitchMax = 1.5f });
        var pedal = Button(0, speed.gameObject, "Accelerate");
        var ice = Go("ice cream", 0, 0, typeof(AutoSubscriber)).AddComponent<IceCreamIndicator>();
        Set(ice, new { MeltTime = 4f, InitValue = 1f, EndValue = 0.2f });
        Log((speed.OnGreen, "green"), (speed.OnYellow, "yellow"), (speed.OnRed, "red"), (speed.OnProgress, "progress"), (speed.OnShowHelp, "help"), (ice.OnFailGame, "melted"));
        On(area.gameObject, speed.gameObject, pedal, ice.gameObject);
        Engine.Step(0.02f);
        // The area starts at full speed.
        Assert.Equal(1f, area.Speed);
        Assert.Equal(3, TellerDoneResetsProgressTo());
        Assert.Equal(new[] { "help" }, Events);
        Engine.Run(1.1f);
        // After 1.1 s there is a progress step, yellow, area speed 0.7 and pitch about 1.17. Both
        // fit one value of about 2/3 mapped into their ranges: 0.1 + 0.9 × 2/3 = 0.7 and 0.5 + 2/3
        // ≈ 1.17.
        Assert.Equal(new[] { "help", "progress", "yellow" }, Events);
        Assert.Equal(0.7f, area.Speed, 1);
        Assert.Equal(1.5f - 1f / 3f, speed.EngineAudio.pitch, 1);
        Assert.InRange(area.renderer.material.mainTextureOffset.y, 0.85f, 1f);
        Engine.Run(1.4f);
        Assert.Equal("red", Last);
        float slow = area.Speed;
        // Three taps 0.2 s apart lift the indicator from red through yellow to green, with a
        // progress step in between, and the area speeds up.
        for (int i = 0; i < 3; i++)
        {
            Tap(pedal);
            Engine.Run(0.2f);
        }
        Assert.Equal(new[] { "help", "progress", "yellow", "progress", "red", "yellow", "progress", "green" }, Events);
        Assert.True(area.Speed > slow + 0.3f);
        // The ice cream melts in 4 s, ending at its EndValue scale of 0.2 and failing the game.
        Engine.Run(1f);
        Assert.Equal("melted", Last);
        Assert.Equal(0.2f, ice.transform.localScale.y, 3);

        speed.SendMessage("StopGame");
        ice.SendMessage("StopGame");
        // Restart resets area speed, pitch and ice scale. The ice melts again at once, while the
        // speed bar only drops after its 0.5 s pause.
        Restart(speed.gameObject);
        Assert.Equal(1f, area.Speed);
        Assert.Equal(1.5f, speed.EngineAudio.pitch);
        Assert.Equal(1f, ice.transform.localScale.y);
        Engine.Run(0.45f);
        Assert.Equal(1f, speed.transform.localScale.y);
        Assert.True(ice.transform.localScale.y < 0.95f);
        Engine.Run(0.2f);
        Assert.True(speed.transform.localScale.y < 0.95f);

        // a refill past full in green is not carried into a later refill in yellow
        Events.Clear();
        Tap(pedal);
        Engine.Run(2.3f);
        Assert.Contains("yellow", Events);
        Tap(pedal);
        Engine.Run(0.3f);
        Assert.DoesNotContain("green", Events);
    }

    [Fact]
    public void UiHeightFollowsTheScreenAspectAndATouchedObjectScalesItsSprite()
    {
        TouchRig();
        Screen.width = 1280;
        Screen.height = 720;
        // AdjustUI sets the UIRoot's height from the screen size set above.
        var root = Go("ui root", 0, 0, typeof(AdjustUI)).GetComponent<UIRoot>();
        On(Go("progress", 0, 0, typeof(ProgressTextHelper), typeof(AutoSubscriber)));
        var hidden = Box<HiddenObject>(Go("hidden"), 100);
        Set(hidden, new { HiddenCopy = new GameObject("copy", typeof(exSprite)), HideCopyOnStart = false, CustomAction = new GameObject("scale", typeof(ChangeSpriteScale)) });
        hidden.CustomAction.GetComponent<ChangeSpriteScale>().Scale = new Vector2(2f, 0.5f);
        On(root.gameObject, hidden.gameObject);
        Engine.Step(0.02f);
        // 576 equals 1024 × 720 / 1280.
        Assert.Equal(576, root.manualHeight);
        // Tapping the hidden object runs its custom action, which scales the copy's sprite to (2,
        // 0.5).
        Tap(Vector3.zero);
        Assert.Equal(new Vector2(2f, 0.5f), hidden.HiddenCopy.GetComponent<exSprite>().scale);
    }
}
