/*
 * Checks persistent storage and the async helpers against the temporary data folder.
 * GameDataStorage saves objects as JSON rows in an SQLite file named store1, and GameInfo keeps
 * its unlocked flag across an engine reset. The raw storage supports prefix listing, deletion and
 * transactions, codecs transform the stored bytes, and AESHelper round-trips. Async runs
 * enumerators on a worker thread, and coroutines can wait on the results. ReadRow opens the SQLite
 * file directly and read-only, so assertions see the bytes actually written rather than what the
 * storage API hands back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SQLite;
using Tornevio.Cryptography;
using Tornevio.Storage;
using Tornevio.Threading;
using UnityEngine;
using Xunit;

public class StorageTests : EngineTest
{
    /// <summary>
    /// Mixes a number, a string and a list so the JSON round trip covers each kind of field.
    /// </summary>
    public class Progress { public int Page; public string Name; public List<int> Stars = new List<int>(); }

    /// <summary>
    /// The property names match the default_storage columns, so the SQLite mapper fills each one by
    /// name from select *.
    /// </summary>
    class Row { public string path { get; set; } public long cached_size { get; set; } public string cached_md5 { get; set; } public byte[] data { get; set; } }

    /// <summary>
    /// SingleOrDefault gives null when no row has that path and throws if more than one does.
    /// </summary>
    Row ReadRow(string file, string path)
    {
        using (var db = new SQLiteConnection(file, SQLiteOpenFlags.ReadOnly, false))
            return db.Query<Row>("select * from default_storage where path = ?", path).SingleOrDefault();
    }

    [Fact]
    public void GameDataIsStoredAsJsonInTheSqliteFileAndRestored()
    {
        var storage = GameDataStorage.Instance;
        Assert.False(storage.DataExists("book/progress"));
        // Before anything is stored, Restore reports false for the path.
        Assert.False(storage.Restore("book/progress", out Progress none));

        storage.Store("book/progress", new Progress { Page = 4, Name = "Frost", Stars = { 1, 3 } }, true);

        Assert.True(storage.DataExists("book/progress"));
        Assert.True(storage.Restore("book/progress", out Progress back));
        Assert.Equal(4, back.Page);
        Assert.Equal("Frost", back.Name);
        Assert.Equal(new[] { 1, 3 }, back.Stars);

        // The storage file sits directly in the persistent data path that the base class points at
        // the temporary folder.
        string file = Path.Combine(DataPath, "store1");
        Assert.Equal(file, storage.StoragePath);
        var row = ReadRow(file, "book/progress");
        // The data column holds plain UTF-8 JSON with no codec applied, and the cached size and
        // lowercase hex MD5 columns are computed from those exact bytes.
        string json = Encoding.UTF8.GetString(row.data);
        Assert.Contains("\"Page\":4", json);
        Assert.Equal(row.data.Length, row.cached_size);
        Assert.Equal(Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(row.data)), row.cached_md5);
    }

    [Fact]
    public void UnlockedLevelsSurviveARestart()
    {
        Assert.False(GameInfo.Instance.GameIsUnlocked);
        GameInfo.Instance.ModifyGameData(d => d.LevelsUnlocked = true);
        Assert.True(GameInfo.Instance.GameIsUnlocked);

        // After the reset the data path is set again to the same folder, so the fresh singletons
        // reopen the same file and the flag has to come back from the stored game/common entry.
        Engine.Reset();
        Application.persistentDataPath = DataPath;

        Assert.True(GameDataStorage.Instance.DataExists("game/common"));
        bool unlocked = false;
        GameInfo.Instance.ReadGameData(d => { unlocked = d.LevelsUnlocked; });
        Assert.True(unlocked);
        Assert.True(GameInfo.Instance.GameIsUnlocked);
    }

    [Fact]
    public void DeletePrefixListingAndTransactionsCommitOrRollBack()
    {
        var storage = GameDataStorage.Instance.GetStorage();
        storage.WriteText("save/a", "1");
        storage.WriteText("save/b", "2");
        storage.WriteText("other/c", "3");
        // GetAllDataAtPath matches by path prefix, so other/c is left out; its order is not relied
        // on, hence the sort.
        Assert.Equal(new[] { "save/a", "save/b" }, storage.GetAllDataAtPath("save/").OrderBy(p => p));
        storage.Delete("save/a");
        Assert.False(storage.Exists("save/a"));
        // Reading a deleted path gives null rather than throwing.
        Assert.Null(storage.Read("save/a"));
        Assert.Equal(new[] { "save/b" }, storage.GetAllDataAtPath("save/"));

        var t = (ITransactionalDataStorage)storage;
        // Commit without an open transaction, and a second BeginTransaction inside one, both throw
        // InvalidOperationException, so transactions do not nest.
        Assert.Throws<InvalidOperationException>(() => t.Commit());
        t.BeginTransaction();
        Assert.Throws<InvalidOperationException>(() => t.BeginTransaction());
        storage.WriteText("save/b", "changed");
        storage.WriteText("save/d", "new");
        // Rollback undoes both the overwrite of save/b and the insert of save/d.
        t.Rollback();
        Assert.Equal("2", storage.ReadText("save/b"));
        Assert.False(storage.Exists("save/d"));

        t.BeginTransaction();
        storage.WriteText("save/d", "kept");
        t.Commit();
        // The committed row is read straight from the file after the connection is disposed.
        storage.Dispose();
        Assert.Equal("kept", Encoding.UTF8.GetString(ReadRow(Path.Combine(DataPath, "store1"), "save/d").data));
    }

    class XorCodec : IDataCodec
    {
        /// <summary>
        /// A fixed 16-byte key computed from a range, used both by the codec and by the test that
        /// rebuilds the expected stored bytes.
        /// </summary>
        public static readonly ArrayEncryption.CryptoKey Key = new ArrayEncryption.CryptoKey(Enumerable.Range(1, 16).Select(i => (byte)(i * 7)).ToArray());
        /// <summary>
        /// Both methods transform a clone, so the caller's array is left unchanged.
        /// </summary>
        public byte[] Code(byte[] bytes) { var c = (byte[])bytes.Clone(); c.EncryptInplace(Key); return c; }
        public byte[] Decode(byte[] bytes) { var c = (byte[])bytes.Clone(); c.DecryptInplace(Key); return c; }
    }

    class Reverse : IDataCodec
    {
        /// <summary>
        /// Reversing is its own inverse, so Code and Decode do the same thing.
        /// </summary>
        public byte[] Code(byte[] bytes) { return bytes.Reverse().ToArray(); }
        public byte[] Decode(byte[] bytes) { return bytes.Reverse().ToArray(); }
    }

    [Fact]
    public void CodecsEncodeStoredBytesAndAesAndXorRoundTrip()
    {
        string file = Path.Combine(DataPath, "coded");
        byte[] plain = Encoding.UTF8.GetBytes("a page of nineteen bytes");
        using (var storage = SqliteStorage.Create(file))
        {
            // Codecs are applied in list order on write, XorCodec then Reverse, so the stored
            // bytes checked below are the encrypted plain text reversed, while Read undoes both
            // and returns the plain bytes.
            storage.AddCodecs(new IDataCodec[] { new XorCodec(), new Reverse() });
            storage.Write("secret", plain);
            Assert.Equal(plain, storage.Read("secret"));
        }
        byte[] stored = ReadRow(file, "secret").data;
        byte[] expected = (byte[])plain.Clone();
        expected.EncryptInplace(XorCodec.Key);
        Assert.Equal(expected.Reverse(), stored);

        using (var aes = new AESHelper("000102030405060708090a0b0c0d0e0f101112131415161718191a1b1c1d1e1f", "f02a3420b386b215755195d283d9b80b"))
        {
            string b64 = aes.EncryptStringToBase64String("Snow queen");
            Assert.NotEqual("Snow queen", Encoding.UTF8.GetString(Convert.FromBase64String(b64)));
            Assert.Equal("Snow queen", aes.DecryptStringFromBase64String(b64));
            // A 16-byte input encrypts to exactly 16 bytes, and encrypting the same bytes again
            // gives the same Base64, so output depends only on the input and this helper.
            byte[] enc = aes.EncryptToBytes(Encoding.UTF8.GetBytes("sixteen bytes!!!"));
            Assert.Equal(16, enc.Length);
            Assert.Equal("sixteen bytes!!!", aes.DecryptStringFromBytes(enc));
            Assert.Equal(Convert.ToBase64String(enc), aes.EncryptToBase64String(Encoding.UTF8.GetBytes("sixteen bytes!!!")));
        }
    }

    /// <summary>
    /// Records the thread of each of three steps and yields Async.Continue between them; the last
    /// value yielded becomes the operation's result.
    /// </summary>
    static IEnumerator Steps(List<int> threads, int result)
    {
        for (int i = 0; i < 3; i++) { threads.Add(Thread.CurrentThread.ManagedThreadId); yield return Async.Continue; }
        yield return result;
    }

    /// <summary>
    /// Starts a child that returns 20 after 50 ms and suspends until it is done, then runs an
    /// operation built from Word with 21 and yields its string result, n=21, as its own.
    /// </summary>
    static IEnumerator Outer(Async async)
    {
        var child = async.RunFunc(() => { Thread.Sleep(50); return 20; });
        yield return Async.Wait(child);
        var twice = async.Create<int, string>(n => Word(n));
        twice.Run(child.Result + 1);
        yield return Async.Wait(twice);
        yield return twice.Result;
    }

    static IEnumerator Word(int n) { yield return "n=" + n; }

    /// <summary>
    /// Yielding Async.Cancel is expected to end the operation with that message, so the final 2 is
    /// never produced.
    /// </summary>
    static IEnumerator Cancelled() { yield return 1; yield return Async.Cancel("stopped"); yield return 2; }

    [Fact]
    public void AsyncOperationsStepOnTheWorkerThreadAndCarryResultsAndErrors()
    {
        var async = Async.Instance;
        var threads = new List<int>();
        var op = async.Create<int>(() => Steps(threads, 42));
        Assert.False(op.IsDone);
        // Reading Result before completion throws InvalidOperationException, and so does running a
        // finished operation again.
        Assert.Throws<InvalidOperationException>(() => op.Result);
        op.Run();
        op.Wait();
        Assert.True(op.IsDone);
        Assert.Equal(42, op.Result);
        Assert.Equal(3, threads.Count);
        // None of the recorded thread ids is the test thread's, so every step ran on a worker.
        Assert.DoesNotContain(Thread.CurrentThread.ManagedThreadId, threads);
        Assert.Throws<InvalidOperationException>(() => op.Run());

        var nested = async.Run<string>(() => Outer(async));
        nested.Wait();
        Assert.Equal("n=21", nested.Result);

        var cancelled = async.Run<int>(Cancelled);
        cancelled.Wait();
        // Both cancellation and a thrown exception surface from Result as a plain Exception that
        // wraps the cause in InnerException.
        var e = Assert.Throws<Exception>(() => cancelled.Result);
        Assert.Equal("stopped", Assert.IsType<OperationCancelledException>(e.InnerException).Message);

        var failing = async.RunFunc<int>(() => { throw new FormatException("bad page"); });
        failing.Wait();
        Assert.IsType<FormatException>(Assert.Throws<Exception>(() => failing.Result).InnerException);

        // Word yields a string, so reading an int Result throws InvalidOperationException.
        var typed = async.Run<int>(() => Word(1));
        typed.Wait();
        Assert.Throws<InvalidOperationException>(() => typed.Result);
    }

    /// <summary>
    /// Waits first for an async operation and then twice on the same JobMarker, logging after each
    /// wait, so the log shows how far the coroutine has got.
    /// </summary>
    public class Waiter : MonoBehaviour
    {
        public List<string> Log = new List<string>();
        public JobMarker Job = new JobMarker();

        public IEnumerator Play(IAsyncOpBase<int> op)
        {
            yield return op.Wait(this);
            Log.Add("op " + op.Result);
            // After one SetDone the log stops at job 1, so each SetDone releases only one wait and
            // the second wait needs another.
            yield return Job.WaitForDone(this);
            Log.Add("job 1");
            yield return Job.WaitForDone(this);
            Log.Add("job 2");
        }
    }

    [Fact]
    public void CoroutinesWaitForAsyncOperationsAndJobMarkers()
    {
        // The gate holds the worker inside the function, so after the first frames the coroutine
        // must still be waiting.
        var gate = new ManualResetEventSlim();
        var op = Async.Instance.RunFunc(() => { gate.Wait(); return 7; });
        var waiter = Make<Waiter>();
        waiter.StartCoroutine(waiter.Play(op));
        Engine.Run(0.1f);
        Assert.Empty(waiter.Log);
        gate.Set();
        // op.Wait blocks the test thread until the worker finishes, and the following frames let
        // the coroutine see the result and log it.
        op.Wait();
        Engine.Run(0.1f);
        Assert.Equal(new[] { "op 7" }, waiter.Log);
        waiter.Job.SetDone();
        Engine.Run(0.1f);
        Assert.Equal(new[] { "op 7", "job 1" }, waiter.Log);
        waiter.Job.SetDone();
        Engine.Run(0.1f);
        Assert.Equal("job 2", waiter.Log.Last());
    }
}
