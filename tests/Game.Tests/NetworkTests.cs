/*
 * Exercises the HTTP request class, a pluggable web login and FTP storage sync against real local
 * servers. Server is an HttpListener on a free loopback port whose Serve loop runs on a background
 * task and answers fixed routes until Dispose closes the listener. The FTP test starts a pyftpdlib
 * process, uploads chosen storage entries into a SQLite file in the FTP root, and reads them back
 * into a second storage. It also checks that a missing remote file or wrong credentials fail
 * without changing the target.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using SQLite;
using Tornevio.Network;
using Tornevio.Storage;
using Tornevio.Threading;
using Tornevio.Web;
using Tornevio.Web.EditTime;
using UnityEngine;
using Xunit;

public class NetworkTests : EngineTest
{
    /// <summary>
    /// Binding to port 0 lets the OS pick an unused loopback port; the listener is stopped at once
    /// so the number can be handed to another server.
    /// </summary>
    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    // A small web server on 127.0.0.1: /echo answers with the GET and POST parameters, /secure wants Basic credentials,
    // /big sends 50000 bytes, /login redirects to the callback given, /callback answers with its query.
    sealed class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;

        public Server()
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Url);
            // Only /secure asks for Basic credentials, so ctx.User is set for that route alone;
            // the cast at /secure depends on this.
            listener.AuthenticationSchemeSelectorDelegate = r => r.Url.AbsolutePath == "/secure" ? AuthenticationSchemes.Basic : AuthenticationSchemes.Anonymous;
            listener.Start();
            // Serve is not awaited; when Dispose closes the listener, GetContextAsync throws and
            // the loop returns through the catch below.
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch (Exception) { return; }
                var rq = ctx.Request;
                string text = null;
                byte[] body = null;
                switch (rq.Url.AbsolutePath)
                {
                    case "/echo":
                        // The body is read as form data; a GET has an empty body, so form["name"]
                        // is null and that part of the answer stays empty.
                        var form = HttpUtility.ParseQueryString(new StreamReader(rq.InputStream).ReadToEnd());
                        text = rq.HttpMethod + " page=" + rq.QueryString["page"] + " name=" + form["name"] + " " + rq.ContentType;
                        break;
                    case "/secure":
                        var id = (HttpListenerBasicIdentity)ctx.User.Identity;
                        text = id.Name + ":" + id.Password;
                        break;
                    case "/big":
                        body = Enumerable.Range(0, 50000).Select(i => (byte)i).ToArray();
                        break;
                    case "/login":
                        // The redirect query has a key without a value and a repeated user key,
                        // which the parsing assertions later rely on.
                        ctx.Response.Redirect(rq.QueryString["callback"] + "?session=s-42&user=mila&broken&user=other");
                        break;
                    case "/callback":
                        text = rq.Url.Query.TrimStart('?');
                        break;
                    default:
                        ctx.Response.StatusCode = 404;
                        break;
                }
                // /big supplies its own bytes, the text routes are UTF-8 encoded, and /login and
                // the 404 route send an empty body.
                body = body ?? (text == null ? new byte[0] : Encoding.UTF8.GetBytes(text));
                // Setting the length up front gives the client a total size; the progress test
                // expects TotalBytes of 50000.
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose() { listener.Close(); }
    }

    [Fact]
    public void RequestsSendParametersAndCredentialsAndReadResponses()
    {
        using (var server = new Server())
        {
            var echo = new RequestBase(server.Url + "echo");
            echo.AddParameter("page", "3 & 4");
            echo.AddParameter("name", "Снежок", RequestParameterMethod.Post);
            // The space becomes "+" and the "&" becomes "%26" in the URL; the POST-only name
            // parameter is kept out of it.
            Assert.Equal(server.Url + "echo?page=3+%26+4", echo.RequestUrl);
            var answer = echo.GetResponse();
            Assert.False(answer.IsError);
            // Adding a POST parameter makes the request a POST with a form-encoded content type,
            // which the echo reports back.
            Assert.Equal("POST page=3 & 4 name=Снежок application/x-www-form-urlencoded", answer.GetTextUTF8());

            Assert.Equal("mila:pa55", new RequestBase(server.Url + "secure", "mila", "pa55").GetResponse().GetTextUTF8());
            var refused = new RequestBase(server.Url + "secure").GetResponse();
            Assert.True(refused.IsError);
            // Without credentials the 401 status shows up in Error, and reading Bytes from an
            // error response throws.
            Assert.Contains("401", refused.Error);
            Assert.Throws<InvalidOperationException>(() => refused.Bytes);

            var state = new RequestAsyncState();
            var big = new RequestBase(server.Url + "big").GetResponse(state);
            big.Wait();
            Assert.Equal(50000, big.Result.Bytes.Length);
            // Byte i holds i modulo 256, so index 255 holds 255.
            Assert.Equal(255, big.Result.Bytes[255]);
            Assert.True(state.IsProcessed);
            Assert.Equal(50000, state.TotalBytes);
            Assert.Equal(50000, state.ReadBytes);

            // A null progress state is accepted by the asynchronous overload.
            var missing = new RequestBase(server.Url + "nothing").GetResponse(null);
            missing.Wait();
            Assert.Contains("404", missing.Result.Error);
        }
    }

    class LocalLogin : IWebAuthentication
    {
        public string Authenticate(string requestUrl, string callbackUrl)
        {
            var login = new RequestBase(requestUrl);
            login.AddParameter("callback", callbackUrl);
            // The /login request follows the redirect to /callback, whose body is the redirect's
            // query, so parsing it yields the session value.
            return WebUtils.ParseGetParameters(login.GetResponse().GetTextUTF8())["session"];
        }
    }

    [Fact]
    public void PluggedAuthenticationReturnsTheSessionFromTheCallbackParameters()
    {
        using (var server = new Server())
        {
            WebAuthentication.SetInterface(new LocalLogin());
            try
            {
                Assert.Equal("s-42", WebAuthentication.Authenticate(server.Url + "login", server.Url + "callback"));
            }
            finally { WebAuthentication.SetInterface(null); }
        }
        var parsed = WebUtils.ParseGetParameters("session=s-42&user=mila&broken&user=other");
        // "broken" has no "=" and is dropped, and the repeated user key keeps its first value,
        // leaving session and user.
        Assert.Equal(2, parsed.Count);
        Assert.Equal("mila", parsed["user"]);
    }

    static Process StartFtp(string root, int port)
    {
        var ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3",
            $"-m pyftpdlib -i 127.0.0.1 -p {port} -w -d {root} -u mila -P pa55") { RedirectStandardError = true, RedirectStandardOutput = true });
        ftp.ErrorDataReceived += (s, e) => { };
        // Both redirected streams are read asynchronously so their pipes are drained while the
        // server runs.
        ftp.BeginErrorReadLine();
        ftp.BeginOutputReadLine();
        // Polls up to 100 times, 50 ms apart (about 5 s), until a TCP connect to the port
        // succeeds.
        for (int i = 0; i < 100; i++)
        {
            try { using (new TcpClient("127.0.0.1", port)) return ftp; }
            catch (SocketException) { Thread.Sleep(50); }
        }
        // The process is killed before throwing so it does not outlive a failed start.
        ftp.Kill();
        throw new TimeoutException("FTP server did not start");
    }

    [Fact]
    public void FtpSyncUploadsChosenPathsAndCopiesThemBackInOneTransaction()
    {
        string root = Path.Combine(DataPath, "ftp");
        Directory.CreateDirectory(root);
        int port = FreePort();
        var ftp = StartFtp(root, port);
        try
        {
            var local = GameDataStorage.Instance.GetStorage();
            local.WriteText("game/common", "{\"LevelsUnlocked\":true}");
            local.WriteText("book/page1", "read");
            local.WriteText("book/page2", "not chosen");
            // page2 is left out on purpose and "book/absent" was never written.
            var paths = new[] { "game/common", "book/page1", "book/absent" };
            var remote = FtpStorage.Create("ftp://127.0.0.1:" + port, "backup.db", "mila", "pa55");

            var up = remote.SyncOut(local, paths);
            up.Wait();
            up.VoidResult();
            // The upload holds only the chosen paths that exist, sorted here by path; page2 and
            // the absent path have no rows.
            using (var db = new SQLiteConnection(Path.Combine(root, "backup.db"), SQLiteOpenFlags.ReadOnly, false))
                Assert.Equal(new[] { "book/page1", "game/common" }, db.Query<SqliteStorage.StorageRow>("select * from default_storage order by path").Select(r => r.path));

            using (var other = SqliteStorage.Create(Path.Combine(DataPath, "other")))
            {
                other.WriteText("book/page1", "old");
                other.WriteText("book/page2", "mine");
                // SyncIn overwrites the chosen paths that exist remotely and leaves the other
                // entries, so page2 keeps "mine" and absent stays absent.
                var down = remote.SyncIn(other, paths);
                down.Wait();
                down.VoidResult();
                Assert.Equal("{\"LevelsUnlocked\":true}", other.ReadText("game/common"));
                Assert.Equal("read", other.ReadText("book/page1"));
                Assert.Equal("mine", other.ReadText("book/page2"));
                Assert.False(other.Exists("book/absent"));

                var lost = FtpStorage.Create("ftp://127.0.0.1:" + port, "missing.db", "mila", "pa55").SyncIn(other, paths);
                lost.Wait();
                // A missing remote database makes the sync fail and leaves the earlier local value
                // unchanged.
                Assert.Throws<Exception>(() => lost.VoidResult());
                Assert.Equal("read", other.ReadText("book/page1"));
            }
            var refused = FtpStorage.Create("ftp://127.0.0.1:" + port, "refused.db", "mila", "wrong").SyncOut(GameDataStorage.Instance.GetStorage(), paths);
            refused.Wait();
            Assert.Throws<Exception>(() => refused.VoidResult());
            // Wrong credentials fail the upload before any file is created in the FTP root.
            Assert.False(File.Exists(Path.Combine(root, "refused.db")));
        }
        finally
        {
            ftp.Kill();
            ftp.WaitForExit();
        }
    }
}
