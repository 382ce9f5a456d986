using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static GEvents;

// Page scenes built as the editor holds them: objects made inactive, fields set, then activated together.
public abstract class PageTest : EngineTest
{
    protected readonly List<string> Events = new List<string>();
    readonly GameObject m_recorder = new GameObject("recorder");

    public class Rec : ActionBase
    {
        public List<string> Log;
        public string Name;
        protected override void DoActionImpl(GameObject target) { Log.Add(Name); }
    }

    protected static GameObject Go(string name, float x = 0, float y = 0, params Type[] types)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = new Vector3(x, y, 0);
        foreach (Type t in types) go.AddComponent(t);
        return go;
    }

    protected static T Box<T>(GameObject go, float size) where T : Component
    {
        go.AddComponent<BoxCollider>().size = new Vector3(size, size, 1);
        return go.AddComponent<T>();
    }

    protected static void On(params GameObject[] gos) { foreach (GameObject go in gos) go.SetActive(true); }

    // An Unity Message action on the page: the event point sends the method to the target.
    protected static ActionUnityMessage Wire(EventPoint ep, GameObject target, string method)
    {
        var a = target.AddComponent<ActionUnityMessage>();
        a.TargetObject = target;
        a.MethodName = method;
        ep.AttachedActions.Add(a);
        return a;
    }

    protected void Log(EventPoint ep, string name)
    {
        var r = m_recorder.AddComponent<Rec>();
        r.Log = Events;
        r.Name = name;
        ep.AttachedActions.Add(r);
    }

    // Main camera (1 unit = 1 pixel, screen centre at the origin), touch controller, page input and picking.
    protected static Camera Rig()
    {
        var cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        cam.orthographic = true;
        cam.orthographicSize = Screen.height / 2f;
        cam.transform.position = new Vector3(0, 0, -10);
        On(Go("input", 0, 0, typeof(TouchController), typeof(PageInput), typeof(PickingHelper)));
        return cam;
    }

    protected static Vector3 ScreenAt(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

    protected static void Press(Vector3 world, bool down)
    {
        Input.SetMousePosition(ScreenAt(world));
        Input.SetMouseButton(0, down);
        Engine.Step(1f / 60f);
    }

    protected static void Tap(Vector3 world) { Press(world, true); Press(world, false); }

    protected static void TellerDone() { ActionEvent<Page.StartTellerIsDone>.Call(); }
}

public class MechanicsTests : PageTest
{
    GameObject Kid(string name, float x, GameObject ckc)
    {
        var kid = Go(name, x, 0);
        var k = Box<KinderLogic>(kid, 100);
        kid.AddComponent<CTouchable>();
        k.CKC = ckc;
        k.BallInitPosition = k.RootForBall = Go(name + " hands", x, 60).transform;
        k.TrueTargetBallPoint = Go(name + " catch", x, 50).transform;
        k.FalseTargetBallPoint = Go(name + " miss", x, -200).transform;
        k.BallInitPosition.parent = kid.transform;
        k.TrueTargetBallPoint.parent = kid.transform;
        k.FalseTargetBallPoint.parent = kid.transform;
        On(k.BallInitPosition.gameObject, k.TrueTargetBallPoint.gameObject, k.FalseTargetBallPoint.gameObject);
        Log(k.OnReadyToCatch, name + " ready");
        Log(k.OnIdle, name + " idle");
        Log(k.OnCatch, name + " catch");
        Log(k.OnFail, name + " fail");
        return kid;
    }

    [Fact]
    public void BallGameThrowsToTheReadyKidAndSwapsSidesMissesOnTheWrongOne()
    {
        Rig();
        var ckcGo = Go("catchers", 0, 0, typeof(AutoSubscriber));
        var tkcGo = Go("throwers", 0, 0, typeof(AutoSubscriber));
        var changerGo = Go("changer");
        var ckc = ckcGo.AddComponent<CatchKinderController>();
        var tkc = tkcGo.AddComponent<ThrowingKinderController>();
        var changer = changerGo.AddComponent<KinderChanger>();
        ckc.CatchBallTime = 2f;
        ckc.PauseBeforeNewCatch = 0.5f;
        ckc.Hand = Go("hand");
        tkc.Ball = Go("ball");
        tkc.UpperPointBall = Go("upper", 0, 300).transform;
        tkc.BallMoveSpeed = 1f;
        tkc.RotationTime = 0.5f;
        var kids = new List<GameObject> { Kid("L1", -400, ckcGo), Kid("L2", -250, ckcGo), Kid("R1", 250, ckcGo), Kid("R2", 400, ckcGo) };
        changer.KinderLeft = kids.GetRange(0, 2);
        changer.KinderRight = kids.GetRange(2, 2);
        changer.TKC = tkc;
        changer.CKC = ckc;
        foreach (GameObject kid in kids)
        {
            var k = kid.GetComponent<KinderLogic>();
            kid.AddComponent<ActionThrowBall>().ThrowResult = true;
            k.OnPrepareToTargetThrow.AttachedActions.Add(kid.GetComponent<ActionThrowBall>());
            var miss = kid.AddComponent<ActionThrowBall>();
            k.OnPrepareToMissThrow.AttachedActions.Add(miss);
            Wire(k.OnThrowBall, tkcGo, "DoMoveBall");
        }
        Wire(tkc.OnTargetBall, changerGo, "ExchangeKinder");
        Wire(tkc.OnMissBall, tkcGo, "RepeatThrow");
        Wire(tkc.OnMissBall, ckcGo, "NewCatch");
        Wire(changer.OnExchangeKinder, ckcGo, "NewCatch");
        Log(ckc.OnShowHelp, "help");
        Log(tkc.OnBallFly, "fly");
        On(ckcGo, tkcGo, changerGo, ckc.Hand, tkc.Ball, tkc.UpperPointBall.gameObject);
        kids.ForEach(k => k.SetActive(true));
        Engine.Step(0.02f);

        GameObject thrower = tkc.Ball.transform.parent.parent.gameObject;
        List<GameObject> catchers = changer.KinderLeft.Contains(thrower) ? changer.KinderRight : changer.KinderLeft;
        Assert.False(thrower.collider.enabled);
        Assert.True(catchers.TrueForAll(c => c.collider.enabled));

        TellerDone();
        GameObject ready = catchers.Find(c => Events.Contains(c.name + " ready"));
        Assert.Contains("help", Events);
        Engine.Run(2.1f);
        Assert.Contains(ready.name + " idle", Events);
        Events.Clear();
        Engine.Run(0.6f);
        ready = catchers.Find(c => Events.Contains(c.name + " ready"));
        Assert.NotNull(ready);

        Vector3 start = tkc.Ball.transform.position;
        Tap(ready.transform.position);
        float top = start.y;
        for (int i = 0; i < 90; i++)
        {
            Engine.Step(1f / 60f);
            top = Mathf.Max(top, tkc.Ball.transform.position.y);
        }
        Assert.Contains("fly", Events);
        Assert.True(top > 150f);
        Assert.Contains(ready.name + " catch", Events);
        Assert.Equal(ready.transform, tkc.Ball.transform.parent.parent);
        Assert.True(catchers.TrueForAll(c => !c.collider.enabled));
        Assert.True(thrower.collider.enabled);

        Engine.Run(0.6f);
        GameObject holder = ready;
        List<GameObject> newCatchers = changer.KinderLeft.Contains(thrower) ? changer.KinderLeft : changer.KinderRight;
        ready = newCatchers.Find(c => Events.Contains(c.name + " ready"));
        GameObject wrong = newCatchers.Find(c => c != ready);
        Tap(wrong.transform.position);
        Engine.Run(1.5f);
        Assert.Contains(wrong.name + " fail", Events);
        Assert.DoesNotContain(wrong.name + " catch", Events);
        Assert.Equal(holder.GetComponent<KinderLogic>().RootForBall, tkc.Ball.transform.parent);
    }

    [Fact]
    public void OldMansSequenceAdvancesOnTheExpectedActionsAndResetsOnWrongOnes()
    {
        Rig();
        var pageGo = Go("page");
        var page = pageGo.AddComponent<Page>();
        var connector = pageGo.AddComponent<CEventsConnector>();
        var logicGo = Go("buttons");
        var cab = logicGo.AddComponent<CActionButton>();
        var manGo = Go("old mans");
        var man = manGo.AddComponent<COldMansLogic>();
        cab.OldMans = manGo;
        cab.ActionButtons = new List<GameObject>();
        var slots = new List<float>();
        var types = (CActionButton.ActionTouch.ActionType[])Enum.GetValues(typeof(CActionButton.ActionTouch.ActionType));
        for (int i = 0; i < 6; i++)
        {
            var b = Go(types[i].ToString(), -300 + 120 * i, -250);
            Box<exSprite>(b, 100);
            var act = b.AddComponent<ActionTouchActionButton>();
            act.Action = types[i];
            b.AddComponent<CTouchable>().OnTouch.AttachedActions.Add(act);
            cab.ActionButtons.Add(b);
            slots.Add(b.transform.position.x);
            string hide = types[i] + "_HIDE";
            page.Events.Add(new Page.PageEvent { Uid = "uid-" + hide, Name = hide });
            var entry = new CEventsConnector.PageEventEntry { EventUid = "uid-" + hide };
            Log(entry.OnPageEvent, hide);
            var off = b.AddComponent<ActionChangeActive>();
            off.Activate = false;
            off.TargetObject = b;
            entry.OnPageEvent.AttachedActions.Add(off);
            connector.PageEvents.Add(entry);
        }
        Log(man.OnWriteState, "write");
        Log(man.OnPutState, "put");
        Log(man.OnMarkaState, "marka");
        Log(man.OnLampaState, "lampa");
        Log(cab.OnGoodAction, "good");
        Log(cab.OnBadAction, "bad");
        Log(cab.OnFinish, "finish");
        On(pageGo, logicGo, manGo);
        cab.ActionButtons.ForEach(b => b.SetActive(true));
        Engine.Step(0.02f);
        var shuffled = cab.ActionButtons.ConvertAll(b => b.transform.position.x);
        shuffled.Sort();
        Assert.Equal(slots, shuffled);

        Func<string, GameObject> button = n => cab.ActionButtons.Find(b => b.name == n);
        Action<string> play = n =>
        {
            Tap(button(n).transform.position);
            Assert.False(button("WRITE").collider.enabled);
            Assert.Equal(0.5f, button("PUT").GetComponent<exSprite>().color.a);
            Engine.Run(1.1f);
            cab.SendMessage("AnimationComplete");
        };
        Tap(button("WRITE").transform.position);
        Assert.Empty(Events);
        TellerDone();

        play("LAMPA");
        var rest = cab.ActionButtons.FindAll(b => b.name != "LAMPA").ConvertAll(b => b.transform.position.x);
        rest.Sort();
        Assert.Equal(slots.GetRange(1, 5), rest);
        play("PUT");
        Assert.True(button("WRITE").collider.enabled);
        play("WRITE");
        play("PUT");
        play("MARKA");
        Assert.Equal(new[] { "LAMPA_HIDE", "lampa", "bad", "put", "bad", "WRITE_HIDE", "write", "good", "PUT_HIDE", "put", "good",
            "MARKA_HIDE", "marka", "finish", "good" }, Events);
        Assert.True(cab.ActionButtons.TrueForAll(b => !b.activeSelf));
    }

    [Fact]
    public void RefereeGivesTurnsAndTheKidThrowsAlongTheAimedParabola()
    {
        Rig();
        var judgeGo = Go("judge", 0, 0, typeof(AutoSubscriber));
        var judge = judgeGo.AddComponent<JudgeKidLogic>();
        judge.PauseBeforeNextFigure = 0.5f;
        var left = Go("left kid", -300, -100, typeof(AutoSubscriber)).AddComponent<ThrowingKidLogic>();
        var kidGo = Go("right kid", 300, -100, typeof(AutoSubscriber));
        var kid = kidGo.AddComponent<ThrowingKidLogic>();
        kid.ParabollaStartPoint = kidGo.transform;
        kid.UpperBoard = Go("upper", 0, 300).transform;
        kid.BottomBoard = Go("bottom", 0, 0).transform;
        kid.FlySpeed = 100f;
        kid.DotCount = 10;
        kid.DotObj = new GameObject("dot", typeof(exSprite));
        Engine.MakePrefab(kid.DotObj);
        var ball = Go("snezhok");
        ball.AddComponent<BoxCollider>().isTrigger = true;
        var redirect = ball.AddComponent<RedirectOnTrigger>();
        Wire(redirect.OnTarget, kidGo, "OnTargetHit");
        Wire(redirect.OnCollision, kidGo, "OnCollision");
        ball.SetActive(true);
        kid.Snezhok = Engine.MakePrefab(ball);
        var figure = Go("figure", -300, -100);
        figure.tag = "Finish";
        var figureLogic = Box<FigureLogic>(figure, 80);
        for (int i = 0; i < 3; i++) new GameObject("part").transform.parent = figure.transform;
        figureLogic.OnDestruct.AttachedActions.Add(figure.AddComponent<ActionFigureDestruction>());
        var obstacle = Go("obstacle", -100, -100);
        obstacle.AddComponent<BoxCollider>().size = new Vector3(40, 40, 1);
        Wire(judge.OnLeftKidBuilding, left.gameObject, "BuildFigure");
        Wire(left.OnBuildFigure, judgeGo, "BuildingComplete");
        Wire(judge.OnRightKidShootMode, kidGo, "ShootMode");
        Wire(kid.OnThrow, kidGo, "SnezhokThrow");
        Wire(kid.OnTarget, judgeGo, "ShootComplete");
        Wire(judge.OnProgress, judgeGo, "JumpComplete");
        Log(kid.OnShowFlyPath, "aim");
        Log(kid.OnFlySnow, "fly");
        Log(judge.OnProgress, "progress");
        Log(judge.OnRightKidBuilding, "right builds");
        On(judgeGo, left.gameObject, kidGo, kid.UpperBoard.gameObject, kid.BottomBoard.gameObject, figure, obstacle);
        Engine.Step(0.02f);
        TellerDone();

        Press(new Vector3(100, 150, 0), true);
        Assert.Equal(new[] { "aim" }, Events);
        var dots = Array.ConvertAll(UnityEngine.Object.FindObjectsOfType(typeof(exSprite)), d => ((exSprite)d).transform.position);
        Assert.Equal(11, dots.Length);
        Assert.Contains(dots, d => Vector3.Distance(d, new Vector3(100, 150, 0)) < 0.1f);
        Assert.Contains(dots, d => Vector3.Distance(d, new Vector3(-100, -100, 0)) < 0.1f);
        Press(new Vector3(100, 900, 0), true);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType(typeof(exSprite)), d => Mathf.Abs(((exSprite)d).transform.position.y - 300) < 0.1f);
        Press(new Vector3(100, 150, 0), true);
        Press(new Vector3(100, 150, 0), false);
        Engine.Run(1.2f);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType(typeof(exSprite)));
        Assert.Equal(new[] { "aim", "fly" }, Events);
        Assert.Equal(3, figure.transform.childCount);
        var stopped = (RedirectOnTrigger)UnityEngine.Object.FindObjectOfType(typeof(RedirectOnTrigger));
        Assert.InRange(stopped.transform.position.x, -130f, -60f);

        Tap(new Vector3(0, 200, 0));
        Engine.Run(1.2f);
        Assert.Equal(new[] { "aim", "fly", "aim", "fly", "progress" }, Events);
        Engine.Run(0.5f);
        Assert.Equal(0, figure.transform.childCount);
        Assert.Equal("right builds", Events[Events.Count - 1]);
        Tap(new Vector3(0, 200, 0));
        Assert.Equal(6, Events.Count);
    }

    [Fact]
    public void SnowballGrowsShrinksInWaterIsCarriedByGrandpaAndStopsAtTheFence()
    {
        Rig();
        int steps = 0;
        var reset = GEvents.I.Subscribe<ProgressTextHelper.ProgressReset>(e => steps = e.Total);
        var ballGo = Go("snowball", 0, 0, typeof(AutoSubscriber));
        var ball = Box<SnowBallLogic>(ballGo, 100);
        ballGo.collider.isTrigger = true;
        ball.SnowBallChild = Go("snow");
        ball.SnowBallChild.transform.parent = ballGo.transform;
        ball.RotationTime = 1f;
        ball.MinSize = 1f;
        ball.MaxSize = 2f;
        ball.ProgressStepTime = 0.5f;
        ball.ProgressStepCount = 4;
        ball.DecreaseProgressTime = 0.1f;
        var dedGo = Go("ded", 0, 200, typeof(AutoSubscriber));
        var ded = Box<DedLogicS3>(dedGo, 100);
        Wire(dedGo.AddComponent<CTouchable>().OnTouch, dedGo, "Touch");
        ded.SnowBallRoot = ballGo;
        ded.RootForCarry = Go("hands", 0, 150).transform;
        ded.RootForCarry.parent = dedGo.transform;
        ded.TorsHelperAnim = dedGo.AddComponent<Animation>();
        ded.MoveSnowBall = new AnimationClip { name = "move", length = 1f };
        ded.TorsHelperAnim.AddClip(ded.MoveSnowBall, "move");
        ded.UpDownTime = 0.25f;
        ball.Ded = dedGo;
        var obstaclesGo = Go("obstacles", 0, 0, typeof(AutoSubscriber));
        var obstacles = obstaclesGo.AddComponent<CObstacleLogicS3>();
        var water = Go("water", 0, 0);
        water.tag = "Respawn";
        water.AddComponent<BoxCollider>().size = new Vector3(100, 100, 1);
        obstacles.Obstacles = new List<CObstacleLogicS3.ObstacleObjectData> { new CObstacleLogicS3.ObstacleObjectData
            { Obj = Engine.MakePrefab(water), BirthPoint = Go("birth", 600).transform, EndPoint = Go("end", -600).transform } };
        obstacles.MoveSpeed = 1f;
        obstacles.ObstacleFreq = 1f;
        Log(ball.OnProgress, "progress");
        Log(ball.OnWaterIce, "water");
        Log(ball.OnFence, "fence");
        Log(ball.OnRestart, "restart");
        Log(ded.OnCarryBall, "carry");
        On(ballGo, dedGo, obstaclesGo, ball.SnowBallChild, ded.RootForCarry.gameObject);
        Engine.Step(0.02f);
        TellerDone();
        Engine.Run(1.05f);
        reset.Unsubscribe();
        Assert.Equal(4, steps);
        Assert.Equal(new[] { "progress", "progress" }, Events);
        Assert.Equal(1.5f, ballGo.transform.localScale.x, 2);
        Assert.Equal(0.35f, ded.TorsHelperAnim["move"].normalizedTime, 2);
        Assert.InRange(GameObject.FindGameObjectsWithTag("Respawn")[0].transform.position.x, 540f, 600f);
        Engine.Run(0.7f);
        Assert.Equal(new[] { "progress", "progress", "water", "water" }, Events);
        Assert.Equal(1.25f, ballGo.transform.localScale.x, 2);

        Tap(dedGo.transform.position);
        Engine.Run(0.95f);
        Assert.Equal("carry", Events[4]);
        Assert.Equal(ded.RootForCarry, ballGo.transform.parent);
        Assert.Equal(1f, ded.TorsHelperAnim["move"].normalizedTime);
        Assert.Equal(1.25f, ballGo.transform.localScale.x, 2);
        dedGo.SendMessage("CarryElapsed");
        Engine.Run(0.3f);
        Assert.Null(ballGo.transform.parent);
        Engine.Run(0.5f);
        Assert.Equal("progress", Events[5]);

        var fence = Go("fence", 0, 0);
        fence.tag = "Finish";
        fence.AddComponent<BoxCollider>();
        Wire(ball.OnFence, obstaclesGo, "StopMoving");
        On(fence);
        Engine.Step(0.02f);
        var stopped = GameObject.FindGameObjectsWithTag("Respawn")[0].transform.position;
        Engine.Run(0.3f);
        Assert.Equal(stopped, GameObject.FindGameObjectsWithTag("Respawn")[0].transform.position);
        Assert.Equal("fence", Events[Events.Count - 1]);
        Assert.Equal(0, iTween.Count(ballGo));
        ballGo.AddComponent<ActionRestartGame>().DoAction(ballGo);
        Assert.Equal(1f, ballGo.transform.localScale.x);
        Engine.Step(0.02f);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Respawn"));
        Assert.Equal("restart", Events[Events.Count - 1]);
    }

    GameObject Button(string name, float x, GameObject target, string method)
    {
        var b = Go(name, x, -300);
        Wire(Box<CTouchable>(b, 80).OnTouch, target, method);
        return b;
    }

    [Fact]
    public void FacePickerCyclesElementsPerPartAndLocksWhenAllAreRight()
    {
        Rig();
        var texts = new List<string>();
        var sub = GEvents.I.Subscribe<ServiceText.SetTaskText>(e => texts.Add(e.Text));
        var elementsGo = Go("elements");
        var elements = elementsGo.AddComponent<ChangeElementController>();
        var partsGo = Go("parts", 0, 0, typeof(AutoSubscriber));
        var parts = partsGo.AddComponent<ChangePartController>();
        parts.ElementController = elementsGo;
        parts.HorizontalArrow = Go("arrow", 300, 200);
        parts.TaskHeaders = new[] { "Hair", "Eye", "Nose", "Mouth", "Body" };
        parts.PartPositions = new Transform[5];
        var all = new List<ChangeElementController.BodyElementData>();
        Func<string, List<ChangeElementController.BodyElementData>> part = n =>
        {
            var list = new List<ChangeElementController.BodyElementData>();
            for (int i = 0; i < 2; i++)
                list.Add(new ChangeElementController.BodyElementData { Element = Go(n + i), isTrue = i == 1, Contour = new GameObject(n + " contour") });
            all.AddRange(list);
            return list;
        };
        elements.Head = new ChangeElementController.BodyElementData { Element = Go("head"), Contour = new GameObject("head contour") };
        elements.Hair = part("hair");
        elements.Eye = part("eye");
        elements.Nose = part("nose");
        elements.Mouth = part("mouth");
        elements.Body = part("body");
        for (int i = 0; i < 5; i++) parts.PartPositions[i] = new GameObject("slot").transform;
        for (int i = 0; i < 5; i++) parts.PartPositions[i].position = new Vector3(300, 200 - 100 * i, 0);
        var show = elementsGo.AddComponent<ActionChangeActive>();
        var hide = elementsGo.AddComponent<ActionChangeActive>();
        hide.Activate = false;
        elements.OnShowElement.AttachedActions.Add(show);
        elements.OnHideElement.AttachedActions.Add(hide);
        Wire(parts.OnCicleChange, partsGo, "SetCiclePos");
        Wire(parts.OnCicleChange, partsGo, "OnMoveComplete");
        Log(elements.OnTrueElement, "true");
        Log(elements.OnFalseElement, "false");
        Log(parts.OnChanged, "changed");
        var right = Button("right", 200, elementsGo, "ElementRight");
        var down = Button("down", -200, partsGo, "PartDown");
        On(elementsGo, partsGo, parts.HorizontalArrow, right, down);
        Engine.Step(0.02f);
        TellerDone();

        for (int p = 0; p < 5; p++)
        {
            var pair = all.GetRange(2 * p, 2);
            Tap(right.transform.position);
            if (!pair[1].Element.activeSelf)
            {
                Assert.True(pair[0].Element.activeSelf);
                Tap(right.transform.position);
                Assert.False(pair[0].Element.activeSelf);
            }
            Assert.True(pair[1].Element.activeSelf);
            Assert.False(pair[1].Contour.activeSelf);
            Assert.Equal("true", Events[Events.Count - 1]);
            if (p == 0)
            {
                Tap(right.transform.position);
                Assert.Equal("false", Events[Events.Count - 1]);
                Tap(right.transform.position);
                Assert.Equal("true", Events[Events.Count - 1]);
            }
            Assert.True(elements.Head.Element.activeSelf);
            Assert.False(elements.Head.Contour.activeSelf);
            if (p < 4)
            {
                Tap(down.transform.position);
                Engine.Run(0.3f);
                Assert.Equal(parts.PartPositions[p + 1].position, parts.HorizontalArrow.transform.position);
            }
        }
        Tap(down.transform.position);
        Assert.Equal(parts.PartPositions[0].position, parts.HorizontalArrow.transform.position);
        int count = Events.Count;
        Tap(right.transform.position);
        sub.Unsubscribe();
        Assert.Equal(count, Events.Count);
        Assert.True(all.TrueForAll(e => e.Element.activeSelf == e.isTrue));
        Assert.Equal(new[] { "HAIR", "EYE", "NOSE", "MOUTH", "BODY", "HAIR" }, texts);
        Assert.Equal(5, Events.FindAll(e => e == "changed").Count);
    }

    static GameObject Obstacle(string tag)
    {
        var o = new GameObject(tag);
        o.tag = tag;
        o.AddComponent<BoxCollider>().size = new Vector3(100, 100, 1);
        return Engine.MakePrefab(o);
    }

    [Fact]
    public void GirlJumpsOnTapSpinsWhenHitAndObstaclesComeWithProgress()
    {
        Rig();
        int steps = 0;
        var reset = GEvents.I.Subscribe<ProgressTextHelper.ProgressReset>(e => steps = e.Total);
        var girlGo = Go("girl", 0, 0, typeof(AutoSubscriber));
        var girl = Box<SnowGirlLogicS5>(girlGo, 100);
        girlGo.collider.isTrigger = true;
        girl.JumpTarget = Go("top", 0, 300).transform;
        girl.JumpTime = 0.25f;
        girl.CollisionTime = 0.5f;
        var obstaclesGo = Go("obstacles", 0, 0, typeof(AutoSubscriber));
        var obstacles = obstaclesGo.AddComponent<CObstacleLogicS5>();
        obstacles.Obstacles = new List<CObstacleLogicS5.ObstacleObjectData> { new CObstacleLogicS5.ObstacleObjectData
            { Obj = Obstacle("Respawn"), BirthPoint = Go("birth", 600).transform, EndPoint = Go("end", -600).transform } };
        obstacles.GameTime = 3f;
        obstacles.ProgressStepCount = 4;
        obstacles.MoveSpeed = 1f;
        obstacles.ObstacleFreq = 1f;
        Log(girl.OnJump, "jump");
        Log(girl.OnLanding, "landing");
        Log(girl.OnCollision, "collision");
        Log(obstacles.OnProgress, "progress");
        Log(obstacles.OnRestart, "restart");
        On(girlGo, obstaclesGo);
        Engine.Step(0.02f);
        Tap(Vector3.zero);
        Assert.Empty(Events);
        TellerDone();
        reset.Unsubscribe();
        Assert.Equal(4, steps);

        Engine.Run(1.28f);
        Assert.Equal(new[] { "progress" }, Events);
        Assert.InRange(GameObject.FindGameObjectsWithTag("Respawn")[0].transform.position.x, 200f, 400f);
        Tap(new Vector3(-300, 300, 0));
        Engine.Run(0.25f);
        Assert.Equal(300f, girlGo.transform.position.y, 0);
        Engine.Run(0.3f);
        Assert.Equal(new[] { "progress", "jump", "landing" }, Events);
        Assert.Equal(Vector3.zero, girlGo.transform.position);

        Engine.Run(0.75f);
        Assert.Equal(new[] { "progress", "jump", "landing", "progress", "collision" }, Events);
        Tap(Vector3.zero);
        Assert.NotEqual(Quaternion.identity, girlGo.transform.rotation);
        Assert.Equal(0f, girlGo.transform.position.y);
        Engine.Run(0.5f);
        Tap(Vector3.zero);
        Assert.Equal("jump", Events[Events.Count - 1]);
        Engine.Run(0.6f);
        Events.Clear();

        obstaclesGo.SendMessage("EndGame");
        girlGo.SendMessage("EndGame");
        Engine.Run(2f);
        Assert.Equal(new[] { "jump", "landing" }, Events);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Respawn"));
        girlGo.AddComponent<ActionRestartGame>().DoAction(girlGo);
        Assert.Equal("restart", Events[Events.Count - 1]);
        Assert.Equal(Quaternion.identity, girlGo.transform.rotation);
        Engine.Run(1.1f);
        Assert.Equal("progress", Events[Events.Count - 1]);
        Assert.Single(GameObject.FindGameObjectsWithTag("Respawn"));
    }

    [Fact]
    public void CatJumpsObstaclesAcceleratesAndFailsOffScreenAndStepsAreCounted()
    {
        Rig();
        var catGo = Go("cat", 0, 0, typeof(AutoSubscriber));
        var cat = Box<KotLogic>(catGo, 100);
        catGo.collider.isTrigger = true;
        cat.JumpTarget = Go("top", 0, 300).transform;
        cat.JumpTarget.parent = catGo.transform;
        cat.JumpTime = 0.25f;
        cat.AccelerationDistance = 300f;
        cat.AccelerationSpeed = 0.5f;
        var s6 = Go("controller").AddComponent<GameControllerS6>();
        s6.SarafanSteps = 3;
        Log(cat.OnJump, "jump");
        Log(cat.OnLanding, "landing");
        Log(cat.OnFailGame, "fail");
        Log(cat.OnRestart, "restart");
        Log(s6.OnShowClock, "clock");
        Log(s6.OnHideSarafan, "sarafan");
        On(catGo, s6.gameObject);
        Engine.Step(0.02f);

        var obstacle = (GameObject)UnityEngine.Object.Instantiate(Obstacle("Respawn"), Vector3.zero, Quaternion.identity);
        Engine.Run(0.25f);
        Assert.InRange(catGo.transform.position.y, 290f, 300f);
        Engine.Run(0.3f);
        Assert.Equal(new[] { "jump", "landing" }, Events);
        UnityEngine.Object.Destroy(obstacle);
        catGo.SendMessage("Acceleration");
        Engine.Run(0.7f);
        Assert.Equal(new Vector3(300, 0, 0), catGo.transform.position);
        UnityEngine.Object.Instantiate(Obstacle("Respawn"), new Vector3(300, 0, 0), Quaternion.identity);
        Engine.Run(0.1f);
        catGo.SendMessage("Acceleration");
        Assert.Equal(300f, catGo.transform.position.x);
        Engine.Run(0.5f);
        Assert.Equal(new[] { "jump", "landing", "jump", "landing" }, Events);
        Engine.Run(0.7f);
        Assert.Equal(600f, catGo.transform.position.x);
        Assert.Equal("fail", Events[4]);
        catGo.AddComponent<ActionRestartGame>().DoAction(catGo);
        Assert.Equal(Vector3.zero, catGo.transform.position);
        Assert.Equal("restart", Events[5]);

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
        Rig();
        var kidGo = Go("kid", -300, -100, typeof(AutoSubscriber));
        var kid = Box<KidJumpingLogic>(kidGo, 50);
        kidGo.collider.isTrigger = true;
        kid.isFirst = true;
        kid.isRight = false;
        kid.ParabollaStartPoint = kidGo.transform;
        kid.UpperBoard = Go("upper", 0, 300).transform;
        kid.BottomBoard = Go("bottom", 0, -100).transform;
        kid.LeftBoard = Go("left", -400).transform;
        kid.RightBoard = Go("right", 400).transform;
        kid.JumpTime = 0.5f;
        kid.DotCount = 10;
        kid.DotObj = new GameObject("dot", typeof(exSprite));
        Engine.MakePrefab(kid.DotObj);
        Wire(kid.OnMoveToStartPos, kidGo, "Activate");
        Wire(kid.OnJump, kidGo, "Jump");
        Log(kid.OnShowFlyPath, "aim");
        Log(kid.OnJump, "jump");
        Log(kid.OnLanding, "landing");
        Log(kid.OnFail, "fail");
        On(kidGo);
        Engine.Step(0.02f);
        Tap(Vector3.zero);
        Assert.Empty(Events);
        TellerDone();

        Tap(new Vector3(0, 200, 0));
        Assert.Equal(new[] { "aim" }, Events);
        Engine.Step(0.02f);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType(typeof(exSprite)));
        Press(new Vector3(0, 100, 0), true);
        Press(new Vector3(600, 900, 0), true);
        var dots = Array.ConvertAll(UnityEngine.Object.FindObjectsOfType(typeof(exSprite)), d => ((exSprite)d).transform.position);
        Assert.Contains(dots, d => Vector3.Distance(d, new Vector3(400, 300, 0)) < 0.1f);
        Press(new Vector3(0, 200, 0), true);
        Press(new Vector3(0, 200, 0), false);
        Engine.Run(0.25f);
        Assert.InRange(kidGo.transform.position.y, 150f, 201f);
        Engine.Run(0.3f);
        Assert.Equal(new[] { "aim", "aim", "jump", "landing" }, Events);
        Assert.True(Vector3.Distance(new Vector3(300, -100, 0), kidGo.transform.position) < 1f);
        Tap(new Vector3(0, 200, 0));
        Assert.Equal(4, Events.Count);

        kidGo.AddComponent<ActionRestartGame>().DoAction(kidGo);
        Assert.Equal(new Vector3(-300, -100, 0), kidGo.transform.position);
        var wall = Go("wall", 0, 200);
        wall.tag = "Finish";
        wall.AddComponent<BoxCollider>().size = new Vector3(50, 50, 1);
        On(wall);
        Tap(new Vector3(0, 200, 0));
        Engine.Run(0.6f);
        Assert.Equal("fail", Events[Events.Count - 1]);
        Assert.InRange(kidGo.transform.position.x, -100f, 0f);
    }

    [Fact]
    public void RunnerRaisesZonesAndGrandpaPhasesOnlyInTheGreenZone()
    {
        Rig();
        var runnerGo = Go("indicator");
        var runner = runnerGo.AddComponent<CRunnerIndicatorLogic>();
        runnerGo.AddComponent<AutoSubscriber>();
        runner.Runner = Go("runner", 400, 0);
        runner.LowerBoard = Go("lower", 400, -200).transform;
        runner.UpperBoard = Go("upper", 400, 200).transform;
        runner.GreenZoneLower = Go("green lower", 400, 50).transform;
        runner.GreenZoneUpper = Go("green upper", 400, 150).transform;
        runner.TimeCicle = 1f;
        runner.TimeCicleIncrease = 2f;
        var dedGo = Go("ded", 0, 0, typeof(AutoSubscriber));
        var ded = Box<CDedLogicS9>(dedGo, 100);
        Wire(dedGo.AddComponent<CTouchable>().OnTouch, dedGo, "Touch");
        var green = Wire(runner.OnGreenZone, dedGo, "SetGreenZone");
        green.ParamType = ActionUnityMessage.ParameterType.Integer;
        green.IntParam = 1;
        Wire(runner.OnRedZone, dedGo, "SetGreenZone").ParamType = ActionUnityMessage.ParameterType.Integer;
        Log(runner.OnGreenZone, "green");
        Log(runner.OnRedZone, "red");
        Log(runner.OnShowHelp, "help");
        Log(ded.OnPhase1, "phase1");
        Log(ded.OnPhase2, "phase2");
        Log(ded.OnFail, "fail");
        On(runnerGo, runner.Runner, dedGo);
        Engine.Step(0.02f);
        Assert.Equal(-200f, runner.Runner.transform.position.y);
        Assert.False(dedGo.collider.enabled);
        TellerDone();
        Assert.True(dedGo.collider.enabled);

        Engine.Run(0.3f);
        Tap(dedGo.transform.position);
        Assert.Equal(new[] { "fail" }, Events);
        Engine.Run(0.35f);
        Assert.Equal(new[] { "fail", "green", "help" }, Events);
        Tap(dedGo.transform.position);
        dedGo.SendMessage("NextPhase");
        Engine.Run(0.3f);
        Assert.Equal(new[] { "fail", "green", "help", "phase1", "red" }, Events);
        Engine.Run(0.3f);
        Tap(dedGo.transform.position);
        Assert.Equal(new[] { "fail", "green", "help", "phase1", "red", "green", "help", "phase2" }, Events);

        runnerGo.SendMessage("IncreaseSpeed");
        Engine.Run(0.52f);
        Assert.Equal(200f, runner.Runner.transform.position.y, 0);
        Assert.Equal(2, Events.FindAll(e => e == "help").Count);
    }

    [Fact]
    public void SpeedIndicatorRunsDownRefillsOnTapsAndDrivesScrollAndPitch()
    {
        Rig();
        int steps = 0;
        var reset = GEvents.I.Subscribe<ProgressTextHelper.ProgressReset>(e => steps = e.Total);
        var area = Go("back", 0, 0, typeof(MeshRenderer)).AddComponent<CAreaObjectLogic>();
        area.GetComponent<Renderer>().material = new Material(Shader.Find("Diffuse"));
        var speedGo = Go("speed", 0, 0, typeof(AutoSubscriber));
        var speed = speedGo.AddComponent<SpeedIndicator>();
        speed.AreaObject = area.gameObject;
        speed.EngineAudio = speedGo.AddComponent<AudioSource>();
        speed.EngineAudio.pitch = 1.5f;
        speed.SpeedDecrease = 1f;
        speed.AccelerateSpeed = 4f;
        speed.AccelerateValue = 0.5f;
        speed.PauseBeforeDecreaseSpeed = 0.5f;
        speed.ProgressSteps = 3;
        speed.ProgressStepTimeMin = 0.5f;
        speed.ProgressStepTimeMax = 1.5f;
        speed.AreaSpeedMin = 0.1f;
        speed.AreaSpeedMax = 1f;
        speed.PitchMin = 0.5f;
        speed.PitchMax = 1.5f;
        var pedal = Go("pedal", 0, -300);
        Wire(Box<CTouchable>(pedal, 100).OnTouch, speedGo, "Accelerate");
        var iceGo = Go("ice cream", 0, 0, typeof(AutoSubscriber));
        var ice = iceGo.AddComponent<IceCreamIndicator>();
        ice.MeltTime = 4f;
        ice.InitValue = 1f;
        ice.EndValue = 0.2f;
        foreach (var ep in new[] { "green", "yellow", "red", "progress", "help", "melted" })
            Log(ep == "green" ? speed.OnGreen : ep == "yellow" ? speed.OnYellow : ep == "red" ? speed.OnRed : ep == "progress" ? speed.OnProgress : ep == "help" ? speed.OnShowHelp : ice.OnFailGame, ep);
        On(area.gameObject, speedGo, pedal, iceGo);
        Engine.Step(0.02f);
        Assert.Equal(1f, area.Speed);
        TellerDone();
        reset.Unsubscribe();
        Assert.Equal(3, steps);
        Assert.Equal(new[] { "help" }, Events);
        Engine.Run(1.1f);
        Assert.Equal(new[] { "help", "progress", "yellow" }, Events);
        Assert.Equal(0.7f, area.Speed, 1);
        Assert.Equal(1.5f - 1f / 3f, speed.EngineAudio.pitch, 1);
        Assert.InRange(area.GetComponent<Renderer>().material.mainTextureOffset.y, 0.85f, 1f);
        Engine.Run(1.4f);
        Assert.Equal("red", Events[Events.Count - 1]);
        float slow = area.Speed;
        for (int i = 0; i < 3; i++)
        {
            Tap(pedal.transform.position);
            Engine.Run(0.2f);
        }
        Assert.Equal(new[] { "help", "progress", "yellow", "progress", "red", "yellow", "progress", "green" }, Events);
        Assert.True(area.Speed > slow + 0.3f);
        Assert.True(speed.EngineAudio.pitch > 1.1f);
        Engine.Run(1f);
        Assert.Equal("melted", Events[Events.Count - 1]);
        Assert.Equal(0.2f, iceGo.transform.localScale.y, 3);

        speedGo.SendMessage("StopGame");
        iceGo.SendMessage("StopGame");
        speedGo.AddComponent<ActionRestartGame>().DoAction(speedGo);
        Assert.Equal(1f, area.Speed);
        Assert.Equal(1f, iceGo.transform.localScale.y);
        Engine.Run(0.45f);
        Assert.Equal(1f, speedGo.transform.localScale.y);
        Assert.True(iceGo.transform.localScale.y < 0.95f);
        Engine.Run(0.2f);
        Assert.True(speedGo.transform.localScale.y < 0.95f);
    }

    [Fact]
    public void UiHeightFollowsTheScreenAspectAndATouchedObjectScalesItsSprite()
    {
        Rig();
        Screen.width = 1280;
        Screen.height = 720;
        var root = Go("ui root", 0, 0, typeof(AdjustUI)).GetComponent<UIRoot>();
        On(Go("progress", 0, 0, typeof(ProgressTextHelper), typeof(AutoSubscriber)));
        var hidden = Go("hidden");
        var hiddenObject = Box<HiddenObject>(hidden, 100);
        hiddenObject.HiddenCopy = Go("copy", 0, 0, typeof(exSprite));
        hiddenObject.HideCopyOnStart = false;
        hiddenObject.CustomAction = Go("scale");
        hiddenObject.CustomAction.AddComponent<ChangeSpriteScale>().Scale = new Vector2(2f, 0.5f);
        On(root.gameObject, hidden, hiddenObject.HiddenCopy);
        Engine.Step(0.02f);
        Assert.Equal(576, root.manualHeight);
        Tap(Vector3.zero);
        Assert.Equal(new Vector2(2f, 0.5f), hiddenObject.HiddenCopy.GetComponent<exSprite>().scale);
    }
}
