/*
 * Tests the other-games catalogue end to end: two provider generations fetch games.php from a
 * local CatalogueServer, parse and filter the entries, cache the XML and icons under other-games,
 * and fall back to that cache or to a streaming-assets copy when the server is gone. Events2 logs
 * the provider's events in order, and RunUntil steps frames until one of them appears. The later
 * tests build a scene grid and an NGUI panel on top of a provider, check icon positions, and drive
 * swipes and taps through mouse input. Tests that change Application.streamingAssetsPath restore
 * it in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// The other games catalogue: providers against a catalogue server on 127.0.0.1, the scene grid and the panel.
public class OtherGamesTests : EngineTest
{
    // games.php and the icons, served on a free local port; records each request as "METHOD /path body".
    sealed class CatalogueServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly List<string> Requests = new List<string>();

        public CatalogueServer(string xml)
        {
            // The same free-port probe as the network tests: port 0 is bound, read back and
            // released for the HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            // The catalogue is stored before the thread starts, so the first request already finds
            // games.php.
            Xml = xml;
            // Every icon file is a 64 by 48 PNG, which the texture size assertions check.
            foreach (string icon in new[] { "cat", "dog", "owl", "fox", "skip" })
                Files["/icons/" + icon + ".png"] = Png(64, 48);
            // A background thread does not keep the test process alive after the run.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Write-only: tests swap the catalogue while the server runs, under the same lock Serve
        /// reads with.
        /// </summary>
        public string Xml { set { lock (Files) Files["/games.php"] = Encoding.UTF8.GetBytes(value); } }

        void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext ctx = listener.GetContext();
                    // The body is read outside the lock, and each request is recorded as, for
                    // example, "POST /games.php app=book&platform=default".
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    byte[] data;
                    lock (Files)
                    {
                        Requests.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " " + body);
                        Files.TryGetValue(ctx.Request.Url.AbsolutePath, out data);
                    }
                    // Unknown paths get a 404 with an empty body, which the provider sees as a
                    // failed download.
                    ctx.Response.StatusCode = data == null ? 404 : 200;
                    ctx.Response.OutputStream.Write(data ?? new byte[0]);
                    ctx.Response.Close();
                }
            }
            catch (Exception) { }
        }

        public void Dispose() { listener.Close(); }
    }

    /// <summary>
    /// Builds a minimal valid PNG: the eight-byte PNG signature, an IHDR chunk, one IDAT chunk of
    /// zlib data and an empty IEND chunk.
    /// </summary>
    static byte[] Png(int w, int h)
    {
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        var header = new byte[13];
        BigEndian(header, 0, w);
        BigEndian(header, 4, h);
        // Bit depth 8 with colour type 2 means RGB truecolour; the remaining IHDR bytes stay zero
        // for default compression, filter and no interlace.
        header[8] = 8;
        header[9] = 2;
        Chunk(png, "IHDR", header);
        var z = new MemoryStream();
        // Each row is one filter byte plus 3 bytes per pixel, all zero; for 64 by 48 that is 48 ×
        // 193 = 9264 raw bytes.
        using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) zs.Write(new byte[h * (1 + 3 * w)]);
        Chunk(png, "IDAT", z.ToArray());
        Chunk(png, "IEND", new byte[0]);
        return png.ToArray();
    }

    /// <summary>
    /// Writes v big-endian as PNG needs, e.g. 64 becomes 0, 0, 0, 64.
    /// </summary>
    static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

    static void Chunk(Stream s, string type, byte[] data)
    {
        // A chunk is a 4-byte length, a 4-byte type, the data and a 4-byte CRC, so 12 bytes more
        // than the data.
        var buf = new byte[12 + data.Length];
        BigEndian(buf, 0, data.Length);
        Encoding.ASCII.GetBytes(type).CopyTo(buf, 4);
        data.CopyTo(buf, 8);
        uint c = 0xffffffff;
        // The CRC-32 covers the type and data but not the length, starting at offset 4 as PNG
        // requires.
        for (int i = 4; i < 8 + data.Length; i++)
        {
            c ^= buf[i];
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1;
        }
        BigEndian(buf, 8 + data.Length, (int)~c);
        s.Write(buf);
    }

    /// <summary>
    /// The default ru list holds a title with a backslash, a URL padded with spaces, a uid
    /// differing from SkipUids only by case and space, and a game with no url element; the tests
    /// expect only cat and dog to survive.
    /// </summary>
    static string Catalogue(int version, string ruGames = null)
    {
        return "<?xml version=\"1.0\" encoding=\"utf-8\"?><games version=\"" + version + "\"><!-- catalogue -->"
            + "<en><game title=\"Owl\" img=\"icons/owl.png\" uid=\"owl\"><url>market://owl</url></game></en><ru>"
            + (ruGames ?? "<game title=\"Cat\\Book\" img=\"icons/cat.png\" uid=\"cat\" status=\"new\" storeid=\"111\" version=\"3\"><url> market://cat </url></game>"
                + "<game title=\"Dog\" img=\"icons/dog.png\" uid=\"dog\" status=\"soon\"><url>market://dog</url></game>"
                + "<game title=\"Skip\" img=\"icons/skip.png\" uid=\"SkipMe\"><url>market://skip</url></game>"
                + "<game title=\"NoUrl\" img=\"icons/fox.png\" uid=\"nourl\"/>")
            + "</ru></games>";
    }

    // Steps frames until cond holds; the WWW requests run on real time.
    static void RunUntil(Func<bool> cond, double seconds = 10)
    {
        var watch = Stopwatch.StartNew();
        while (!cond() && watch.Elapsed.TotalSeconds < seconds)
        {
            Engine.Step(1f / 60f);
            Thread.Sleep(1);
        }
        // Asserting once more turns a timeout into a test failure instead of a hang.
        Assert.True(cond());
    }

    // Records the provider's events in order while alive.
    sealed class Events2 : IDisposable
    {
        public readonly List<string> Log = new List<string>();
        public List<OtherGamesDataProvider2.GameEntry> Loaded, Finished;
        /// <summary>
        /// Subscriptions are kept so Dispose can remove them and a later test's events are not
        /// logged here.
        /// </summary>
        readonly List<GEvents.ISubscriber> subs = new List<GEvents.ISubscriber>();

        public Events2()
        {
            subs.Add(GEvents.I.Subscribe<OtherGamesEvents2.StartLoading>(e => Log.Add("start")));
            subs.Add(GEvents.I.Subscribe<OtherGamesEvents2.GamesDataLoaded>(e => { Log.Add("loaded"); Loaded = e.GameEntries; }));
            subs.Add(GEvents.I.Subscribe<OtherGamesEvents2.GameIconLoaded>(e => Log.Add("icon " + e.Uid)));
            subs.Add(GEvents.I.Subscribe<OtherGamesEvents2.FinishInitializeData>(e => { Log.Add("data"); Finished = e.GameEntries; }));
            subs.Add(GEvents.I.Subscribe<OtherGamesEvents2.FinishLoading>(e => Log.Add("finish")));
        }

        public void Dispose() { subs.ForEach(s => s.Unsubscribe()); }
    }

    static OtherGamesDataProvider2 Provider2(string url)
    {
        var provider = Make<OtherGamesDataProvider2>("Other Games Data");
        provider.RemoteUrl = url;
        // The leading space and lower case still drop the "SkipMe" entry, and its icon is never
        // cached.
        provider.SkipUids.Add(" skipme");
        provider.RequestParameters.Add(new OtherGamesDataProvider2.CustomParameter { Name = "app", Value = "book" });
        return provider;
    }

    static void Process(OtherGamesDataProvider2 provider, Events2 events)
    {
        // Counting earlier "finish" entries lets the helper run again on the same Events2 and wait
        // for a new one.
        int before = events.Log.Count(e => e == "finish");
        provider.Process();
        RunUntil(() => events.Log.Count(e => e == "finish") > before);
    }

    string CacheDir { get { return Path.Combine(DataPath, "other-games"); } }

    // The console's lines while run runs.
    static string Logged(Action run)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        // The console is restored in finally, so a failing run does not leave output captured.
        try { run(); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    [Fact]
    public void CatalogueIsDownloadedParsedCachedAndReplayed()
    {
        using (var server = new CatalogueServer(Catalogue(1)))
        using (var events = new Events2())
        {
            var provider = Provider2(server.Url);
            Process(provider, events);

            // Icon events come only for the kept entries, cat and dog, between "loaded" and
            // "data".
            Assert.Equal(new[] { "start", "loaded", "icon cat", "icon dog", "data", "finish" }, events.Log);
            // Custom request parameters come before the platform, which is "default" when no
            // platform was set.
            Assert.Equal("POST /games.php app=book&platform=default", server.Requests[0]);
            Assert.Equal(new[] { "cat", "dog" }, events.Loaded.Select(g => g.Uid));
            Assert.True(provider.IsInitialized);
            Assert.False(provider.VersionIsChanged);
            Assert.Same(provider.GameEntries, events.Finished);
            var cat = provider.GameEntries[0];
            // The title's backslash becomes a newline and the spaces around the URL are trimmed.
            Assert.Equal(new object[] { "Cat\nBook", "market://cat", "111", OtherGamesDataProvider2.GameStatus.New, 64, 48 },
                new object[] { cat.Title, cat.AppUrl, cat.StoreId, cat.Status, cat.Texture.width, cat.Texture.height });
            Assert.Equal(OtherGamesDataProvider2.GameStatus.Soon, provider.GameEntries[1].Status);
            Assert.True(File.Exists(Path.Combine(CacheDir, "games.xml")) && File.Exists(Path.Combine(CacheDir, "icons", "dog.png")));
            Assert.False(File.Exists(Path.Combine(CacheDir, "icons", "skip.png")));

            int requests = server.Requests.Count;
            events.Log.Clear();
            Process(provider, events);
            // The second run finds the provider initialized and replays its entries without a
            // request, so "loaded" and the icon events are missing.
            Assert.Equal(new[] { "start", "data", "finish" }, events.Log);
            Assert.Same(provider.GameEntries, events.Finished);
            Assert.Equal(requests, server.Requests.Count);
        }
    }

    [Fact]
    public void CacheIsRebuiltOnChangeAndUsedOrLocalCopyWhenOffline()
    {
        string streaming = Application.streamingAssetsPath;
        try
        {
            using (var events = new Events2())
            {
                OtherGamesDataProvider2 provider = null;
                Func<string, string[]> load = url =>
                {
                    // Destroying the previous provider first leaves a single instance for each
                    // load.
                    if (provider != null) UnityEngine.Object.DestroyImmediate(provider.gameObject);
                    provider = Provider2(url);
                    Process(provider, events);
                    return provider.GameEntries.Select(g => g.Uid).ToArray();
                };
                string twoGames = "<game title=\"Dog\" img=\"icons/dog.png\" uid=\"dog\"><url>market://dog</url></game>"
                    + "<game title=\"Fox\" img=\"icons/fox.png\" uid=\"fox\"><url>market://fox</url></game>";
                string url;
                using (var server = new CatalogueServer(Catalogue(1)))
                {
                    url = server.Url;
                    load(url);
                    server.Xml = Catalogue(2, twoGames);
                    // Version 2 replaces the cached list and the XML file, and VersionIsChanged
                    // reports it.
                    Assert.Equal(new[] { "dog", "fox" }, load(url));
                    Assert.True(provider.VersionIsChanged);
                    Assert.Contains("fox", File.ReadAllText(Path.Combine(CacheDir, "games.xml")));

                    File.Delete(Path.Combine(CacheDir, "icons", "fox.png"));
                    // With the same version a missing cached icon is downloaded again without
                    // counting as a version change.
                    Assert.Equal(new[] { "dog", "fox" }, load(url));
                    Assert.False(provider.VersionIsChanged);
                    Assert.True(File.Exists(Path.Combine(CacheDir, "icons", "fox.png")));
                }

                Assert.Equal(new[] { "dog", "fox" }, load(url)); // server gone: the cache serves

                Application.streamingAssetsPath = Directory.CreateDirectory(Path.Combine(DataPath, "sa")).FullName;
                Directory.Move(CacheDir, Path.Combine(Application.streamingAssetsPath, "other-games"));
                events.Loaded = null;
                // The copy in streaming assets replaces the missing cache, is announced as a fresh
                // load of two games and is written back into the cache.
                Assert.Equal(new[] { "dog", "fox" }, load(url)); // no cache: the local copy
                Assert.Equal(2, events.Loaded.Count);
                Assert.True(File.Exists(Path.Combine(CacheDir, "icons", "dog.png")));

                Directory.Delete(CacheDir, true);
                Application.streamingAssetsPath = "file://" + Application.streamingAssetsPath; // with its scheme, as on Android
                string log = Logged(() => Assert.Equal(new[] { "dog", "fox" }, load("https://127.0.0.1:1")));
                Assert.Contains("[https://127.0.0.1:1/games.php]", log); // a secure address is remote too

                Directory.Delete(CacheDir, true);
                Application.streamingAssetsPath = Path.Combine(DataPath, "none");
                // With no server, no cache and no local copy the list is empty, yet the provider
                // still finishes initializing.
                Assert.Empty(load(url));
                Assert.True(provider.IsInitialized);
                Assert.Equal(new[] { "start", "data", "finish" }, events.Log.Skip(events.Log.Count - 3));
            }
        }
        finally
        {
            Application.streamingAssetsPath = streaming;
        }
    }

    [Fact]
    public void OlderProviderLoadsTheCatalogueOnStart()
    {
        var log = new List<string>();
        List<OtherGamesDataProvider.GameEntry> loaded = null, finished = null;
        Watch<OtherGamesEvents.StartLoading>(e => log.Add("start"));
        Watch<OtherGamesEvents.GamesDataLoaded>(e => { log.Add("loaded"); loaded = e.GameEntries; });
        Watch<OtherGamesEvents.FinishInitializeData>(e => { log.Add("data"); finished = e.GameEntries; });
        Watch<OtherGamesEvents.FinishLoading>(e => log.Add("finish"));
        using (var server = new CatalogueServer(Catalogue(1)))
        {
            // On Android the request's platform parameter becomes "android".
            Application.platform = RuntimePlatform.Android;
            var provider = Make<OtherGamesDataProvider>();
            provider.RemoteUrl = server.Url;
            provider.SkipTitle.Add("skip");
            // No Process call is made here: creating the provider is enough to start loading.
            RunUntil(() => log.Contains("finish"));

            Assert.Equal(new[] { "start", "loaded", "data", "finish" }, log);
            Assert.Equal("POST /games.php platform=android", server.Requests[0]);
            // Unlike the newer provider, this one keeps the backslash in the title, and SkipTitle
            // removes the "Skip" entry by title.
            Assert.Equal(new[] { "Cat\\Book", "Dog" }, loaded.Select(g => g.Title));
            Assert.Same(provider.GameEntries, finished);
            Assert.Equal(new object[] { "Cat\\Book", "market://cat", OtherGamesDataProvider.GameStatus.New, 64 },
                new object[] { finished[0].Title, finished[0].AppUrl, finished[0].Status, finished[0].Texture.width });
            Assert.Equal(2, finished.Count);
            Assert.True(File.Exists(Path.Combine(CacheDir, "icons", "dog.png")));
        }

        string streaming = Application.streamingAssetsPath;
        // The cache written above becomes the bundled copy, so the next provider has no cache and
        // an unreachable server.
        Directory.Move(CacheDir, Path.Combine(Directory.CreateDirectory(Path.Combine(DataPath, "sa")).FullName, "other-games"));
        Application.streamingAssetsPath = "file://" + Path.Combine(DataPath, "sa"); // with its scheme, as on Android
        log.Clear();
        try
        {
            string console = Logged(() =>
            {
                var bundled = Make<OtherGamesDataProvider>();
                bundled.RemoteUrl = "https://127.0.0.1:1";
                bundled.SkipTitle.Add("skip");
                RunUntil(() => log.Contains("finish"));
            });
            Assert.Contains("[https://127.0.0.1:1/games.php]", console); // a secure address is remote too
            // finished is reassigned by the event handler for the new provider, so it holds the
            // bundled list.
            Assert.Equal(new[] { "Cat\\Book", "Dog" }, finished.Select(g => g.Title)); // the bundled copy
        }
        finally
        {
            Application.streamingAssetsPath = streaming;
        }
    }

    /// <summary>
    /// Five games overflow a four-icon page; only Cat has a status with a marker entry, and Emu's
    /// "free" status has none.
    /// </summary>
    const string FiveGames = "<game title=\"Cat\" img=\"icons/cat.png\" uid=\"cat\" status=\"new\"><url>market://cat</url></game>"
        + "<game title=\"Dog\" img=\"icons/dog.png\" uid=\"dog\" status=\"soon\"><url>market://dog</url></game>"
        + "<game title=\"Owl\" img=\"icons/owl.png\" uid=\"owl\"><url>market://owl</url></game>"
        + "<game title=\"Fox\" img=\"icons/fox.png\" uid=\"fox\"><url>market://fox</url></game>"
        + "<game title=\"Emu\" img=\"icons/skip.png\" uid=\"emu\" status=\"free\"><url>market://emu</url></game>";

    // A mouse press at from, a move to to, and the release there.
    static void Drag(float x0, float y0, float x1, float y1)
    {
        // The taps below put world (x, y) under the main camera at screen (512 + x, 384 + y), so
        // Cat at x = -125 is tapped at 387.
        Mouse(new Vector3(x0, y0), true);
        Mouse(new Vector3(x1, y1), true);
        Mouse(new Vector3(x1, y1), false);
    }

    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.parent = parent.transform;
        return go;
    }

    [Fact]
    public void SceneGridLaysOutPagesSwipesAndOpensTappedGames()
    {
        using (var server = new CatalogueServer(Catalogue(1, FiveGames)))
        using (var events = new Events2())
        {
            MainCamera();
            Scene<TouchController>();
            Scene<ScreenScrollHelper>();
            var prefab = new GameObject("Game Icon");
            var proto = prefab.AddComponent<OtherGameIcon>();
            proto.Icon = Child(prefab, "Icon", typeof(MeshRenderer));
            proto.Icon.renderer.material = new Material(Shader.Find("Unlit/Transparent"));
            proto.StatusMarker = Child(prefab, "Status", typeof(MeshRenderer));
            proto.StatusMarker.renderer.material = new Material(Shader.Find("Unlit/Transparent"));
            proto.Text = Child(prefab, "Text", typeof(exSpriteFont));
            prefab.AddComponent<BoxCollider>().size = new Vector3(200, 200, 1);
            Engine.MakePrefab(prefab);

            Provider2(server.Url);
            var maker = Scene<OtherGamesSceneMaker>(null, m =>
            {
                m.IconPrefab = prefab;
                m.LoadingIconStub = new Texture2D(200, 200);
                m.LoadingMarker = new GameObject("Loading");
                m.LoadingMarker.SetActive(false);
                m.StatusMarkers = new List<OtherGamesSceneMaker.StatusMarkerEntry>
                {
                    new OtherGamesSceneMaker.StatusMarkerEntry { Status = OtherGamesDataProvider2.GameStatus.New, Texture = new Texture2D(8, 8) }
                };
                // An 800 by 600 area holds two columns and two rows, so the fifth icon starts the
                // second page at x = 800.
                m.Area = new Rect(-400, -300, 800, 600);
            });
            Engine.Step(0.02f);
            // The loading marker is active while the catalogue is downloading and is hidden once
            // the provider finishes.
            Assert.True(maker.LoadingMarker.activeSelf);
            RunUntil(() => events.Log.Contains("finish"));
            Assert.False(maker.LoadingMarker.activeSelf);

            var icons = ((OtherGameIcon[])UnityEngine.Object.FindObjectsOfType(typeof(OtherGameIcon))).OrderBy(i => i.Index).ToArray();
            Assert.Equal(new[] { "Cat", "Dog", "Owl", "Fox", "Emu" }, icons.Select(i => i.Text.GetComponent<exSpriteFont>().text));
            Assert.Equal(new[] { new Vector3(-125, 150), new Vector3(125, 150), new Vector3(-125, -100), new Vector3(125, -100), new Vector3(800, 150) },
                icons.Select(i => i.transform.position));
            Assert.True(icons.All(i => i.transform.parent == maker.transform && i.Icon.renderer.material.mainTexture.width == 64));
            // Only Cat's New status has a marker texture, so only its marker is shown.
            Assert.Equal(new[] { true, false, false, false, false }, icons.Select(i => i.StatusMarker.activeSelf));

            Drag(900, 384, 300, 384); // swipe to the second page
            Assert.Equal(new Vector3(0, 150), icons[4].transform.position);
            // The swipe shifts every icon left by the area's width of 800: Emu moves from 800 to 0
            // and Cat from -125 to -925.
            Assert.Equal(new Vector3(-925, 150), icons[0].transform.position);
            Drag(512, 534, 512, 534);
            Assert.Equal(new[] { "market://emu" }, Engine.OpenedUrls);

            Drag(300, 384, 900, 384); // back to the first page
            Drag(637, 534, 637, 534); // Dog is Soon
            // A tap on a Soon game opens nothing, so the URL list still holds Emu's only.
            Assert.Single(Engine.OpenedUrls);
            Drag(387, 534, 387, 534);
            Assert.Equal("market://cat", Engine.OpenedUrls.Last());
            Assert.Contains("Design OtherGameTap:Cat", GA.Events);
        }
    }

    static void Click(float x, float y) { Drag(x, y, x, y); }

    [Fact]
    public void PanelShowsFadesScrollsOpensGamesAndClosesOnOutsideTouch()
    {
        var games = new StringBuilder();
        for (int n = 1; n <= 12; n++)
            games.Append("<game title=\"Game " + n + "\" img=\"icons/cat.png\" uid=\"g" + n + "\"" + (n == 4 ? " status=\"soon\"" : "") + "><url>market://g" + n + "</url></game>");
        Directory.CreateDirectory(CacheDir);
        // The server serves version 1, so loading counts as a version change and later opens the
        // panel by itself.
        File.WriteAllText(Path.Combine(CacheDir, "games.xml"), Catalogue(0, "")); // an older catalogue version is cached
        using (var server = new CatalogueServer(Catalogue(1, games.ToString())))
        using (var events = new Events2())
        {
            Engine.SetLayerName(8, "Gui 2D");
            TouchRig();
            var button = Scene<ButtonShowOtherGames2>();
            button.gameObject.AddComponent<BoxCollider>().size = new Vector3(100, 100, 1);
            Provider2(server.Url);

            // The NGUI panel, at x = 5000 under its own camera: 1 unit = 1 pixel, screen (512, 384) = world (5000, 0).
            var root = new GameObject("Other Games Panel");
            // The root stays inactive until its fields are assigned, so its components' Awake and
            // OnEnable run with the references in place.
            root.SetActive(false);
            root.transform.position = new Vector3(5000, 0, 0);
            Func<GameObject, string, Type[], GameObject> gui = (parent, name, types) =>
            {
                var go = new GameObject(name, types) { layer = 8 };
                go.transform.parent = parent == null ? null : parent.transform;
                go.transform.localPosition = Vector3.zero;
                return go;
            };
            var cam = gui(null, "Gui Camera", new[] { typeof(UICamera) }).GetComponent<Camera>();
            cam.transform.position = new Vector3(5000, 0, -10);
            cam.orthographic = true;
            cam.orthographicSize = 384;
            // Only layer 8 is drawn and hit by this camera, which is why every panel object is put
            // on that layer.
            cam.cullingMask = 1 << 8;
            var panel = root.AddComponent<OtherGamesPanel2>();
            root.layer = 8;
            panel.Panel = root.AddComponent<UIPanel>();
            panel.WorkCamera = cam;
            panel.Background = gui(root, "Background", new[] { typeof(BoxCollider) });
            panel.Background.GetComponent<BoxCollider>().size = new Vector3(900, 500, 1);
            panel.Background.transform.localPosition = new Vector3(0, 0, 5);
            panel.FadeHelper = gui(root, "Fade", new[] { typeof(UISprite), typeof(FadeUiHelper) }).GetComponent<FadeUiHelper>();
            var scroll = gui(root, "Scroll", new[] { typeof(UIOtherGamesPanel) }).GetComponent<UIOtherGamesPanel>();
            scroll.transform.localPosition = new Vector3(-400, 0, 0);
            scroll.Scrollbar = gui(root, "Scrollbar", new[] { typeof(UIScrollBar) }).GetComponent<UIScrollBar>();
            panel.GameIconsRoot = gui(scroll.gameObject, "Icons", new Type[0]).transform;
            panel.DefaultIconTexture = new Texture2D(16, 16);
            var proto = gui(root, "Icon", new[] { typeof(OtherGameIcon2), typeof(UIOtherGameIcon), typeof(BoxCollider) });
            proto.GetComponent<BoxCollider>().size = new Vector3(150, 150, 1);
            // The prototype's collider starts disabled; icons get theirs enabled only while the
            // panel is open.
            proto.GetComponent<BoxCollider>().enabled = false;
            proto.transform.localPosition = new Vector3(0, 100, 0);
            proto.GetComponent<UIOtherGameIcon>().IsEnabled = true;
            var protoIcon = proto.GetComponent<OtherGameIcon2>();
            protoIcon.SpriteStatus = gui(proto, "Status", new[] { typeof(UISprite) }).GetComponent<UISprite>();
            protoIcon.LabelText = gui(proto, "Label", new[] { typeof(UILabel) }).GetComponent<UILabel>();
            protoIcon.TextureIcon = gui(proto, "Texture", new[] { typeof(UITexture) }).GetComponent<UITexture>();
            protoIcon.StatusMarkers = new List<OtherGameIcon2.StatusMarker>
            {
                new OtherGameIcon2.StatusMarker { Status = OtherGamesDataProvider2.GameStatus.Soon, SpriteName = "soon", IconColor = Color.gray }
            };
            panel.OtherGameIconPrefab = proto;
            root.SetActive(true);

            RunUntil(() => events.Log.Contains("finish"));
            var icons = panel.GameIconsRoot.GetComponentsInChildren<OtherGameIcon2>();
            Assert.Equal(12, icons.Length);
            Assert.Equal(new[] { "Game 1", "market://g1", "Game 1" }, new[] { icons[0].Title, icons[0].AppUrl, icons[0].LabelText.text });
            Assert.Equal(64, icons[0].TextureIcon.mainTexture.width);
            // Icons are 170 units apart in rows of six, so the twelfth icon sits in column 5 of
            // the lower row at y = -60.
            Assert.Equal(new Vector3(170 * 5, -60), icons[11].transform.localPosition);
            Assert.True(icons[3].SpriteStatus.gameObject.activeSelf && !icons[0].SpriteStatus.gameObject.activeSelf);
            var texture = new Texture2D(32, 32);
            // An icon event for uid g5 replaces the texture of the fifth icon, even after loading
            // has finished.
            GEvents.ActionEvent<OtherGamesEvents2.GameIconLoaded>.Call(new OtherGamesEvents2.GameIconLoaded { Uid = "g5", TextureIcon = texture });
            Assert.Same(texture, icons[4].TextureIcon.mainTexture);
            Func<bool> iconsEnabled = () => icons.All(i => i.collider.enabled);
            Assert.False(panel.IsOpened || iconsEnabled());

            Engine.Run(2.9f); // the new catalogue version opens the panel once, 3 s after the data
            Assert.False(panel.IsOpened);
            Engine.Run(0.7f);
            Assert.True(panel.IsOpened && iconsEnabled());
            Assert.Equal(1f, panel.Panel.alpha);
            Assert.Contains("Design OtherGamesPanelOpened", GA.Events);

            // The 900-wide background spans screen x 62 to 962, so x = 1000 is outside it.
            Click(1000, 750); // outside the background
            Engine.Run(0.5f);
            Assert.False(panel.IsOpened || iconsEnabled() || panel.FadeHelper.gameObject.activeSelf);
            Assert.Equal(0f, panel.Panel.alpha);

            Click(512, 384); // the button, on the main camera
            Assert.False(panel.IsOpened);
            Engine.Run(0.1f);
            Assert.True(panel.IsOpened);
            Engine.Run(0.5f);

            Mouse(new Vector3(112, 484), true); // drag Game 1 to the left by 150
            for (int k = 1; k <= 3; k++) Mouse(new Vector3(112 - 50 * k, 484), true);
            // The contents follow the pointer: -400 moved left by 150 is -550.
            Assert.Equal(-550f, scroll.transform.localPosition.x);
            Input.SetMouseButton(0, false);
            Engine.Run(0.6f);
            // Panel local x equals screen x minus 512, so at -740 the icons start at screen 252: x
            // = 112 hits column 2 (Game 3) and x = 282 column 3 (Game 4).
            Assert.Equal(-740f, scroll.transform.localPosition.x, 2); // inertia, snapped to the last page
            panel.ScrollPrev();
            Engine.Run(1.5f);
            Assert.Equal(-400f, scroll.transform.localPosition.x, 2);
            panel.ScrollNext();
            Engine.Run(1.5f);
            Assert.Equal(-740f, scroll.transform.localPosition.x, 2);

            Click(282, 484); // Game 4 is Soon
            Assert.Empty(Engine.OpenedUrls);
            Click(112, 484);
            Assert.Equal(new[] { "market://g3" }, Engine.OpenedUrls);
            Assert.Contains("Design OtherGameTap:Game 3", GA.Events);

            Click(1000, 750);
            // Processing the same catalogue version again neither reopens the panel nor duplicates
            // its icons.
            Singleton<OtherGamesDataProvider2>.Instance.Process();
            Engine.Run(3.5f);
            Assert.False(panel.IsOpened);
            Assert.Equal(12, panel.TotalIcons);
        }
    }

    [Fact]
    public void ScreenHelpersFitTheUiAndAnnounceTheScene()
    {
        var root = Make<UIRoot>();
        Screen.height = 1536;
        Scene<ApplyUIRootHeight>(null, a => a.HeightSettigns = new List<ApplyUIRootHeight.HeightEntry>
        {
            new ApplyUIRootHeight.HeightEntry { ScreenHeight = 768, UIManualHeight = 900 },
            new ApplyUIRootHeight.HeightEntry { ScreenHeight = 1536, UIManualHeight = 1000 },
        });
        // The entry whose ScreenHeight matches the 1536-pixel screen supplies the manual height of
        // 1000.
        Assert.Equal(1000, root.manualHeight);

        Screen.height = 768;
        MainCamera();
        var viewport = Scene<UIViewport>(null, v =>
        {
            v.topLeft = new GameObject("Top Left").transform;
            v.topLeft.position = new Vector3(-256, 192);
            v.bottomRight = new GameObject("Bottom Right").transform;
            v.bottomRight.position = new Vector3(256, -192);
        });
        int announced = 0;
        Watch<OtherGamesNotification.StartOtherGamesScene>(e => announced++);
        Make<OtherGamesNotification>();
        Engine.Step(0.02f);
        // With the main camera's screen mapping, the corners span screen x 256 to 768 and y 192 to
        // 576, a quarter inset from each edge.
        Assert.Equal(new Rect(0.25f, 0.25f, 0.5f, 0.5f), viewport.camera.rect);
        Assert.Equal(0.5f, viewport.camera.orthographicSize);
        // The notification announces the scene once, on the first frame.
        Assert.Equal(1, announced);
    }
}
