/*
 * Tests the in-app purchase flow and defines ShopTest, the base the other shop-side test classes
 * build on. MakeShopGame creates a PurchaseManager with one in-game product, game.unlock, and a
 * GameInfo that uses that code as its unlock product; the tests then drive GameInfo and
 * PurchaseManager and check the PurchaseLog lines, notifications, analytics strings and stored
 * game data. Application.platform or Application.isEditor must be set before MakeShopGame, since
 * the platform decides which purchase API the game gets. TestSetPurchaseOutcome is called before
 * the buy that should succeed, so a buy made before it fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Tornevio.Purchase;
using Tornevio.Purchase.Edittime;
using UnityEngine;
using Xunit;

// Shared by the purchase, shop, parental gate, ads and rating tests.
public abstract class ShopTest : EngineTest
{
    /// <summary>
    /// MakeCameras names this layer "Gui 2D"; Widget puts every widget on it, and the UI camera's
    /// culling mask selects only it.
    /// </summary>
    protected const int GuiLayer = 8;
    /// <summary>
    /// Widgets are placed around x 1000, far from the game objects near the origin, so the two
    /// cameras look at separate regions.
    /// </summary>
    protected static readonly Vector3 GuiOrigin = new Vector3(1000, 0, 0);

    // Records the purchase events.
    protected List<string> PurchaseLog()
    {
        // Lines are added as the watched events arrive, so the list reads back in event order;
        // e.g. a refused buy then a paid one gives started, failed, started, unlocked, paid.
        var lines = new List<string>();
        Watch<PurchaseWasStarted>(e => lines.Add("started " + e.Product));
        Watch<PurchaseWasFinished>(e => lines.Add((e.Success ? "paid " : "failed ") + e.Product));
        Watch<GameInfo.GameUnlocked>(e => lines.Add("unlocked"));
        return lines;
    }

    protected static GameInfo MakeShopGame()
    {
        var manager = Make<PurchaseManager>("Purchase Manager");
        manager.InGameProducts = new List<PurchaseManager.ProductEntry> { new PurchaseManager.ProductEntry { InGameCode = "game.unlock", Description = "Unlock all pages" } };
        // The unlock product code must equal the entry's InGameCode for price and description
        // lookups to find the entry.
        return Scene<GameInfo>("Game Info", g => g.GameUnlockProduct = "game.unlock");
    }

    // The game camera (main, touches through TouchController/PageInput) and NGUI's camera on the "Gui 2D" layer.
    protected static void MakeCameras()
    {
        Engine.SetLayerName(GuiLayer, "Gui 2D");
        TouchRig(5);
        Scene<UICamera>("UI Camera", u =>
        {
            var c = u.GetComponent<Camera>();
            c.orthographic = true;
            // 1 << 8 is 256, a mask with only the GUI layer's bit set.
            c.cullingMask = 1 << GuiLayer;
            // The camera sits 10 units back on z from GuiOrigin, facing the widgets placed at z 0
            // around that origin.
            c.transform.position = GuiOrigin + new Vector3(0, 0, -10);
        });
    }

    protected static GameObject Widget(string name, Transform parent, float x, float y, params Type[] components)
    {
        // The GameObject constructor adds each listed component type; the widget is then parented
        // and placed at an offset from GuiOrigin.
        var go = new GameObject(name, components);
        go.layer = GuiLayer;
        go.transform.parent = parent;
        go.transform.position = GuiOrigin + new Vector3(x, y, 0);
        return go;
    }

    // A mouse click at the object's place on the screen of the camera that sees its layer.
    protected static void Click(GameObject target)
    {
        // GUI-layer objects are projected through the UI camera and others through the main
        // camera, since the same world point falls on different pixels in each.
        var camera = target.layer == GuiLayer ? UICamera.FindCameraForLayer(GuiLayer).GetComponent<Camera>() : Camera.main;
        Vector3 at = camera.WorldToScreenPoint(target.transform.position);
        // A press then a release at the same pixel makes one click.
        Mouse(at, true);
        Mouse(at, false);
    }
}

public class PurchaseTests : ShopTest
{
    [Fact]
    public void EditorPurchaseFailsUnpaidThenUnlocksStoresAndRestores()
    {
        Application.isEditor = true;
        var info = MakeShopGame();
        var log = PurchaseLog();
        GA.Events.Clear();

        Product product = null;
        info.GetUnlockProductDescription(p => product = p);
        // In the editor the price reads 0.00 and the description comes from the product entry.
        Assert.Equal("0.00", product.FormattedPrice);
        Assert.Equal("Unlock all pages", product.Description);

        // This buy runs before TestSetPurchaseOutcome and fails, leaving the game locked and no
        // activity indicator visible.
        info.UnlockGame();
        Assert.False(info.GameIsUnlocked);
        Assert.False(UserNotifications.Instance.ActivityIsVisible);
        DevmodePurchase.TestSetPurchaseOutcome(true);
        info.UnlockGame();
        Assert.True(info.GameIsUnlocked);
        // "unlocked" comes before "paid", so for one buy GameUnlocked is raised before
        // PurchaseWasFinished.
        Assert.Equal(new[] { "started game.unlock", "failed game.unlock", "started game.unlock", "unlocked", "paid game.unlock" }, log);
        Assert.Contains("Design GameUnlockedAfterPurchase", GA.Events);
    }

    [Fact]
    public void RestoreWithNothingPaidNotifiesAndAPaidUnlockComesBackStored()
    {
        Application.isEditor = true;
        var info = MakeShopGame();
        GA.Events.Clear();
        // With nothing bought yet, restoring shows a notification and leaves the game locked.
        info.RestoreGameUnlock();
        Assert.Equal("Message: There is no products to restore [OK]", UserNotifications.Instance.LastNotification);
        Assert.False(info.GameIsUnlocked);

        DevmodePurchase.TestSetPurchaseOutcome(true);
        info.UnlockGame();
        info.ModifyGameData(d => d.LevelsUnlocked = false); // the unlock lost, as on a new device
        string[] restored = null;
        // RestoreTransactions hands back the restored codes; afterwards the data saved under
        // "game/common" must show the unlock again.
        PurchaseManager.Instance.RestoreTransactions(codes => restored = codes);
        Assert.Equal(new[] { "game.unlock" }, restored);
        Assert.Contains("Design GameUnlockedAfterRestore", GA.Events);
        Assert.True(GameDataStorage.Instance.Restore<GameInfo.GamePersistentData>("game/common", out var stored) && stored.LevelsUnlocked);
    }

    static GameInfo LaunchOnAndroid()
    {
        // The platform is set before MakeShopGame so the manager gets the Android purchase API.
        Application.platform = RuntimePlatform.Android;
        var prefab = new GameObject("Android Purchase");
        prefab.SetActive(false);
        // The platform entry maps game.unlock to the store code that the catalogue lookup returns
        // below.
        prefab.AddComponent<AndroidIABPurchase>().PlatformProducts = new List<PurchaseManager.PlatformProductEntry>
            { new PurchaseManager.PlatformProductEntry { InGameCode = "game.unlock", PlatformCode = "com.book.unlock" } };
        // The prefab is registered while inactive and only activated after registration.
        Resources.Register("Android Purchase", prefab);
        prefab.SetActive(true);
        return MakeShopGame();
    }

    // One test only builds the Google Play API: its SDK events are static and it never leaves them.
    [Fact]
    public void GooglePlayLoadsCatalogBuysForcesOwnedAndConsumes()
    {
        // Console output is captured to read the consume command's report; finally restores the
        // original writer even if an assertion fails.
        var console = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(console);
        try
        {
            var info = LaunchOnAndroid();
            var log = PurchaseLog();
            GA.Events.Clear();
            EtceteraAndroid.Calls.Clear();
            Product product = null;
            info.GetUnlockProductDescription(p => product = p);
            // Engine time is run before the product is checked, since the catalogue result reaches
            // the callback through the game loop.
            Engine.Run(0.1f);
            Assert.IsType<AndroidIABPurchase.IABProduct>(product);
            Assert.Equal("com.book.unlock $0.99", product.PlatformCode + " " + product.FormattedPrice);

            info.UnlockGame();
            Engine.Run(0.1f);
            Assert.False(info.GameIsUnlocked);
            GoogleIAB.TestSetPurchaseOutcome(true);
            info.UnlockGame();
            Engine.Run(0.1f);
            Assert.True(info.GameIsUnlocked);
            Assert.Equal(new[] { "started game.unlock", "failed game.unlock", "started game.unlock", "unlocked", "paid game.unlock" }, log);
            // The $0.99 price is reported to analytics as USD 99, the amount in hundredths.
            Assert.Contains("Business Purchased USD 99", GA.Events);
            Assert.Contains("Design ProductWasPurchased:product:com.book.unlock", GA.Events);
            // The last Android-side call hides the progress dialog, so no dialog stays up after
            // the buy.
            Assert.Equal("hideProgressDialog", EtceteraAndroid.Calls[EtceteraAndroid.Calls.Count - 1]);

            // The next launch finds the purchase owned in the inventory and forces it.
            Engine.Reset();
            info = LaunchOnAndroid();
            // Clearing the stored unlock means the unlocked state checked below can come only from
            // the owned purchase.
            info.ModifyGameData(d => d.LevelsUnlocked = false);
            Engine.Run(0.1f);
            Assert.True(info.GameIsUnlocked);

            // Finds, by reflection, the static method tagged with the CUDLR command
            // "purchase.consume-unlock" and invokes it without arguments.
            Array.Find(typeof(AndroidIABPurchase).GetMethods(), m => m.GetCustomAttribute<CUDLR.CommandAttribute>()?.m_command == "purchase.consume-unlock").Invoke(null, null);
            Engine.Run(0.1f);
            Assert.Contains("Product (com.book.unlock) succesfully consumed", console.ToString());
        }
        finally
        {
            Console.SetOut(stdout);
        }
    }

    [Fact]
    public void ManagerPicksNoApiOffMobileAndStoreKitRefusesOffIos()
    {
        // With the platform set to iPhone the StoreKit API is created, and both its support query
        // and a purchase throw NotSupportedException.
        Application.platform = RuntimePlatform.IPhonePlayer;
        MakeShopGame();
        Assert.True(StoreKitPurchase.Exists);
        Assert.Throws<NotSupportedException>(() => PurchaseManager.Instance.PurchaseSupported);
        Assert.Throws<NotSupportedException>(() => PurchaseManager.Instance.PurchaseProduct("game.unlock"));
        Engine.Reset();
        var info = MakeShopGame();
        // After Engine.Reset the default platform gives no purchase API: purchase is unsupported
        // and a catalogue request throws InvalidOperationException.
        Assert.False(PurchaseManager.Instance.PurchaseSupported);
        Assert.Throws<InvalidOperationException>(() => PurchaseManager.Instance.GetCatalog(c => { }));
        // new object() as Product is always null, since a plain object is not a Product; the
        // assertion therefore checks that the lookup hands back no product.
        Product product = new object() as Product;
        info.GetUnlockProductDescription(p => product = p);
        Assert.Null(product);
    }
}
