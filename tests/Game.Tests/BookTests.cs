using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The book: scenes, pages, narration, help, progress and the page bar, built as the scenes hold them.
public class BookTests : EngineTest
{
    /// <summary>
    /// The result is a TextArea holder with one exSpriteFont child, which is the shape Label reads
    /// back.
    /// </summary>
    internal static GameObject Labelled(string name)
    {
        var go = new GameObject(name, typeof(TextArea));
        new GameObject("font", typeof(exSpriteFont)).transform.parent = go.transform;
        return go;
    }

    /// <summary>
    /// Passing true includes inactive children, so a hidden area can still be read. Index 0 is the
    /// first font found, and in Labelled and Button objects it is the only one.
    /// </summary>
    internal static string Label(GameObject go) { return go.GetComponentsInChildren<exSpriteFont>(true)[0].text; }

    // A page scene as the book's scenes hold it: camera, systems, fader and the page.
    internal static Page Book(bool menu = false)
    {
        TouchRig();
        Scene("Sys", typeof(SoundManager), typeof(ProgressTextHelper));
        // The tests give each scene change that passes through this fader 0.5 s of simulated time,
        // which these short fade times have to fit into.
        Scene<ScreenFader>("Fader", f => { f.PlaneMaterial = new Material(Shader.Find("Diffuse")); f.FadeTime = 0.1f; f.InitialFadeDelay = 0.1f; });
        // Both clips last 30 s, longer than any run here, so a clip that is not playing was
        // stopped rather than finished.
        return Scene<Page>("Page", p => { p.IsMenuScene = menu; p.Music = Clip("music", 30); p.MenuMusic = Clip("menu", 30); });
    }

    /// <summary>
    /// Registers the menu, page1 to page4, the shop and the game-over scene, in that order. The
    /// assertions treat the menu as level 0 and pageN as level N. extra gets 0 for the menu and the
    /// page number for pages, and it is not called for the shop or the game-over scene.
    /// </summary>
    internal static void RegisterBook(Action<int> extra = null)
    {
        Engine.RegisterScene("menu", () => { Book(true); if (extra != null) extra(0); });
        // n copies i, so each factory keeps its own page number. Capturing i directly would leave
        // every closure seeing 5, its value after the loop.
        for (int i = 1; i <= 4; i++) { int n = i; Engine.RegisterScene("page" + n, () => { Book(); if (extra != null) extra(n); }); }
        Engine.RegisterScene("scene-shop", () => Book());
        Engine.RegisterScene("scene-gameover", () => Book());
    }

    static void Load(object scene)
    {
        // An int picks a level by index. Anything else is cast to a scene name, and that cast
        // throws if it is not a string.
        if (scene is int) Application.LoadLevel((int)scene); else Application.LoadLevel((string)scene);
        Engine.Run(0.5f);
    }

    [Fact]
    public void ScenesLoadThroughTheFaderUpToTheShopAndTheEnd()
    {
        RegisterBook();
        var closed = Watch<Page.PageClosed>();
        var appeared = Watch<Page.PageAppear>();
        var complete = Watch<GameInfo.GameComplete>();
        Load(0);
        Assert.Single(appeared);
        var menuMusic = UnityEngine.Object.FindObjectOfType<MenuMusic>();
        Assert.True(menuMusic.audio.isPlaying);
        AppEvents.RaiseSetPause(true);
        Assert.False(menuMusic.audio.isPlaying);
        AppEvents.RaiseSetPause(false);
        Assert.True(menuMusic.audio.isPlaying);

        // The change waits on the fader. PageClosed is raised at once, but the level is still 0
        // until time runs.
        GEvents.ActionEvent<Page.ActivateNextScene>.Call();
        Assert.Single(closed);
        Assert.Equal(0, Application.loadedLevel);
        Engine.Run(0.5f);
        Assert.Equal("page1", Application.loadedLevelName);
        Assert.Equal(0, Page.PreviousLevelIndex);
        // Once a page is loaded, the menu music stays stopped, and a pause followed by a resume
        // does not start it again.
        Assert.False(menuMusic.audio.isPlaying);
        AppEvents.RaiseSetPause(true);
        AppEvents.RaiseSetPause(false);
        Assert.False(menuMusic.audio.isPlaying);
        // The page's own music plays on a source named "!Music".
        var music = Array.Find((AudioSource[])UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)), a => a.name == "!Music");
        Assert.Equal("music", music.clip.name);
        Assert.True(music.isPlaying);

        GEvents.ActionEvent<Page.ActivateScene>.Call(new Page.ActivateScene { SceneName = "page3" });
        Engine.Run(0.5f);
        Assert.Equal(3, Application.loadedLevel);
        // Next from page3 is expected to land on the shop scene, not on page4.
        GEvents.ActionEvent<Page.ActivateNextScene>.Call();
        Engine.Run(0.5f);
        Assert.Equal("scene-shop", Application.loadedLevelName);

        // Setting the index to the last page makes the next change end the game. It leads to the
        // game-over scene, sets completion and raises GameComplete once.
        Page.I.SceneIndex = GameInfo.PagesCount;
        GEvents.ActionEvent<Page.ActivateNextScene>.Call();
        Engine.Run(0.5f);
        Assert.Equal("scene-gameover", Application.loadedLevelName);
        Assert.True(GameInfo.GameIsCompleted);
        Assert.Single(complete);
        // One PageClosed per change: menu to page1, page1 to page3, page3 to the shop, and the
        // shop to the game-over scene.
        Assert.Equal(4, closed.Count);

        // The first Escape returns to the menu at level 0, and only a second Escape, pressed on
        // the menu, asks to quit.
        Escape();
        Assert.Equal(0, Application.loadedLevel);
        Assert.False(Engine.QuitRequested);
        Escape();
        Assert.True(Engine.QuitRequested);
    }

    static void Escape()
    {
        // Escape is held for a single 0.02 s step, then released, and 0.5 s runs for any scene
        // change it starts.
        Input.SetKey(KeyCode.Escape, true);
        Engine.Step(0.02f);
        Input.SetKey(KeyCode.Escape, false);
        Engine.Run(0.5f);
    }

    [Fact]
    public void FaderFadesEachWayWithItsCallbacks()
    {
        Book();
        Engine.Run(0.3f);
        var fader = UnityEngine.Object.FindObjectOfType<ScreenFader>();
        // After 0.3 s, the opening fade has finished and the fader plane is hidden.
        Assert.False(fader.renderer.enabled);

        foreach (ScreenFader.FadeType how in Enum.GetValues(typeof(ScreenFader.FadeType)))
        {
            var log = new List<string>();
            GEvents.ActionEvent<ScreenFader.StartFade>.Call(new ScreenFader.StartFade
            {
                HowFade = how, FadeDone = () => log.Add("done"), FadeInDone = () => log.Add("in"), FadeOutDone = () => log.Add("out")
            });
            Engine.Run(0.3f);
            // Any type other than In, Out and InOut is expected to give the OutIn order, so this
            // check assumes those four are all the types FadeType has.
            string expected = how == ScreenFader.FadeType.In ? "in,done" : how == ScreenFader.FadeType.Out ? "out,done"
                : how == ScreenFader.FadeType.InOut ? "in,out,done" : "out,in,done";
            Assert.Equal(expected, string.Join(",", log));
            // The plane stays shown only after In and OutIn, the two types that end by fading in.
            Assert.Equal(how == ScreenFader.FadeType.In || how == ScreenFader.FadeType.OutIn, fader.renderer.enabled);
        }
        // Whichever type ran last must leave the plane's material fully opaque.
        Assert.Equal(1f, fader.renderer.material.color.a, 3);
    }

    [Fact]
    public void PageEventsReachTheirHandlersAndGameDoneStoresProgress()
    {
        RegisterBook();
        Load(1);
        var page = Page.I;
        var done = Watch<Page.GameIsDone>();
        var closed = Watch<Page.PageClosed>();
        var got = new List<string>();
        page.Events.Add(new Page.PageEvent { Uid = "door-uid", Name = "Door Opened" });
        // The handler is registered under the uid but receives the event's name, as the check
        // below shows.
        GEvents.ActionEvent<PageCalls.SubscribeToEvent>.Call(new PageCalls.SubscribeToEvent { EventUid = "door-uid", Handler = got.Add });
        page.RaiseEventByName("Door Opened");
        Assert.Equal(new[] { "Door Opened" }, got);
        // The page lists its own "Game Done" event ahead of any the test adds.
        Assert.Equal(new[] { "Game Done", "Door Opened" }, page.GetAllEventNames());

        // A fresh session starts at progress 1. Finishing page1 raises it to 2, and the next scene
        // change then closes the page with GameComplete as its reason.
        Assert.Equal(1, GameInfo.GetGameProgress());
        page.RaiseGameDone();
        Assert.Single(done);
        Assert.Equal(2, GameInfo.GetGameProgress());
        GEvents.ActionEvent<Page.ActivateNextScene>.Call();
        Assert.Equal(Page.ClosePageReason.GameComplete, closed[0].Reason);
    }

    /// <summary>
    /// Holds the three controls Ui builds, so tests can reach their icons and text areas.
    /// </summary>
    internal class PageUi
    {
        public TellerControl Teller;
        public HelpControl Help;
        public ServiceText Service;
    }

    // The page's interface: the teller (icon and tale area), the help (icon and area) and the task/progress texts.
    internal static PageUi Ui(bool loudest = false)
    {
        var ui = new PageUi();
        var icon = Scene("Teller Icon", typeof(TellerIcon), typeof(exSprite));
        // The two icons sit at (-400, 300) and (400, 300). Taps at their positions hit them, and
        // taps at the origin miss both.
        icon.transform.position = new Vector3(-400, 300, 0);
        var area = Labelled("Tale Area");
        // loudest sets UseSpeechAsLoudestChannel, which the teller test checks through the Effects
        // channel volume.
        ui.Teller = Scene<TellerControl>("Teller", t => { t.TellerIcon = icon; t.TaleArea = area; t.ProcessingTime = 0.1f; t.UseSpeechAsLoudestChannel = loudest; });
        var helpIcon = Scene("Help Icon", typeof(HelpIcon), typeof(exSprite));
        helpIcon.transform.position = new Vector3(400, 300, 0);
        var helpArea = Labelled("Help Area");
        ui.Help = Scene<HelpControl>("Help", h => { h.HelpArea = helpArea; h.HelpIcon = helpIcon; h.ProcessingTime = 0.1f; });
        var task = Labelled("Task");
        var progress = Labelled("Progress");
        ui.Service = Scene<ServiceText>("Service Text", s => { s.TaskText = task; s.ProgressText = progress; });
        return ui;
    }

    [Fact]
    public void PageStartSendsItsTextsTellsTheTaleAndEndsWithTheNextScene()
    {
        PageUi ui = null;
        // extra also runs for the menu, so ui ends up pointing at the interface of the last scene
        // loaded, page1 here.
        RegisterBook(n =>
        {
            ui = Ui();
            Scene<PageInterfaceData>("Page Data", d =>
            {
                // Each "%%text name=" line opens a named section, and the lines that follow are
                // its text.
                d.GetComponent<TextHolder>().Text = new TextAsset(
                    "%%text name=help\nTouch the apples\n%%text name=tale\nOnce upon a time\n%%text name=task\nfind apples\n%%text name=progress_format\n{0} of {1}\n");
                d.StartTaleSound = Clip("tale", 1f);
                d.EndTaleSound = Clip("end", 0.5f);
                d.TotalItems = 3;
            });
        });
        var started = Watch<TellerControl.TellerStarted>();
        var input = Watch<PageInput.EnablePageInput>();
        Load(1);
        Assert.Equal("Touch the apples", ui.Help.HelpArea.GetComponent<TextArea>().GetText());
        Assert.Equal("Once upon a time", Label(ui.Teller.TaleArea));
        // The task text arrives upper-cased, and the progress line formats "{0} of {1}" with 0
        // done and the 3 from TotalItems.
        Assert.Equal("FIND APPLES", Label(ui.Service.TaskText));
        Assert.Equal("0 of 3", Label(ui.Service.ProgressText));
        Assert.Single(started);
        var speech = SoundCalls.GetChannel.Call(TellerControl.TellerSpeechChannel);
        Assert.Equal("tale", Array.Find(speech.GetComponents<AudioSource>(), s => s.isPlaying).clip.name);

        Page.I.RaiseGameDone();
        Engine.Run(0.3f);
        Assert.Contains(speech.GetComponents<AudioSource>(), s => s.isPlaying && s.clip.name == "end");
        // The first EnablePageInput raised since the watch began must be the one that turns page
        // input off.
        Assert.False(input[0].Enable);
        Assert.Equal(1, Application.loadedLevel);
        // The page is still loaded 0.3 s after the game is done, so the switch to page2 comes only
        // within the next 0.6 s.
        Engine.Run(0.6f);
        Assert.Equal("page2", Application.loadedLevelName);
        Assert.Equal(2, GameInfo.GetGameProgress());
    }

    [Fact]
    public void TellerTellsThePartsOnTheSpeechChannelAndItsIconSwitchesIt()
    {
        Book();
        var ui = Ui(loudest: true);
        var icon = ui.Teller.TellerIcon;
        // This sound host lets the icon's Good action play the "good" clip on the Effects channel.
        icon.AddComponent<CSoundHost>().Groups = new List<CSoundHost.SoundGroup> { new CSoundHost.SoundGroup {
            Name = "Icon", SoundChannelName = "Effects", PlayType = CSoundHost.PlayType.ByName, Entries = new List<CSoundHost.SoundEntry> {
                new CSoundHost.SoundEntry { Name = "Good", Clip = Clip("good", 0.5f) } } } };
        Engine.Step(0.02f);
        var effects = GEvents.FuncEvent<SoundCalls.AddChannel, SoundChannel>.Call(new SoundCalls.AddChannel { ChannelName = "Effects" });
        var started = Watch<TellerControl.TellerStarted>();
        var finished = Watch<TellerControl.TellerFinished>();
        var firstDone = Watch<Page.StartTellerIsDone>();

        TellerControl.SetMultipartTale.Call(new[] { new TellerControl.TalePart { Sound = Clip("one", 0.3f), Text = "One" },
            new TellerControl.TalePart { Sound = Clip("two", 0.3f), Text = "Two" } });
        TellerControl.TaleEvent.Show();
        Engine.Step(0.02f);
        Assert.Single(started);
        Assert.Equal("One", Label(ui.Teller.TaleArea));
        // While the tale speaks, the Effects channel's Volume2 drops to 0.15, and it is back at 1
        // after the tale ends.
        Assert.Equal(0.15f, effects.Volume2, 3);
        Engine.Run(0.35f);
        Assert.Equal("Two", Label(ui.Teller.TaleArea));
        // A second Show while part two plays must not end the tale early: nothing has finished
        // 0.15 s later, and exactly one TellerFinished follows within 0.5 s.
        TellerControl.TaleEvent.Show();
        Engine.Run(0.15f);
        Assert.Empty(finished);
        Engine.Run(0.5f);
        Assert.Single(finished);
        // StartTellerIsDone is raised for the first tale only, and it stays single after the
        // tapped tale below.
        Assert.Single(firstDone);
        Assert.False(ui.Teller.TaleArea.activeSelf);
        Assert.Equal(1f, effects.Volume2, 3);

        GEvents.ActionEvent<TellerControl.SetTale>.Call(new TellerControl.SetTale { TaleSound = Clip("three", 5f), TaleText = "Three" });
        Tap(icon.transform.position, 0.2f);
        Assert.Equal(2, started.Count);
        Assert.Equal("Three", Label(ui.Teller.TaleArea));
        // The tale clip lasts 5 s, so a tap away from the icon, not the clip's end, is what
        // finishes this second tale.
        Tap(Vector3.zero, 0.2f);
        Assert.Equal(2, finished.Count);
        Assert.Single(firstDone);

        TellerIcon.IconAction.Good();
        Engine.Run(0.1f);
        // Mid-animation, the icon's scale must differ from 0.75. The 1.6 s run lets the animation
        // settle before Wrong.
        Assert.NotEqual(0.75f, icon.transform.localScale.x);
        Assert.Contains(effects.GetComponents<AudioSource>(), a => a.isPlaying && a.clip.name == "good");
        Engine.Run(1.6f);
        TellerIcon.IconAction.Wrong();
        Engine.Run(0.1f);
        Assert.NotEqual(0f, icon.transform.rotation.eulerAngles.z);
        Engine.Run(1.6f);

        TellerIcon.EnableIcon.Call(false);
        // A disabled icon is dimmed to 0.6 red, and a tap on it starts no tale.
        Assert.Equal(0.6f, icon.GetComponent<exSprite>().color.r, 3);
        Tap(icon.transform.position, 0.2f);
        Assert.Equal(2, started.Count);

        bool hidden = false;
        TellerControl.TaleEvent.Show();
        Engine.Run(0.2f);
        // Hide takes a callback, which runs once the 0.2 s run lets the area finish hiding.
        TellerControl.TaleEvent.Hide(() => hidden = true);
        Engine.Run(0.2f);
        Assert.True(hidden);
    }

    [Fact]
    public void HelpIconSwitchesTheHelpPanelWhichHidesOnATouch()
    {
        Book();
        var ui = Ui();
        Engine.Step(0.02f);
        GEvents.ActionEvent<HelpControl.SetHelpText>.Call(new HelpControl.SetHelpText { Text = "Find the fox" });
        Tap(ui.Help.HelpIcon.transform.position, 0.2f);
        Assert.True(ui.Help.HelpArea.activeSelf);
        Assert.Equal("Find the fox", Label(ui.Help.HelpArea));
        // After 0.2 s, the 0.1 s ProcessingTime has passed and the area is at full scale.
        Assert.Equal(1f, ui.Help.HelpArea.transform.localScale.x, 3);
        Tap(Vector3.zero, 0.2f);
        Assert.False(ui.Help.HelpArea.activeSelf);

        HelpControl.EnableIcon.Call(false);
        Assert.Equal(0.6f, ui.Help.HelpIcon.GetComponent<exSprite>().color.r, 3);
        // With the icon disabled, the tap no longer opens the panel.
        Tap(ui.Help.HelpIcon.transform.position, 0.2f);
        Assert.False(ui.Help.HelpArea.activeSelf);
    }

    [Fact]
    public void ProgressCountsIntoTheProgressTextAndReportsDone()
    {
        Book();
        var ui = Ui();
        Engine.Step(0.02f);
        var done = Watch<ProgressTextHelper.ProgressDone>();
        GEvents.ActionEvent<ServiceText.SetTaskText>.Call(new ServiceText.SetTaskText { Text = "PICK THE PEARS" });
        Assert.Equal("PICK THE PEARS", Label(ui.Service.TaskText));
        // Text is shown as it is until the first progress change. After that, FormattedText gives
        // "processed/total".
        GEvents.ActionEvent<ServiceText.SetProgressText>.Call(new ServiceText.SetProgressText { FormattedText = "{0}/{1}", Text = "none yet" });
        Assert.Equal("none yet", Label(ui.Service.ProgressText));

        var steps = new List<string>();
        // Each step runs one call and records the text it leaves.
        Action<Action> step = a => { a(); steps.Add(Label(ui.Service.ProgressText)); };
        step(() => ProgressTextHelper.InitializeProgress.Call(2));
        step(() => ProgressTextHelper.ProgressAdd.Call(1));
        step(() => ProgressTextHelper.ProgressTotalAdd.Call(1));
        // Removing 5 from 1 of 3 gives 0/3, not -4/3: the count stops at zero.
        step(() => ProgressTextHelper.ProgressRemove.Call(5));
        // ProgressReset(3, 2) shows as 2/3, so it sets the total to 3 and the processed count to
        // 2. It does not yet raise ProgressDone.
        step(() => GEvents.ActionEvent<ProgressTextHelper.ProgressReset>.Call(new ProgressTextHelper.ProgressReset(3, 2)));
        Assert.Empty(done);
        // Adding 1 to 2/3 reaches 3/3, which raises ProgressDone once, and GetProgressInfo then
        // reports 3 and 3.
        step(() => ProgressTextHelper.ProgressAdd.Call(1));
        Assert.Equal(new[] { "0/2", "1/2", "1/3", "0/3", "2/3", "3/3" }, steps);
        Assert.Single(done);
        var info = GEvents.FuncEvent<ProgressTextHelper.GetProgressInfo, ProgressTextHelper.ProgressInfo>.Call(new ProgressTextHelper.GetProgressInfo());
        Assert.Equal(3, info.Processed);
        Assert.Equal(3, info.Total);
    }

    [Fact]
    public void GameInfoKeepsProgressCompletionDatesAndLaunches()
    {
        var complete = Watch<GameInfo.GameComplete>();
        Assert.Equal(1, GameInfo.GetGameProgress());
        GameInfo.SetGameProgress(4);
        // The first check finds no earlier launch and records one, so the second check returns
        // true.
        Assert.False(GameInfo.CheckWasLaunched());
        Assert.True(GameInfo.CheckWasLaunched());
        GameInfo.LaunchesCount++;
        // Setting the rate state stamps LastRateAppNotificationDate with the current time, which
        // is checked to within a couple of seconds.
        GameInfo.RateState = GameInfo.AppRateState.Later;
        Assert.InRange((DateTime.Now - GameInfo.LastRateAppNotificationDate).TotalSeconds, -1, 2);

        Engine.Reset(); // a new session reads what was saved
        Assert.Equal(4, GameInfo.GetGameProgress());
        Assert.Equal(1, GameInfo.LaunchesCount);
        Assert.True(GameInfo.GameWasLaunched);
        Assert.False(GameInfo.GameIsCompleted);

        // Setting completion twice raises GameComplete only once. It also moves progress to
        // PagesCount and stamps GameCompleteDate.
        GameInfo.GameIsCompleted = true;
        GameInfo.GameIsCompleted = true;
        Assert.Single(complete);
        Assert.Equal(GameInfo.PagesCount, GameInfo.GetGameProgress());
        Assert.InRange((DateTime.Now - GameInfo.GameCompleteDate).TotalSeconds, -1, 2);
        // Clearing completion is expected to put the rate state back to NotRated.
        GameInfo.GameIsCompleted = false;
        Assert.Equal(GameInfo.AppRateState.NotRated, GameInfo.RateState);
    }

    static GameObject Button(string name)
    {
        var go = new GameObject(name);
        // The exSprite carries the alpha the tests read, and the child font carries the page
        // number.
        go.AddComponent<exSprite>().width = 60;
        new GameObject("font", typeof(exSpriteFont)).transform.parent = go.transform;
        return Engine.MakePrefab(go);
    }

    // The page bar as the scenes hold it: PagesControl with its button prefabs.
    internal static PagesControl Bar()
    {
        return Scene<PagesControl>("Pages Control", c =>
        {
            c.transform.position = new Vector3(0, -300, 0);
            c.ButtonPrevPagePrefab = Button("Prev");
            c.ButtonNextPagePrefab = Button("Next");
            c.ButtonDefaultPagePrefab = Button("Page");
            c.ButtonActivePagePrefab = Button("Active Page");
            c.PageLockMarker = Engine.MakePrefab(new GameObject("Lock", typeof(exSprite)));
        });
    }

    static GameObject PageButton(object name)
    {
        var all = (PageSwitcher[])UnityEngine.Object.FindObjectsOfType(typeof(PageSwitcher));
        // A number selects the button named "Button Page " plus that number. If none exists, Find
        // returns null and .gameObject throws.
        if (name is int) return Array.Find(all, b => b.name == "Button Page " + name).gameObject;
        // Any other argument, such as "next", picks by position on the bar rather than by name.
        Array.Sort(all, (a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
        return all[all.Length - 1].gameObject; // the next page arrow is the last on the bar
    }

    static GameObject Lock(int i)
    {
        // Only direct children are searched, and the first one without an exSpriteFont is taken as
        // the lock marker. null means the button has none.
        foreach (Transform t in PageButton(i).transform)
            if (t.GetComponent<exSpriteFont>() == null) return t.gameObject;
        return null;
    }

    [Fact]
    public void PageBarLoadsPagesWithinProgressAndKeepsLockedOnesShut()
    {
        RegisterBook(n => Bar());
        Load(0);
        // At progress 1, page 2's button is drawn at half alpha and page 1's at full alpha.
        Assert.Equal("2", PageButton(2).GetComponentInChildren<exSpriteFont>().text);
        Assert.Equal(0.5f, PageButton(2).GetComponent<exSprite>().color.a, 3);
        Assert.Equal(1f, PageButton(1).GetComponent<exSprite>().color.a, 3);
        // Page 3 has no lock marker, while page 4 shows an active one.
        Assert.Null(Lock(3));
        Assert.True(Lock(4).activeSelf);
        // A tap on a page beyond the progress leaves the menu loaded.
        Tap(PageButton(2).transform.position, 0.5f);
        Assert.Equal(0, Application.loadedLevel);

        Tap(PageButton("next").transform.position, 0.5f);
        Assert.Equal(1, Application.loadedLevel);
        GameInfo.SetGameProgress(4);
        // Even within progress 4, the locked page 4 does not load, while the unlocked page 3 does.
        Tap(PageButton(4).transform.position, 0.5f);
        Assert.Equal(1, Application.loadedLevel);
        Tap(PageButton(3).transform.position, 0.5f);
        Assert.Equal(3, Application.loadedLevel);

        // Unlocking hides page 4's lock, and the same tap now loads level 4.
        UnlockGamePurchase.DoUnlock(Tornevio.Purchase.ProcessPurchaseMode.Purchasing, null);
        Assert.False(Lock(4).activeSelf);
        Tap(PageButton(4).transform.position, 0.5f);
        Assert.Equal(4, Application.loadedLevel);
    }

    /// <summary>
    /// Counts the "Touched" messages, so the test can see the hand's injected touch arrive.
    /// </summary>
    public class Tapped : MonoBehaviour
    {
        public int Count;
        void Touched() { Count++; }
    }

    [Fact]
    public void HelpingHandShowsATouchInjectsItAndMirrorsRealOnes()
    {
        Book();
        var apple = Scene("Apple", typeof(BoxCollider), typeof(Tapped)).GetComponent<Tapped>();
        apple.transform.position = new Vector3(100, 50, 0);
        var handObject = Scene("Hand", typeof(MeshRenderer), typeof(exSprite), typeof(exSpriteAnimation));
        var tap = new exSpriteAnimClip { name = "tap" };
        tap.frameInfos.Add(new exSpriteAnimClip.FrameInfo { length = 0.4f });
        var anim = handObject.GetComponent<exSpriteAnimation>();
        anim.animations.Add(tap);
        var hand = Scene<HelpingHand>("Helping Hand", h => h.HandObject = handObject);
        // The path control is placed on the apple, so the touch it injects lands on the apple's
        // collider.
        var control = Scene("Hand Path", typeof(HelpingHandControl)).GetComponent<HelpingHandControl>();
        control.transform.position = apple.transform.position;
        var mirror = Scene("Hand Input", typeof(HelpingHandInput)).GetComponent<HelpingHandInput>();
        Engine.Step(0.02f);
        // After the first step, the hand object is hidden until StartHelpingHand runs.
        Assert.False(handObject.renderer.enabled);
        var began = Watch<InputEvents.TouchBegan>();
        var ended = Watch<InputEvents.TouchEnded>();

        control.StartHelpingHand();
        Assert.True(handObject.renderer.enabled);
        control.HelpingHandBeginTouch();
        Engine.Run(0.15f);
        Assert.Equal(1, apple.Count);
        // The injected touch reports DefaultTouchUid, and it reaches the apple once within 0.15 s.
        Assert.Equal(InputDeviceInjector.DefaultTouchUid, began[0].TouchUid);
        Assert.True(anim.IsPlaying("tap"));
        control.HelpingHandEndTouch();
        Engine.Step(0.02f);
        Assert.Single(ended);
        // The 0.4 s "tap" clip has ended by then, but the hand stays shown until a real tap at the
        // origin hides it.
        Engine.Run(0.5f);
        Assert.False(anim.IsPlaying("tap"));
        Assert.True(handObject.renderer.enabled);
        Tap(Vector3.zero, 0.2f);
        Assert.False(handObject.renderer.enabled);

        mirror.IsEnabled = true;
        // With mirroring on, a held real touch moves the hand to the touch point and shows it.
        // Releasing it hides the hand.
        Press(new Vector3(150, -100, 0), true);
        // The comparison is to one decimal place.
        Assert.Equal(-100f, hand.transform.position.y, 1);
        Press(new Vector3(-200, 100, 0), true);
        Assert.True(handObject.renderer.enabled);
        Assert.Equal(-200f, hand.transform.position.x, 1);
        Press(new Vector3(-200, 100, 0), false);
        Assert.False(handObject.renderer.enabled);
    }

    [Fact]
    public void ControlActionsDriveTheInterfaceThroughItsEvents()
    {
        Book();
        var ui = Ui();
        var texts = Scene<TextHolder>("Texts", t => t.Text = new TextAsset("%%text name=task\nFEED THE CAT\n%%text name=help\nTouch the bowl\n%%text name=tale\nThe cat is hungry\n"));
        // GetText returns the first section of a name, "FEED", even though a later section also
        // has the name task.
        var twice = Scene<TextHolder>("Twice", t => t.Text = new TextAsset("%%text name=task\nFEED\n%%text name=task\nFEED AGAIN\n%%text name=help\nTouch\n"));
        Assert.Equal("FEED", twice.GetText("task"));
        Assert.Equal("Touch", twice.GetText("help"));
        // The 0.3 s run lets the opening fade and the controls settle before the actions run.
        Engine.Run(0.3f);
        GEvents.ActionEvent<ServiceText.SetProgressText>.Call(new ServiceText.SetProgressText { FormattedText = "{0}/{1}" });
        var go = new GameObject("Actions");
        Func<string, TextReference> text = name => new TextReference { HolderReference = texts, Text = name };
        // Actions run through DoAction directly on go, without an EventPoint.
        Action<ActionBase> run = a => a.DoAction(go);

        run(go.AddComponent<ActionSetTaskText>().With(a => a.Text = text("task")));
        run(go.AddComponent<ActionSetHelpText>().With(a => a.Text = text("help")));
        run(go.AddComponent<ActionSetTale>().With(a => { a.Text = text("tale"); a.ShowTeller = true; }));
        Assert.Equal("FEED THE CAT", Label(ui.Service.TaskText));
        Assert.Equal("Touch the bowl", ui.Help.HelpArea.GetComponent<TextArea>().GetText());
        Assert.Equal("The cat is hungry", Label(ui.Teller.TaleArea));

        run(go.AddComponent<ActionProgressReset>().With(a => a.Total = 2));
        var step = go.AddComponent<ActionProgressStep>();
        // A fresh ActionProgressStep adds 1, which gives 1/2 after the reset to 2, and a step of
        // -1 takes it back to 0/2.
        run(step);
        Assert.Equal("1/2", Label(ui.Service.ProgressText));
        step.Step = -1;
        run(step);
        Assert.Equal("0/2", Label(ui.Service.ProgressText));

        var done = Watch<ProgressTextHelper.ProgressDone>();
        var fade = go.AddComponent<ActionFadeScreen>().With(a => a.FadeType = ScreenFader.FadeType.InOut);
        // FadeDone runs the chained step when the fade finishes, moving 0/2 to 2/2 and raising
        // ProgressDone.
        fade.FadeDone.AttachedActions.Add(go.AddComponent<ActionProgressStep>().With(a => a.Step = 2));
        run(fade);
        Engine.Run(0.15f);
        Assert.Empty(done);
        // Nothing is done after the first 0.15 s, so the chained step runs only once the whole
        // InOut fade ends, within the second 0.15 s.
        Engine.Run(0.15f);
        Assert.Single(done);

        Engine.Run(1f);
        run(go.AddComponent<ActionTellerIcon>().With(a => { a.ActionType = TellerIcon.IconActionType.Wrong; a.PlaySound = false; }));
        Engine.Run(0.1f);
        Assert.NotEqual(0f, ui.Teller.TellerIcon.transform.rotation.eulerAngles.z);
        // EnableTellerIcon turns off only the teller icon.
        run(go.AddComponent<ActionEnableTellerIcon>().With(a => a.EnableIcon = false));
        Assert.False(ui.Teller.TellerIcon.GetComponent<TellerIcon>().IsEnabled);
        // With its Flags left as they are, EnableInterface turns the teller icon back on.
        run(go.AddComponent<ActionEnableInterface>().With(a => a.Enable = true));
        Assert.True(ui.Teller.TellerIcon.GetComponent<TellerIcon>().IsEnabled);
        // Flags set to Help limits the disabling to the help icon, and the teller icon stays on.
        run(go.AddComponent<ActionEnableInterface>().With(a => { a.Enable = false; a.Flags = ActionEnableInterface.ElementFlag.Help; }));
        Assert.False(ui.Help.HelpIcon.GetComponent<HelpIcon>().IsEnabled);
        Assert.True(ui.Teller.TellerIcon.GetComponent<TellerIcon>().IsEnabled);
    }
}

static class TestSetup
{
    /// <summary>
    /// Runs setup on the instance and returns that same instance, so a component can be configured
    /// inline inside an expression such as run(...).
    /// </summary>
    public static T With<T>(this T c, Action<T> setup) { setup(c); return c; }
}
