/*
 * Tests the two parental gates, the shop panel and its button, the menu's ad rotation, Chartboost
 * ads and the rate window, each built in code on ShopTest's cameras, widgets and clicks. The gates
 * read their questions from Questions, and AnswerOf solves whatever question a gate shows, so a
 * test can pick the right button or a surely wrong one. Menu tests register MenuScene as the scene
 * LoadLevel(0) builds and call NewLaunch to reset the static counters of a fresh process, so the
 * order of NewLaunch, LoadLevel and Engine.Run decides what each visit shows. Results are read
 * from analytics strings, notifications, opened URLs, PlayerPrefs and widget state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using ChartboostSDK;
using Tornevio.Purchase;
using Tornevio.Purchase.Edittime;
using UnityEngine;
using Xunit;

public class ShopAdsTests : ShopTest
{
    /// <summary>
    /// AnswerOf would throw on "broken line", which has no "+", so these tests depend on the gates
    /// never showing it as a question.
    /// </summary>
    const string Questions = "2 + 3 = 5\n4 + 4 = 8\nbroken line\n1 + 6 = 7\n";

    static int AnswerOf(string question)
    {
        // Trims trailing '?', ' ' and '=' and adds the two numbers around '+'; for "4 + 4 =" the
        // parts are "4 " and " 4", which int.Parse accepts with the spaces, giving 8.
        var parts = question.TrimEnd('?', ' ', '=').Split('+');
        return int.Parse(parts[0]) + int.Parse(parts[1]);
    }

    static ParentalControl2 MakeParentalControl2()
    {
        Scene<UIRoot>("UI Root");
        return Scene<ParentalControl2>("Parental Control 2", pc =>
        {
            pc.gameObject.AddComponent<UIPanel>();
            pc.QuestionTexts = new TextAsset(Questions);
            pc.FadeHelper = Widget("Fade", pc.transform, 0, 3, typeof(UISprite), typeof(FadeUiHelper)).GetComponent<FadeUiHelper>();
            pc.LabelQuestion = Widget("Question", pc.transform, 0, 2, typeof(UILabel)).GetComponent<UILabel>();
            pc.LabelWrong = Widget("Wrong", pc.transform, 0, 1, typeof(UILabel)).GetComponent<UILabel>();
            pc.ButtonClose = Widget("Close", pc.transform, 4, 3, typeof(BoxCollider), typeof(UIButton));
            // Ten answer buttons at x -5 to 4, so AnswerButtons[n] is the button for answer n;
            // every answer in Questions is a single digit.
            pc.AnswerButtons = Enumerable.Range(0, 10).Select(i => Widget("Answer " + i, pc.transform, i - 5, -2, typeof(BoxCollider), typeof(UIButton))).ToList();
        });
    }

    [Fact]
    public void ParentalGateAnswersTrueOnlyForTheRightAnswer()
    {
        MakeCameras();
        var gate = MakeParentalControl2();
        var results = new List<bool>();
        gate.ShowControl(results.Add);
        Engine.Run(0.6f);
        Assert.True(gate.IsOpened);
        int right = AnswerOf(gate.LabelQuestion.text);
        // (right + 1) % 10 is always a wrong digit: right 8 gives 9, and right 9 would wrap to 0.
        Click(gate.AnswerButtons[(right + 1) % 10]);
        Engine.Run(0.3f);
        // A wrong answer shows the wrong label fully and disables the answer buttons, checked here
        // on the right answer's button, so the right answer can't be clicked at once.
        Assert.Equal(1f, gate.LabelWrong.alpha);
        Assert.False(gate.AnswerButtons[right].GetComponent<UIButton>().isEnabled);
        // 1.5 s later the gate has still given no result and stays open.
        Engine.Run(1.5f);
        Assert.Empty(results);

        // The question is read again rather than reusing right, so the click stays correct if a
        // new question was shown.
        Click(gate.AnswerButtons[AnswerOf(gate.LabelQuestion.text)]);
        Engine.Run(0.6f);
        Assert.False(gate.IsOpened);
        gate.ShowControl(results.Add);
        Engine.Run(0.6f);
        Click(gate.AnswerButtons[(AnswerOf(gate.LabelQuestion.text) + 1) % 10]);
        Engine.Run(0.1f);
        Click(gate.ButtonClose); // while the labels fade
        Engine.Run(0.6f);
        // The right answer gives true and the close button false, each through the callback passed
        // to ShowControl.
        Assert.Equal(new[] { true, false }, results);
        gate.ShowControl(results.Add);
        // Reopening at once resets the labels even though the last close came mid-fade: question
        // fully shown, wrong label hidden.
        Assert.Equal(new[] { 1f, 0f }, new[] { gate.LabelQuestion.alpha, gate.LabelWrong.alpha });
    }

    // A touchable ex2D button that sends its message to the target, as the scene wires it.
    static GameObject TouchButton(string name, Transform parent, float x, GameObject target, string message)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        // These buttons sit at y -3 in the game world near the origin, so Click projects them
        // through the main camera, not the UI camera.
        go.transform.position = new Vector3(x, -3, 0);
        var send = go.AddComponent<ActionUnityMessage>();
        send.TargetObject = target;
        send.MethodName = message;
        go.AddComponent<CTouchable>().OnTouch.AttachedActions.Add(send);
        return go;
    }

    [Fact]
    public void NumberPadGateTakesDigitsFromTheKeyboardAndAnswersTrueOnlyWhenRight()
    {
        MakeCameras();
        GameObject keys = null, ok = null, cancel = null;
        var gate = Scene<ParentalControlUi>("Parental Control", pc =>
        {
            pc.QuestionsText = new TextAsset(Questions);
            pc.WindowRoot = new GameObject("Window");
            pc.WindowRoot.transform.parent = pc.transform;
            pc.WindowContent = new GameObject("Content", typeof(exSprite));
            pc.WindowContent.transform.parent = pc.WindowRoot.transform;
            pc.SpriteBack = pc.WindowContent.GetComponent<exSprite>();
            pc.TextQuestion = new GameObject("Question").AddComponent<exSpriteFont>();
            pc.TextAnswer = new GameObject("Answer").AddComponent<exSpriteFont>();
            pc.FailText = new GameObject("Fail");
            keys = TouchButton("Keyboard", pc.WindowRoot.transform, -2, pc.gameObject, "DisplayKeyboard");
            ok = TouchButton("Ok", pc.WindowRoot.transform, 0, pc.gameObject, "TryAnswer");
            cancel = TouchButton("Cancel", pc.WindowRoot.transform, 2, pc.gameObject, "Cancel");
        });
        var results = new List<bool>();
        gate.ShowWindow(results.Add);
        Engine.Run(0.6f);
        Assert.True(gate.WindowRoot.activeSelf);
        int right = AnswerOf(gate.TextQuestion.text);

        Click(keys);
        // A non-digit typed on the keyboard is removed after one engine step.
        TouchScreenKeyboard.current.text = "x";
        Engine.Step(0.02f);
        Assert.Equal("", TouchScreenKeyboard.current.text);
        TouchScreenKeyboard.current.text = (right + 1).ToString();
        // A wrong number then Ok shows FailText and gives no result.
        Click(ok);
        Assert.True(gate.FailText.activeSelf);
        Assert.Empty(results);
        TouchScreenKeyboard.current.text = right.ToString();
        Engine.Step(0.02f);
        // The typed digits lead the answer text; StartsWith allows more text after them.
        Assert.StartsWith(right.ToString(), gate.TextAnswer.text);
        Click(ok);
        // The right answer closes the window; the later Cancel adds false after the true given
        // here.
        Assert.False(gate.WindowRoot.activeSelf);

        gate.ShowWindow(results.Add);
        Engine.Run(0.6f);
        Click(cancel);
        Assert.Equal(new[] { true, false }, results);
    }

    static PanelShop MakeShop(PanelShop.PanelModeType mode)
    {
        return Scene<PanelShop>("Panel Shop", shop =>
        {
            shop.PanelMode = mode;
            shop.gameObject.AddComponent<UIPanel>();
            var t = shop.transform;
            // The 6 by 4 background collider is moved 1 unit back on z, so the buttons at z 0 are
            // hit before it.
            shop.Background = Widget("Background", t, 0, 0, typeof(BoxCollider));
            shop.Background.GetComponent<BoxCollider>().size = new Vector3(6, 4, 0.1f);
            shop.Background.transform.position += Vector3.forward;
            // Only the banner mode gets a fade helper.
            if (mode == PanelShop.PanelModeType.Banner) shop.FadeHelper = Widget("Fade", t, 0, 0, typeof(UISprite), typeof(FadeUiHelper)).GetComponent<FadeUiHelper>();
            shop.LabelPrice = Widget("Price", t, 0, 1, typeof(UILabel)).GetComponent<UILabel>();
            shop.ButtonBuy = Widget("Buy", t, -1, -1, typeof(BoxCollider), typeof(UIButton));
            // Both buy buttons share one place; the no-store test shows the normal one is then
            // inactive.
            shop.ButtonBuyNoConnection = Widget("Buy offline", t, -1, -1, typeof(BoxCollider), typeof(UIButton));
            shop.ButtonRestore = Widget("Restore", t, 1, -1, typeof(BoxCollider), typeof(UIButton));
            shop.ButtonClose = Widget("Close", t, 2, 1, typeof(BoxCollider), typeof(UIButton));
            shop.ButtonYoutube = Widget("Youtube", t, 0, -1, typeof(BoxCollider), typeof(UIButton));
            shop.InputBlocker = Widget("Input blocker", t, 0, 0);
            shop.TitleNoConnection = "Shop";
            shop.MessageNoConnection = "No connection";
        });
    }

    static ButtonShowShop MakeShopButton()
    {
        return Scene<ButtonShowShop>("Shop button", b =>
        {
            b.gameObject.AddComponent<BoxCollider>();
            // A collider and a renderer let the main camera's click find the button at (-4, 3).
            b.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
            b.transform.position = new Vector3(-4, 3, 0);
        });
    }

    [Fact]
    public void ShopButtonOpensTheBannerShopWhichBuysRestoresAndClosesOnOutsideTouchOrUnlock()
    {
        Application.isEditor = true;
        MakeCameras();
        var info = MakeShopGame();
        var shop = MakeShop(PanelShop.PanelModeType.Banner);
        var button = MakeShopButton();
        GA.Events.Clear();
        Engine.Run(0.1f);
        Assert.False(shop.IsVisible);

        Click(button.gameObject);
        Engine.Run(0.7f);
        Assert.True(shop.IsVisible);
        Assert.Equal("0.00", shop.LabelPrice.text);
        bool? buyEnabledWhilePaying = null;
        // Records the buy button's state at the moment a purchase starts, to check that it is
        // disabled while paying and enabled again after a failed buy.
        Watch<PurchaseWasStarted>(e => buyEnabledWhilePaying = shop.ButtonBuy.GetComponent<UIButton>().isEnabled);
        Click(shop.ButtonRestore);
        Assert.Equal("Message: There is no products to restore [OK]", UserNotifications.Instance.LastNotification);
        Engine.Run(0.6f);
        Assert.False(shop.IsVisible); // a finished restore closes the banner
        shop.Show();
        Engine.Run(0.6f);
        Click(shop.ButtonBuy);
        Assert.False(buyEnabledWhilePaying);
        Assert.True(shop.ButtonBuy.GetComponent<UIButton>().isEnabled);
        Assert.False(info.GameIsUnlocked);
        // A click on the background stays inside the panel and keeps it open; a click on the
        // Outside widget at (5, 3), beyond the 6 by 4 background, closes it.
        Click(shop.Background);
        Engine.Run(0.6f);
        Assert.True(shop.IsVisible);
        Click(Widget("Outside", null, 5, 3));
        Engine.Run(0.6f);
        Assert.False(shop.IsVisible);

        shop.Show();
        Engine.Run(0.6f);
        DevmodePurchase.TestSetPurchaseOutcome(true);
        Click(shop.ButtonBuy);
        Engine.Run(0.6f);
        Assert.True(info.GameIsUnlocked);
        Assert.False(shop.IsVisible);
        // After the unlock the shop button's collider is off, so it can't open the shop again.
        Assert.False(button.collider.enabled);
        // Each Show logs ShopMenuShowed and each button its own event, in order: the restore, the
        // refused buy and the paid buy.
        Assert.Equal(new[] { "Design ShopMenuShowed", "Design MenuShopRestore", "Design ShopMenuShowed", "Design MenuShopBuy", "Design ShopMenuShowed", "Design MenuShopBuy" }, GA.Events.Where(e => e.Contains("Shop")));
    }

    [Fact]
    public void SceneShopBlocksInputUnderTheGateShowsTheVideoAndMovesToTheFirstPaidPage()
    {
        Application.isEditor = true;
        MakeCameras();
        MakeShopGame();
        var shop = MakeShop(PanelShop.PanelModeType.Scene);
        var gate = MakeParentalControl2();
        var scenes = new List<int>();
        Watch<Page.ActivateScene>(e => scenes.Add(e.SceneIndex));
        Engine.Run(0.1f);
        Assert.False(shop.InputBlocker.activeSelf);
        // Opening the gate turns the shop's input blocker on at once; closing the gate turns it
        // off again.
        gate.ShowControl(null);
        Assert.True(shop.InputBlocker.activeSelf);
        Engine.Run(0.6f);
        Click(gate.ButtonClose);
        Engine.Run(0.6f);
        Assert.False(shop.InputBlocker.activeSelf);

        Click(shop.ButtonYoutube);
        Assert.Equal(new[] { "https://www.youtube.com/watch?v=youtube ad url" }, Engine.OpenedUrls);
        // Pressing the video button opens the URL and shows the video player; the close button
        // hides it before the buy.
        Assert.True(YoutubePlayer.Instance.IsVisible);
        Click(shop.ButtonClose);
        DevmodePurchase.TestSetPurchaseOutcome(true);
        Click(shop.ButtonBuy);
        // The ActivateScene events recorded are scene 0 and then scene 4, the second after the
        // paid buy.
        Assert.Equal(new[] { 0, 4 }, scenes);
    }

    [Fact]
    public void WithoutAStoreTheShopButtonAndTheSceneShopReportNoConnection()
    {
        // isEditor is not set here, so the manager has no purchase API and the shop falls back to
        // its no-connection buttons.
        MakeCameras();
        MakeShopGame();
        var shop = MakeShop(PanelShop.PanelModeType.Scene);
        var button = MakeShopButton();
        Engine.Run(0.1f);
        Assert.False(shop.ButtonBuy.activeSelf);
        Click(shop.ButtonBuyNoConnection);
        // The offline buy button shows the panel's own TitleNoConnection and MessageNoConnection.
        Assert.Equal("Shop: No connection [Ok]", UserNotifications.Instance.LastNotification);
        Click(button.gameObject);
        Engine.Run(0.2f);
        // The shop button reports its own no-connection text and keeps its collider enabled, so it
        // can be pressed again.
        Assert.Equal("no inet: no inet [Ok]", UserNotifications.Instance.LastNotification);
        Assert.True(button.collider.enabled);
    }

    // The main menu scene: cameras and input, the other games panel and the ad controller.
    static void MenuScene()
    {
        MakeCameras();
        Scene<OtherGamesPanel2>("Other Games", p =>
        {
            p.Panel = p.gameObject.AddComponent<UIPanel>();
            p.GameIconsRoot = Widget("Icons", p.transform, 0, 0).transform;
            p.OtherGameIconPrefab = Widget("Icon", p.transform, 0, 0);
            p.FadeHelper = Widget("Fade", p.transform, 0, 0, typeof(UISprite), typeof(FadeUiHelper)).GetComponent<FadeUiHelper>();
        });
        Scene<RateApplicationControl>("Rate App", r =>
        {
            r.RateWindow = new GameObject("Rate Window", typeof(exSprite));
            r.RateWindow.transform.parent = r.transform;
            foreach (var state in new[] { GameInfo.AppRateState.Rated, GameInfo.AppRateState.Later })
            {
                // One button per rate state, Rated at x -2 and Later at x 2, both on y -2;
                // RateButton finds them by state.
                var button = new GameObject(state.ToString(), typeof(BoxCollider), typeof(exSprite)).AddComponent<RateAppButton>();
                button.RateType = state;
                button.transform.parent = r.RateWindow.transform;
                button.transform.position = new Vector3(state == GameInfo.AppRateState.Rated ? -2 : 2, -2, 0);
            }
        });
        Scene<AdDisplayController>("Ads", a => a.WorkInEditor = true);
    }

    // A new process: the menu was never shown.
    static void NewLaunch()
    {
        AdDisplayController.MenuShowCounter = 0;
        // LastTimeSomethingIsShowed is private static, so it is cleared by reflection; statics
        // outlive scene loads, so only NewLaunch resets them.
        typeof(AdDisplayController).GetField("LastTimeSomethingIsShowed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    }

    static void PressScreenCenter()
    {
        // Integer division gives the centre pixel; e.g. a 1024 by 768 screen gives (512, 384).
        var centre = new Vector3(Screen.width / 2, Screen.height / 2);
        Mouse(centre, true);
        Mouse(centre, false);
    }

    [Fact]
    public void MenuVisitsSkipTheFirstLaunchAndEveryOtherVisitCycleTheAdsAndStopAfterUnlock()
    {
        Application.isEditor = true;
        NewLaunch();
        var info = MakeShopGame();
        Engine.RegisterScene("menu", MenuScene);
        var seen = new List<string>();
        // Ten menu visits; visits 0 and 1 each start as a fresh launch, the later ones keep the
        // counters from earlier visits.
        for (int visit = 0; visit < 10; visit++)
        {
            if (visit < 2) NewLaunch();
            // At visit 8 the game is unlocked with ads hidden after unlock, so visits 8 and 9 show
            // nothing.
            if (visit == 8)
            {
                info.HideAdvertisementAfterUnlock = true;
                DevmodePurchase.TestSetPurchaseOutcome(true);
                info.UnlockGame();
            }
            Application.LoadLevel(0);
            Engine.Run(4f);
            // Only on visit 0, waits for the other games data to initialize, up to 1000 rounds of
            // a 5 ms sleep plus a 0.02 s engine step.
            for (int wait = 0; visit == 0 && wait < 1000 && !Singleton<OtherGamesDataProvider2>.Instance.IsInitialized; wait++)
            {
                Thread.Sleep(5); // the catalogue request runs on real time
                Engine.Step(0.02f);
            }
            var ad = AdManager.Instance.Api;
            // Records "banner" with the stored LastAdType, "other games" if that panel is open, or
            // "-" when nothing shows.
            seen.Add(ad.IsVisible ? "banner " + PlayerPrefs.GetInt("LastAdType") : OtherGamesPanel2.Instance.IsOpened ? "other games" : "-");
            if (ad.IsVisible)
            {
                PressScreenCenter(); // the stub's CLOSE button
                Assert.False(ad.IsVisible);
            }
        }
        Assert.IsType<DefaultStubAd>(AdManager.Instance.Api);
        // Visit 0 shows nothing; after it every other visit shows something, cycling banner 1,
        // banner 2, other games, banner 1, until the unlock stops it.
        Assert.Equal(new[] { "-", "banner 1", "-", "banner 2", "-", "other games", "-", "banner 1", "-", "-" }, seen);
        Assert.Equal(2, GameInfo.LaunchesCount);
    }

    [Fact]
    public void ChartboostShowsOnlyOverAFreeMenuReportsItsEventsAndAFailureOpensOtherGames()
    {
        // On Android the ad manager gets the Chartboost API, checked just below.
        Application.platform = RuntimePlatform.Android;
        NewLaunch();
        Scene<GameInfo>("Game Info");
        Engine.RegisterScene("menu", MenuScene);
        Application.LoadLevel(0);
        Engine.Run(0.5f);
        var ad = AdManager.Instance.Api;
        Assert.IsType<ChartBoostAd>(ad);
        Assert.True(Chartboost.hasInterstitial(CBLocation.Default)); // prefetched
        GA.Events.Clear();

        var otherGames = OtherGamesPanel2.Instance;
        // With the other games panel open, Show fails and the ad stays hidden.
        otherGames.Show();
        ad.Show();
        Assert.False(ad.IsVisible);
        Assert.Equal(3, PlayerPrefs.GetInt("LastAdType")); // reported failed: the open other games panel takes the ad's turn
        otherGames.Close();
        Engine.Run(0.6f);
        ad.Show();
        Assert.True(ad.IsVisible);
        Chartboost.SimulateClick(CBLocation.Default); // passes the age gate as the game answers it
        Chartboost.SimulateClose(CBLocation.Default);
        Assert.False(ad.IsVisible);
        // Dismiss is logged after the click and again after the close, five events in that order.
        Assert.Equal(new[] { "Design AdvertisementShow", "Design AdvertisementClick", "Design AdvertisementDismiss", "Design AdvertisementClose", "Design AdvertisementDismiss" }, GA.Events.Where(e => e.Contains("Advertisement")));

        // While the app is paused, a failed impression opens the other games panel in the ad's
        // place.
        AppEvents.SetPause.Call(new AppEvents.SetPause(true));
        ad.Show();
        Chartboost.SimulateFailure(CBLocation.Default, CBImpressionError.NoAdFound);
        Assert.True(otherGames.IsOpened);
        AppEvents.SetPause.Call(new AppEvents.SetPause(false));

        typeof(ChartBoostAd).GetField("m_awaitForCache", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ad, true); // a cache request on its way
        Chartboost.SimulateFailure(CBLocation.Default, CBImpressionError.NoAdFound); // fails to load
        // With a cache request marked pending and a load failure reported, Prefetch must still end
        // with an interstitial cached.
        ad.Prefetch();
        Assert.True(Chartboost.hasInterstitial(CBLocation.Default));
    }

    static GameObject RateButton(GameInfo.AppRateState state)
    {
        return Array.Find(RateApplicationControl.Instance.RateWindow.GetComponentsInChildren<RateAppButton>(), b => b.RateType == state).gameObject;
    }

    [Fact]
    public void RateWindowFadesInAfterTheLastPageAndAgainAfterLaterByItsRuleThenRatingOpensTheStore()
    {
        Application.isEditor = true;
        Scene<GameInfo>("Game Info");
        // Progress is set to the last page, so the rate window can appear.
        GameInfo.SetGameProgress(GameInfo.PagesCount);
        Engine.RegisterScene("menu", MenuScene);
        int appeared = 0;
        Watch<RateApplicationControl.RateWindowAppear>(e => appeared++);
        var shown = new List<bool>();
        // Five launches; the window is expected on launches 0 and 3 only, fading in over about a
        // second.
        for (int launch = 0; launch < 5; launch++)
        {
            NewLaunch();
            Application.LoadLevel(0);
            Engine.Run(0.5f);
            var window = RateApplicationControl.Instance.RateWindow;
            if (window.activeSelf) Assert.Equal(0.5f, window.GetComponent<exSprite>().color.a, 1); // half faded in
            Engine.Run(0.6f);
            shown.Add(window.activeSelf);
            if (launch == 0)
            {
                Assert.Equal(1f, window.GetComponent<exSprite>().color.a);
                Click(RateButton(GameInfo.AppRateState.Later));
                Assert.False(window.activeSelf);
                Assert.Equal(GameInfo.AppRateState.Later, GameInfo.RateState);
                // Moves the last notification date three days back, so the window returns on
                // launch 3 and not on launches 1 and 2.
                GameInfo.LastRateAppNotificationDate = DateTime.Now.AddDays(-3);
            }
            if (launch == 3)
            {
                EtceteraAndroid.Calls.Clear();
                Click(RateButton(GameInfo.AppRateState.Rated));
                Assert.Equal(GameInfo.AppRateState.Rated, GameInfo.RateState);
                Assert.False(window.activeSelf);
                // Rating opens the Play Store review page once, with False as its argument.
                Assert.Equal(new[] { "openReviewPageInPlayStore False" }, EtceteraAndroid.Calls);
                Assert.Contains("Design Rate:Rated", GA.Events);
            }
        }
        Assert.Equal(new[] { true, false, false, true, false }, shown);
        // RateWindowAppear fires once per showing, twice in all.
        Assert.Equal(2, appeared);
        GameInfo.OpenAppStore();
        GameInfo.OpenYoutube();
        // Both store and video links go through Engine.OpenedUrls, after the URL opened by the
        // rating.
        Assert.Equal(new[] { "rate url", "https://www.youtube.com/watch?v=youtube url" }, Engine.OpenedUrls);
    }
}
