/*
 * Registers one scene builder per level name with Engine (Scene_Menu, Scene_Page1 up to
 * Scene_Page{GameInfo.PagesCount}, scene-shop and scene-gameover), and every builder goes through
 * BuildScene; the menu also gets GameInfo and AppLaunchState first. Main subscribes log lines to
 * the page and teller events, makes the shared button prefabs, loads level 0 and steps the loop
 * for 3 s. It then touches the bar button named "Button Page 1" and runs 3 s more, logging the
 * level and time after each run. Buttons is a static shared by all builders, so it is filled
 * before the first LoadLevel.
 */
using System;
using UnityEngine;

// The start: does the engine's part for the book's scenes (what the Unity scene files and assets hold) and runs the
// frame loop for a few seconds. The behaviour is the game's own, in src/.
public static class Program
{
    // A scene object: its components are all in place before it wakes, its fields set as the inspector holds them.
    static GameObject Obj(string name, Action<GameObject> setup, params Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (Type t in components) go.AddComponent(t);
        // setup may be null, as for Sys, which keeps every component's default field values.
        if (setup != null) setup(go);
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// 8000 samples per second, mono, so the sample count is seconds times 8000, truncated: 1.5 s
    /// gives 12000 samples and 60 s gives 480000.
    /// </summary>
    static AudioClip Clip(string name, float seconds) { return AudioClip.Create(name, (int)(seconds * 8000), 1, 8000, false); }

    /// <summary>
    /// A TextArea object at the given world position with a child named "Text" holding an
    /// exSpriteFont; Teller, Help and Service Text are handed these objects.
    /// </summary>
    static GameObject Labelled(string name, Vector3 position)
    {
        var go = new GameObject(name, typeof(TextArea));
        go.transform.position = position;
        new GameObject("Text", typeof(exSpriteFont)).transform.parent = go.transform;
        return go;
    }

    /// <summary>
    /// Each button prefab gets sprite width 60 when it has an exSprite and a "Text" child, and the
    /// object that Engine.MakePrefab returns is what callers keep.
    /// </summary>
    static GameObject Prefab(string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        if (go.GetComponent<exSprite>() != null) go.GetComponent<exSprite>().width = 60;
        new GameObject("Text", typeof(exSpriteFont)).transform.parent = go.transform;
        return Engine.MakePrefab(go);
    }

    static GameObject[] Buttons;

    /// <summary>
    /// BuildScene reads this array by index, so the order is fixed: 0 Prev, 1 Next, 2 Page, 3
    /// Active Page, 4 Lock.
    /// </summary>
    static GameObject[] MakeButtons() => new[] { Prefab("Prev", typeof(exSprite)), Prefab("Next", typeof(exSprite)),
        Prefab("Page", typeof(exSprite)), Prefab("Active Page", typeof(exSprite)), Prefab("Lock", typeof(exSprite)) };

    // What every scene of the book holds: camera, systems, fader, the page, its page bar, teller, help and texts.
    static void BuildScene(int index, bool isMenu)
    {
        Obj("Main Camera", go =>
        {
            // The tag is what lets Camera.main, used by Touch, find this camera.
            go.tag = "MainCamera";
            go.transform.position = new Vector3(0, 0, -10);
        }, typeof(Camera), typeof(CameraAutoSize));
        Obj("Sys", null, typeof(SoundManager), typeof(TouchController), typeof(InputDeviceUnityTouch), typeof(PickingHelper),
            typeof(PageInput), typeof(ProgressTextHelper));
        Obj("Fader", go => go.GetComponent<ScreenFader>().PlaneMaterial = new Material(Shader.Find("Unlit/Transparent")), typeof(ScreenFader));
        Obj("Page", go =>
        {
            var page = go.GetComponent<Page>();
            page.IsMenuScene = isMenu;
            page.Music = Clip("Page Music", 60);
            page.MenuMusic = Clip("Menu Music", 60);
        }, typeof(Page));
        Obj("Pages Control", go =>
        {
            go.transform.position = new Vector3(0, -330, 0);
            var bar = go.GetComponent<PagesControl>();
            bar.ButtonPrevPagePrefab = Buttons[0];
            bar.ButtonNextPagePrefab = Buttons[1];
            bar.ButtonDefaultPagePrefab = Buttons[2];
            bar.ButtonActivePagePrefab = Buttons[3];
            bar.PageLockMarker = Buttons[4];
        }, typeof(PagesControl));

        // The icons and text areas are built before the controls that hold them, so their
        // references exist when setup assigns them.
        var tellerIcon = Obj("Teller Icon", go => go.transform.position = new Vector3(-440, 300, 0), typeof(TellerIcon), typeof(exSprite), typeof(CSoundHost));
        var taleArea = Labelled("Tale Area", new Vector3(-200, 250, 0));
        Obj("Teller", go => { var t = go.GetComponent<TellerControl>(); t.TellerIcon = tellerIcon; t.TaleArea = taleArea; t.UseSpeechAsLoudestChannel = true; }, typeof(TellerControl));
        var helpIcon = Obj("Help Icon", go => go.transform.position = new Vector3(440, 300, 0), typeof(HelpIcon), typeof(exSprite));
        var helpArea = Labelled("Help Area", new Vector3(200, 250, 0));
        Obj("Help", go => { var h = go.GetComponent<HelpControl>(); h.HelpArea = helpArea; h.HelpIcon = helpIcon; }, typeof(HelpControl));
        var task = Labelled("Task Text", new Vector3(0, 340, 0));
        var progress = Labelled("Progress Text", new Vector3(300, 340, 0));
        Obj("Service Text", go => { var s = go.GetComponent<ServiceText>(); s.TaskText = task; s.ProgressText = progress; }, typeof(ServiceText));

        // The menu says "the book"; a page says "page 3" for index 3, while shop and gameover pass
        // -1 and read "page -1".
        string name = isMenu ? "the book" : "page " + index;
        Obj("Page Data", go =>
        {
            // Four %%text sections named tale, help, task and progress_format; for page 2 the tale
            // reads "This is page 2." and the task "read page 2".
            go.GetComponent<TextHolder>().Text = new TextAsset("%%text name=tale\nThis is " + name + ".\n%%text name=help\nTouch the pages below.\n" +
                "%%text name=task\nread " + name + "\n%%text name=progress_format\n{0} of {1}\n");
            var data = go.GetComponent<PageInterfaceData>();
            data.StartTaleSound = Clip("Tale " + index, 1.5f);
        }, typeof(TextHolder), typeof(PageInterfaceData));
    }

    /// <summary>
    /// The press and the release fall in two separate 1/60 s steps, so the button is seen down in
    /// one frame and up in the next.
    /// </summary>
    static void Touch(Vector3 world)
    {
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(world));
        Input.SetMouseButton(0, true);
        Engine.Step(1f / 60f);
        Input.SetMouseButton(0, false);
        Engine.Step(1f / 60f);
    }

    public static int Main()
    {
        Engine.RegisterScene("Scene_Menu", () =>
        {
            Obj("Game Info", null, typeof(GameInfo));
            Obj("App Launch State", null, typeof(AppLaunchState));
            BuildScene(0, true);
        });
        for (int i = 1; i <= GameInfo.PagesCount; i++)
        {
            // A copy per iteration, because all lambdas would otherwise share the single loop
            // variable and see its final value, PagesCount + 1.
            int index = i;
            Engine.RegisterScene("Scene_Page" + index, () => BuildScene(index, false));
        }
        Engine.RegisterScene("scene-shop", () => BuildScene(-1, false));
        Engine.RegisterScene("scene-gameover", () => BuildScene(-1, false));

        // Subscribed before LoadLevel so the first page's appearance and teller are logged too.
        GEvents.I.Subscribe<Page.PageAppear>(e => Debug.Log("Page appeared: " + Application.loadedLevelName));
        GEvents.I.Subscribe<TellerControl.TellerStarted>(e => Debug.Log("Teller started at " + Time.time.ToString("0.0") + " s"));
        GEvents.I.Subscribe<TellerControl.TellerFinished>(e => Debug.Log("Teller finished at " + Time.time.ToString("0.0") + " s"));
        GEvents.I.Subscribe<Page.PageClosed>(e => Debug.Log("Page closed: " + Application.loadedLevelName));
        Buttons = MakeButtons();
        Application.LoadLevel(0);
        Engine.Run(3f);
        Debug.Log("Level " + Application.loadedLevel + " '" + Application.loadedLevelName + "' after " + Time.time.ToString("0.0") + " s");

        // A touch on the page bar's button of page 1 (where the player would touch it).
        foreach (PageSwitcher button in (PageSwitcher[])UnityEngine.Object.FindObjectsOfType(typeof(PageSwitcher)))
            if (button.name == "Button Page 1") Touch(button.transform.position);
        Engine.Run(3f);
        Debug.Log("Level " + Application.loadedLevel + " '" + Application.loadedLevelName + "' after " + Time.time.ToString("0.0") + " s");
        return 0;
    }
}
