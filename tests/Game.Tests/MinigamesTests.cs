/*
 * Runs the minigame components end to end by building small scenes in code, driving them with
 * simulated presses, drags and taps, and advancing the engine clock before checking events,
 * positions, colours and sounds. Static helpers build the recurring pieces: chain links, collider
 * children, collectable groups and hidden objects. Icons and Sounds return lists that fill as
 * their watched events arrive, so each must be taken before the actions it records. Each test
 * follows one game from set-up through wrong moves to completion, and later assertions depend on
 * the state that earlier drags and clock runs leave behind.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MinigamesTests : EngineTest
{
    /// <summary>
    /// Returns a list that grows with each TellerIcon.IconAction raised from now on; icons raised
    /// before the call are not captured.
    /// </summary>
    List<TellerIcon.IconActionType> Icons()
    {
        var got = new List<TellerIcon.IconActionType>();
        Watch<TellerIcon.IconAction>(e => got.Add(e.Action));
        return got;
    }

    // The scene's sound manager with its named channels; returns the names of the clips started.
    List<string> Sounds(params string[] channels)
    {
        Channels(channels);
        var got = new List<string>();
        // Stores the clip's own name, which the tests compare against the names given to Clip when
        // the sounds were assigned.
        Watch<SoundCalls.BeforeSoundStarted>(e => got.Add(e.Source.clip.name));
        return got;
    }

    // Drags with the mouse device; `during` runs while the touch is held over `to`.
    static void Drag(Vector3 from, Vector3 to, Action during = null)
    {
        // Three held presses (start, midpoint, end) before the release; e.g. from (-300,100) to
        // (300,0) passes through (0,50).
        Press(from, true);
        Press((from + to) / 2, true);
        Press(to, true);
        // Runs after the touch reaches `to` but before the release, so checks made here see the
        // dragged state before any drop logic.
        if (during != null) during();
        Press(to, false);
    }

    [Fact]
    public void PaintHintsColoursAreasByDragAndEndsWhenAllAreColoured()
    {
        TouchRig();
        Scene("Progress", typeof(ProgressTextHelper));
        var game = Scene<CPaintGame>("Paint");
        // With a one-second hint, the areas show their colours at 0.5 s and are back to white by
        // 1.5 s, as the assertions below check.
        game.ShowHintTime = 1;
        game.ColorMaterial = new Material(Shader.Find("Unlit/Transparent"));
        // Indices 1 and 2 here match the ColorIndex values given to the sources and areas, which
        // is how a colour is tied to its area.
        game.Colors.Add(new CPaintGame.ColorEntry { Index = 1, Color = Color.red });
        game.Colors.Add(new CPaintGame.ColorEntry { Index = 2, Color = Color.blue });
        Func<int, float, PaintColorSource> source = (index, y) => Scene<PaintColorSource>("source", s =>
        {
            s.transform.position = new Vector3(-300, y, 0);
            s.ColorIndex = index;
        });
        var red = source(1, 100);
        var blue = source(2, -100);
        var areaA = Put<PaintColorDestination>("area A", 100, 0, 0, 100);
        areaA.ColorIndex = 1;
        var areaB = Put<PaintColorDestination>("area B", 300, 0, 0, 100);
        areaB.ColorIndex = 2;
        var spriteA = areaA.gameObject.AddComponent<exSprite>();
        var spriteB = areaB.gameObject.AddComponent<exSprite>();
        // The total of 2 matches the two paint areas.
        ProgressTextHelper.InitializeProgress.Call(2);
        var icons = Icons();

        // Starts the game, which first plays the colour hint.
        Page.StartTellerIsDone.Call();
        Engine.Run(0.5f);
        Assert.Equal(Color.red, spriteA.color);
        Assert.Equal(Color.blue, spriteB.color);
        Engine.Run(1f);
        Assert.Equal(Color.white, spriteA.color);
        Assert.True(game.OnHintDone.IsRaised);

        PaintDragableColor circle = null;
        // Red dropped on area B, whose index is 2, is a wrong move. While the touch is held, a
        // dragged circle exists, carries index 1, has a red texture and follows the touch to x
        // 300.
        Drag(red.transform.position, areaB.transform.position, () =>
        {
            circle = (PaintDragableColor)UnityEngine.Object.FindObjectOfType(typeof(PaintDragableColor));
            Assert.True(circle.gameObject.activeSelf);
            Assert.Equal(1, circle.ColorIndex);
            Assert.Equal(Color.red, ((Texture2D)circle.renderer.sharedMaterial.mainTexture).GetPixel(64, 64));
            Assert.Equal(300f, circle.transform.position.x, 1);
        });
        Assert.True(game.OnTakeColor.IsRaised);
        Assert.True(game.OnPutColorWrong.IsRaised);
        // A wrong drop briefly paints the area in the dragged colour; after about two more seconds
        // it reverts to white and the circle is hidden.
        Engine.Run(0.3f);
        Assert.Equal(Color.red, spriteB.color);
        Engine.Run(2f);
        Assert.Equal(Color.white, spriteB.color);
        Assert.False(circle.gameObject.activeSelf);

        // Releasing over empty space counts as dropping the colour, not as a wrong put.
        Drag(red.transform.position, new Vector3(0, 300, 0));
        Assert.True(game.OnDropColor.IsRaised);
        Drag(red.transform.position, areaA.transform.position);
        Assert.True(game.OnPutColorRight.IsRaised);
        Engine.Run(0.3f);
        Assert.Equal(Color.red, spriteA.color);
        // A correctly painted area turns off its collider, so it cannot take another colour.
        Assert.False(areaA.collider.enabled);
        Drag(blue.transform.position, areaB.transform.position);
        // OnDone is not raised on the last right drop but only after a delay shorter than 0.6 s.
        Assert.False(game.OnDone.IsRaised);
        Engine.Run(0.6f);
        Assert.True(game.OnDone.IsRaised);
        // One icon per put, in order: wrong on B, then right on A and B; the drop over empty space
        // adds none.
        Assert.Equal(new[] { TellerIcon.IconActionType.Wrong, TellerIcon.IconActionType.Good, TellerIcon.IconActionType.Good }, icons);
    }

    [Fact]
    public void PuzzleShufflesCellsSwapsThemByDragAndFadesWhenSolved()
    {
        TouchRig();
        var sounds = Sounds("Default");
        int initialized = 0, done = 0;
        Watch<CPuzzleGame.PuzzleInitialized>(e => initialized++);
        Watch<CPuzzleGame.PuzzleDone>(e => done++);
        var picture = new GameObject("picture", typeof(MeshRenderer));
        var game = Scene<CPuzzleGame>("Puzzle", g =>
        {
            g.HideObjects = new GameObject[0];
            g.CellMaterial = new Material(Shader.Find("Unlit/Texture"));
            // A 2×2 grid of 100-unit cells, which gives the 200×200 texture checked below.
            g.CellWidth = g.CellHeight = 100;
            g.CellsXCount = g.CellsYCount = 2;
            g.FadeoutTime = 0.2f;
            g.CellPickedSound = Clip("picked");
            g.CellSwappedSound = Clip("swapped");
            g.PuzzleDoneSound = Clip("done");
        });
        // One step is enough for the puzzle to initialise and create its cells.
        Engine.Step(0.02f);

        Assert.Equal(1, initialized);
        var cells = (PuzzleCell[])UnityEngine.Object.FindObjectsOfType(typeof(PuzzleCell));
        Assert.Equal(4, cells.Length);
        var texture = (Texture2D)cells[0].renderer.material.mainTexture;
        Assert.Equal(200, texture.width);
        Assert.Equal(200, texture.height);
        // Cell 1-1 shares the single puzzle texture and samples its quarter starting at UV
        // (0.5,0.5) with half-size scale.
        var last = Array.Find(cells, c => c.name == "Cell 1-1").renderer.material;
        Assert.Same(texture, last.mainTexture);
        Assert.Equal(new Vector2(0.5f, 0.5f), last.GetTextureOffset("_MainTex"));
        Assert.Equal(new Vector2(0.5f, 0.5f), last.GetTextureScale("_MainTex"));
        // Home slot from the name "Cell x-y": the characters at positions 5 and 7 are x and y, and
        // home = x + 2y; e.g. "Cell 1-0" gives 1, "Cell 0-1" gives 2, "Cell 1-1" gives 3.
        Func<PuzzleCell, int> home = c => int.Parse(c.name.Substring(5, 1)) + 2 * int.Parse(c.name.Substring(7, 1));
        // The shuffle must leave at least one cell out of its home slot, or the loop below would
        // test nothing.
        Assert.Contains(cells, c => home(c) != c.CellIndex);

        // Each move sends one misplaced cell home, so four moves cover all four cells; the loop
        // stops early once none is misplaced.
        for (int moves = 0; moves < 4; moves++)
        {
            PuzzleCell wrong = Array.Find(cells, c => home(c) != c.CellIndex);
            if (wrong == null) break;
            // Finds the cell now holding the misplaced cell's home slot; dropping onto it swaps
            // the two.
            PuzzleCell there = Array.Find(cells, c => c.CellIndex == home(wrong));
            Vector3 target = there.transform.position;
            Drag(wrong.transform.position, target);
            // Gives the swap animation time to finish before the position is checked.
            Engine.Run(0.6f);
            Assert.True(Vector3.Distance(target, wrong.transform.position) < 1);
            Assert.Equal(home(wrong), wrong.CellIndex);
        }
        // Completion is reported only after the fade-out time has passed, not on the final swap
        // itself.
        Assert.Equal(0, done);
        Engine.Run(0.3f);
        Assert.Equal(1, done);
        Assert.True(game.OnPuzzleDone.IsRaised);
        Assert.True(game.OnCellSwapped.IsRaised);
        Assert.All(cells, c => Assert.Equal(0f, c.renderer.material.color.a));
        Assert.Contains("picked", sounds);
        Assert.Contains("swapped", sounds);
        // The done sound is expected to be the last clip started.
        Assert.Equal("done", sounds[sounds.Count - 1]);
    }

    /// <summary>
    /// A chain item of size 60 with a parent connector 30 units above its centre and a child
    /// connector 30 units below; the uid defaults to empty.
    /// </summary>
    static CChainItem Link(string name, Vector3 at, int index, string uid = "")
    {
        return Put<CChainItem>(name, at.x, at.y, at.z, 60, item =>
        {
            item.ChainIndex = index;
            item.ItemUid = uid;
            item.ConnectorParent = new GameObject("top").AddComponent<CChainConnector>();
            item.ConnectorParent.transform.parent = item.transform;
            item.ConnectorParent.transform.localPosition = new Vector3(0, 30, 0);
            item.ConnectorChild = new GameObject("bottom").AddComponent<CChainConnector>();
            item.ConnectorChild.transform.parent = item.transform;
            item.ConnectorChild.transform.localPosition = new Vector3(0, -30, 0);
        });
    }

    [Fact]
    public void MemoChainAttachesAllowedItemsReportsOrderAndCompletes()
    {
        TouchRig();
        var observer = Scene<CChainObserver>("Observer");
        var root = Link("root", new Vector3(0, 100, 0), 0);
        // The root is fixed and requires a chain of three: the root plus items indexed 1 and 2.
        root.IsRoot = root.IsFixed = true;
        root.RequiredChainLength = 3;
        // The root's lower connector accepts anything except the filtered entries, so only the
        // item with uid "stone" is refused.
        root.ConnectorChild.FilterMode = CChainConnector.FilterModeType.AnyNotInFilter;
        root.ConnectorChild.Filter.Add(new CChainConnector.FilterEntry { EntryType = CChainConnector.FilterEntryType.Item, ItemUid = "stone" });
        var a = Link("a", new Vector3(-300, -200, 0), 1);
        var b = Link("b", new Vector3(0, -200, 0), 2);
        var stone = Link("stone", new Vector3(300, -200, 0), 1, "stone");
        // Lets the items find the scene's chain observer.
        Engine.Step(0.02f);
        Assert.Same(observer, a.ChainObserver);

        // The filtered stone is refused and returns to where it started.
        Drag(stone.transform.position, root.transform.position);
        Engine.Run(0.6f);
        Assert.Null(root.Child);
        Assert.Equal(new Vector3(300, -200, 0), stone.transform.position);

        // b has index 2 but is attached directly under the root. It still connects, and the chain
        // reports a wrong change.
        Drag(b.transform.position, root.transform.position);
        Engine.Run(0.2f);
        Assert.Same(b, root.Child);
        // The root's lower connector is at 100 - 30 = 70, and b's upper connector is 30 above its
        // centre, so b sits at y 70 - 30 = 40.
        Assert.Equal(new Vector2(0, 40), (Vector2)b.transform.position);
        Assert.True(observer.OnChainChangetWrong.IsRaised);
        Assert.True(root.OnInvalidChildConnected.IsRaised);
        Assert.True(b.OnConectedAsChild.IsRaised);

        // Dragging a wrongly attached item away detaches it and sends it back to its start
        // position.
        Drag(b.transform.position, new Vector3(400, 300, 0));
        Engine.Run(0.6f);
        Assert.Null(root.Child);
        Assert.True(observer.OnInvalidChildDisconnected.IsRaised);
        Assert.Equal(new Vector3(0, -200, 0), b.transform.position);

        // a goes under the root at y 40, and b goes under a. a's lower connector is at 10, so b
        // sits at 10 - 30 = -20, and the chain reaches the required length of 3.
        Drag(a.transform.position, root.transform.position);
        Engine.Run(0.2f);
        Drag(b.transform.position, a.transform.position);
        Engine.Run(0.2f);
        Assert.Same(b, a.Child);
        Assert.True(observer.OnChainChangedGood.IsRaised);
        Assert.True(root.OnChainComplete.IsRaised);
        Assert.Equal(new Vector2(0, -20), (Vector2)b.transform.position);
    }

    /// <summary>
    /// The position is set after parenting, so it is a world position; the collider is size × size
    /// × 1.
    /// </summary>
    static GameObject Child(GameObject parent, string name, Vector3 at, float size = 40)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.position = at;
        go.AddComponent<BoxCollider>().size = new Vector3(size, size, 1);
        return go;
    }

    /// <summary>
    /// Makes one collider child per position; the constructor is expected to turn each child into a
    /// collectable item.
    /// </summary>
    static CollectItemAutoConstructor Group(string name, string itemName, bool bad, params Vector3[] at)
    {
        return Scene<CollectItemAutoConstructor>(name, auto =>
        {
            for (int i = 0; i < at.Length; i++) Child(auto.gameObject, name + i, at[i]);
            auto.ItemUID = itemName;
            auto.BadItems = bad;
            auto.TouchClip = Clip("touch");
            auto.ReturnClip = Clip("back");
        });
    }

    [Fact]
    public void CollectorTakesItemsByUidRejectsOthersAndLetsThemOutAgain()
    {
        TouchRig();
        var sounds = Sounds("Default");
        // Maps the name "apple" to uid "u-apple". The constructor's items are expected to carry
        // the uid, not the name, as checked below.
        var names = Make<ItemsClass>();
        names.Items = new List<ItemsClass.ItemClass> { new ItemsClass.ItemClass { Uid = "u-apple", Name = "apple" } };
        var basket = Put<CItemsCollector>("basket", 300, 0, 10, 300);
        basket.Items.Add(new CItemsCollector.ItemDesc { ItemUid = "u-apple" });
        basket.Items.Add(new CItemsCollector.ItemDesc { ItemUid = "u-pear" });
        var apples = Group("apple", "apple", false, new Vector3(-300, 100, 0), new Vector3(-200, 100, 0)).GetComponentsInChildren<CCollectedItem>();
        // An empty uid together with BadItems marks this group's item as one every collector
        // rejects.
        var stone = Group("stone", "", true, new Vector3(-300, -100, 0)).GetComponentInChildren<CCollectedItem>();
        var pear = Put<CCollectedItem>("pear", -300, -250, 0, 40);
        pear.AllowDrag = pear.AllowUnCollect = true;
        pear.ItemUid = "u-pear";
        Assert.Equal(2, apples.Length);
        Assert.Equal("u-apple", apples[0].ItemUid);

        // A rejected item plays the touch clip, then the return clip, and after 0.8 s it is back
        // at its start.
        Drag(stone.transform.position, new Vector3(300, 0, 0));
        Assert.True(basket.OnWrongItem.IsRaised);
        Assert.True(stone.OnRejected.IsRaised);
        Assert.Equal(new[] { "touch", "back" }, sounds);
        Engine.Run(0.8f);
        Assert.Equal(new Vector3(-300, -100, 0), stone.transform.position);
        Assert.True(stone.OnReturnEnd.IsRaised);

        // Dropped outside the basket, the apple returns to its start.
        Drag(apples[0].transform.position, new Vector3(0, 300, 0));
        Engine.Run(0.8f);
        Assert.Equal(new Vector3(-300, 100, 0), apples[0].transform.position);
        // Collecting one apple raises the basket-wide event, but the apple entry's own event waits
        // until both apples are in.
        Drag(apples[0].transform.position, new Vector3(250, 50, 0));
        Assert.True(apples[0].IsCollected);
        Assert.True(basket.OnAnyCollected.IsRaised);
        Assert.False(basket.Items[0].OnCollected.IsRaised);
        Drag(apples[1].transform.position, new Vector3(350, 50, 0));
        Assert.True(basket.Items[0].OnCollected.IsRaised);
        Assert.False(basket.OnAllCollected.IsRaised);
        // The pear completes the last entry, so OnAllCollected fires.
        Drag(pear.transform.position, new Vector3(300, -80, 0));
        Assert.True(pear.OnCollected.IsRaised);
        Assert.True(basket.OnAllCollected.IsRaised);

        // Only the pear has AllowUnCollect set here. It leaves the basket and returns to its
        // start, while the remaining apples keep OnAllUnCollected from firing.
        Drag(pear.transform.position, new Vector3(0, -300, 0));
        Engine.Run(0.8f);
        Assert.False(pear.IsCollected);
        Assert.True(pear.OnUnCollected.IsRaised);
        Assert.True(basket.OnAnyUnCollected.IsRaised);
        Assert.False(basket.OnAllUnCollected.IsRaised);
        Assert.Equal(new Vector3(-300, -250, 0), pear.transform.position);
        // The apple stays collected and stays where it was dropped instead of leaving.
        Drag(apples[0].transform.position, new Vector3(0, -300, 0));
        Assert.True(apples[0].IsCollected);
        Assert.True(Vector3.Distance(new Vector3(250, 50, 0), apples[0].transform.position) < 0.01f);
    }

    [Fact]
    public void PegsPinItemsByClassAndLetThemOff()
    {
        TouchRig();
        var go = new GameObject("board");
        // The board stays inactive while the pegs are built, so the collector added below starts
        // up only after they exist.
        go.SetActive(false);
        var pegs = new[] { Child(go, "peg1", new Vector3(200, 100, 0), 80), Child(go, "peg2", new Vector3(200, -100, 0), 80) };
        foreach (var peg in pegs)
        {
            var p = peg.AddComponent<CItemsPeg>();
            p.DefaultPeg = new GameObject("pin").transform;
            p.DefaultPeg.parent = peg.transform;
            // The pin point is one unit in front of the peg's centre; a pinned item snaps to its x
            // and y.
            p.DefaultPeg.localPosition = new Vector3(0, 0, -1);
            p.ItemClasses.Add(new CItemsPeg.ItemClassEntry { ItemUid = "u-flag" });
            // Rags are accepted on these pegs but count as bad pins.
            p.ItemClasses.Add(new CItemsPeg.ItemClassEntry { ItemUid = "u-rag", IsGood = false });
        }
        var board = go.AddComponent<CPegCollector>();
        go.SetActive(true);
        Func<string, string, float, CPinnedItem> item = (name, uid, y) =>
        {
            var i = Put<CPinnedItem>(name, -300, y, 0, 40);
            i.ItemUid = uid;
            return i;
        };
        var flag1 = item("flag1", "u-flag", 100);
        var flag2 = item("flag2", "u-flag", 0);
        var rag = item("rag", "u-rag", -100);
        var sock = item("sock", "u-sock", -200);

        // The sock matches no peg class, so it returns and every peg stays free.
        Drag(sock.transform.position, pegs[0].transform.position);
        Engine.Run(0.6f);
        Assert.Equal(new Vector3(-300, -200, 0), sock.transform.position);
        Assert.Equal(CPegCollector.PegsState.AllFree, board.GetPegsState());

        Drag(rag.transform.position, pegs[0].transform.position);
        Engine.Run(0.3f);
        Assert.Equal(new Vector2(200, 100), (Vector2)rag.transform.position);
        Assert.True(rag.OnPinned.IsRaised);
        Assert.True(board.OnBadPinned.IsRaised);
        // With both pegs taken, all are pinned, but the rag keeps the state from being all good.
        Drag(flag1.transform.position, pegs[1].transform.position);
        Engine.Run(0.3f);
        Assert.True(board.OnGoodPinned.IsRaised);
        Assert.True(board.OnAllPinned.IsRaised);
        Assert.False(board.OnAllPinnedGood.IsRaised);

        // Dragging a pinned item off unpins it and sends it back to its start.
        Drag(rag.transform.position, new Vector3(0, 300, 0));
        Engine.Run(0.6f);
        Assert.True(board.OnBadUnpinned.IsRaised);
        Assert.True(rag.OnUnpinned.IsRaised);
        Assert.Equal(new Vector3(-300, -100, 0), rag.transform.position);
        // Replacing the rag with a flag leaves both pegs holding good items.
        Drag(flag2.transform.position, pegs[0].transform.position);
        Engine.Run(0.3f);
        Assert.True(board.OnAllPinnedGood.IsRaised);
        Assert.Equal(CPegCollector.PegsState.AllPinnedGood, board.GetPegsState());
    }

    /// <summary>
    /// A separate sprite at the same spot serves as the copy that is revealed; the hidden object
    /// itself is 50 units in size.
    /// </summary>
    static HiddenObject Hidden(string name, Vector3 at)
    {
        var copy = new GameObject(name + " copy").AddComponent<exSprite>();
        copy.transform.position = at;
        return Put<HiddenObject>(name, at.x, at.y, 0, 50, h => h.HiddenCopy = copy.gameObject);
    }

    static int Processed()
    {
        // Reads the processed count from the progress helper through its function event.
        return GEvents.FuncEvent<ProgressTextHelper.GetProgressInfo, ProgressTextHelper.ProgressInfo>.Call().Processed;
    }

    [Fact]
    public void HiddenObjectsCountOnceShowCopiesSoundMissesAndFinish()
    {
        TouchRig();
        var sounds = Sounds("Default");
        var icons = Icons();
        int done = 0;
        Watch<Page.GameIsDone>(e => done++);
        Scene("Progress", typeof(ProgressTextHelper));
        var observer = Scene<HiddenObjectSceneObserver>("Observer");
        observer.ClickSound = Clip("miss");
        observer.ObjectClickSound = Clip("found");
        var cup = Hidden("cup", new Vector3(-200, 0, 0));
        var key = Hidden("key", new Vector3(200, 100, 0));
        ProgressTextHelper.InitializeProgress.Call(2);
        // After the first step each copy is hidden until its object is found.
        Engine.Step(0.02f);
        Assert.False(cup.HiddenCopy.activeSelf);

        // Finding the cup plays the found sound and fades its copy in to full opacity within 1.1
        // s.
        Tap(cup.transform.position);
        Engine.Run(1.1f);
        Assert.True(cup.HiddenCopy.activeSelf);
        Assert.Equal(1f, cup.HiddenCopy.GetComponent<exSprite>().color.a);
        Assert.Equal(new[] { "found" }, sounds);
        // A second tap on a found object adds no sound and no progress; a tap on empty space plays
        // the miss sound.
        Tap(cup.transform.position);
        Tap(new Vector3(0, -300, 0));
        Assert.Equal(new[] { "found", "miss" }, sounds);
        Assert.Equal(1, Processed());
        Assert.Equal(0, done);

        // The second find completes the two expected, and the game reports done after one step.
        Tap(key.transform.position);
        Engine.Step(0.02f);
        Assert.Equal(1, done);
        // One Good icon per find; the miss adds no icon.
        Assert.Equal(new[] { TellerIcon.IconActionType.Good, TellerIcon.IconActionType.Good }, icons);
    }

    [Fact]
    public void HiddenObjectsLeftOutForTheScreenAspectAreShownAndNotCounted()
    {
        TouchRig();
        int done = 0;
        Watch<Page.GameIsDone>(e => done++);
        Scene("Progress", typeof(ProgressTextHelper));
        var cup = Hidden("cup", new Vector3(-200, 0, 0));
        var key = Hidden("key", new Vector3(200, 100, 0));
        var observer = Scene<HiddenObjectSceneObserver>("Observer");
        // Each filter entry excludes objects for one screen aspect ratio; the assertions below
        // expect only the cup's entry to apply under this rig.
        observer.Filter.Add(new HiddenObjectSceneObserver.ExcludeFilter { ScreenAspectRatio = 4f / 3, Objects = new List<HiddenObject> { cup } });
        observer.Filter.Add(new HiddenObjectSceneObserver.ExcludeFilter { ScreenAspectRatio = 16f / 9, Objects = new List<HiddenObject> { key } });
        ProgressTextHelper.InitializeProgress.Call(2);
        Engine.Step(0.02f);
        // An excluded object is shown from the start, with its copy fully white, while the key's
        // copy stays hidden.
        Assert.True(cup.HiddenCopy.activeSelf);
        Assert.Equal(Color.white, cup.HiddenCopy.GetComponent<exSprite>().color);
        Assert.False(key.HiddenCopy.activeSelf);

        // Tapping an excluded object adds nothing to progress.
        Tap(cup.transform.position);
        Assert.Equal(0, Processed());
        // One find ends the game even though progress was set up for two, because the excluded cup
        // is taken out of the count.
        Tap(key.transform.position);
        Engine.Step(0.02f);
        Assert.Equal(1, done);
    }
}
