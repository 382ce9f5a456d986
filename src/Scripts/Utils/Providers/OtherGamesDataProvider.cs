/*
 * Loads the list of other games to show, with their images, and keeps a copy in persistent
 * storage. Start posts to RemoteUrl; on success the entries are announced at once, and the cache
 * is rebuilt when it is missing or its MD5 differs from the remote description. On failure, the
 * bundled streaming-assets copy seeds the cache if none exists. Textured entries are then read
 * from the cache, and a finally block marks the provider initialized and raises
 * FinishInitializeData and FinishLoading.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text;
using System.Security.Cryptography;
using System;
using JsonFx.Json;

public class OtherGamesDataProvider: MonoBehaviour
{
    public enum GameStatus
    {
        None = 0,
        New = 1,
        Free = 2,
        Sale = 3
    }

    #region public members

    /// <summary>
    /// Base address of the description; a value starting with http: or https: is requested by POST
    /// as RemoteFilename, anything else is read as LocalFilename.
    /// </summary>
    public string RemoteUrl = string.Empty;
    public string RemoteFilename = "games.php";
    public string LocalFilename = "games.xml";
    /// <summary>
    /// Element name in the description XML whose game children are read; the first matching element
    /// anywhere in the document is used.
    /// </summary>
    public string Locale = "ru";

    /// <summary>
    /// Titles to hide, compared case-insensitively after trimming.
    /// </summary>
    public List<string> SkipTitle = new List<string>();

    [System.Serializable]
    public class CustomParameter
    {
        public string Name;
        public string Value;
    }
    /// <summary>
    /// Extra form fields posted with each remote description request, alongside platform.
    /// </summary>
    public List<CustomParameter> RequestParameters = new List<CustomParameter>();
    public bool IsInitialized { get { return m_isInitialized; } }
    /// <summary>
    /// Throws until Start has finished; afterwards it can still be null when no cache was available
    /// to load from.
    /// </summary>
    public List<GameEntry> GameEntries
    {
        get
        {
            if (!IsInitialized)
            {
                throw new System.InvalidOperationException("OtherGamesDataProvider is not initialized yet !");
            }
            return m_gameEntries;
        }
    }

    #endregion

    #region private members

    /// <summary>
    /// Raw description bytes, their MD5, which Start compares to detect a stale cache, and the base
    /// path that image paths are resolved against.
    /// </summary>
    private class RawDescData
    {
        public byte[] DescData;
        public byte[] DescDataMD5;
        public string BasePath;

        /// <summary>
        /// Parses DescData as UTF-8 XML, skipping comments; each call parses the bytes again.
        /// </summary>
        public XmlDocument GetXml()
        {
            string dataStr = Utils.StringFromBytes(DescData, Encoding.UTF8);

            XmlReaderSettings settings = new XmlReaderSettings {
                IgnoreComments = true
            };

            XmlDocument doc = new XmlDocument();
            doc.Load(XmlReader.Create(new StringReader(dataStr), settings));
            return doc;
        }
    }

    private bool m_isInitialized;

    [System.Serializable]
    public class GameEntry
    {
        public Texture2D Texture;
        public string Title;
        public string AppUrl;
        public GameStatus Status;
    }

    private List<GameEntry> m_gameEntries;

    #endregion

    #region static helper functions

    private static string GetLocalUrl()
    {
        // Streaming-assets copy of the description and images, shipped with the build.
        string path = Path.Combine(Application.streamingAssetsPath, "other-games").Replace('\\', '/');

        if (Path.DirectorySeparatorChar != '/')
        {
            path = path.Replace('/', Path.DirectorySeparatorChar);
        }

        return path.Contains("://") ? path : string.Format("file://{0}", path);
    }

    private static string GetCachePath()
    {
        // Writable cache folder under persistent data, with separators normalised to the
        // platform's.
        string path = Path.Combine(Application.persistentDataPath, "other-games").Replace('\\', '/');

        if (Path.DirectorySeparatorChar != '/')
        {
            path = path.Replace('/', Path.DirectorySeparatorChar);
        }

        return path;
    }

    private static string GetCacheUrl()
    {
        return string.Format("file://{0}", GetCachePath());
    }

    private static string EncodeURL(string url)
    {
        return url;
    }

    /// <summary>
    /// Compares byte by byte; two null hashes count as equal, and one null or different lengths
    /// count as unequal.
    /// </summary>
    private static bool HashesEqual(byte[] hash1, byte[] hash2)
    {
        if (hash1 == null && hash2 == null)
        {
            return true;
        }
        if (hash1 == null || hash2 == null || hash1.Length != hash2.Length)
        {
            return false;
        }

        for (int i = 0, n = hash1.Length; i < n; i++)
        {
            if (hash1[i] != hash2[i])
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Sent to the server as the platform field: android, ios or default.
    /// </summary>
    private string GetPlatformString()
    {
        string platformStr = "default";
        if (Application.platform == RuntimePlatform.Android)
        {
            platformStr = "android";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            platformStr = "ios";
        }
        return platformStr;
    }

    #endregion

    #region helper IEnumerator

    /// <summary>
    /// Reads the description file below path and reports a RawDescData, or null on any WWW error.
    /// HTTP paths post RequestParameters and platform as a form to RemoteFilename; other paths are
    /// read directly as LocalFilename.
    /// </summary>
    private IEnumerator GetRawDescData_Routine(string path, System.Action<RawDescData> callback)
    {
        bool isHttp = path.StartsWith("http:") || path.StartsWith("https:");
        string fileName = isHttp ? RemoteFilename : LocalFilename;
        string url = Path.Combine(path, fileName);

        WWW www = null;
        if (!isHttp)
        {
            www = new WWW(EncodeURL(url));
        }
        else
        {
            WWWForm form = new WWWForm();
            RequestParameters.ForEach(param=>form.AddField(param.Name, param.Value));
            string platformStr = GetPlatformString();
            form.AddField("platform", platformStr);

            www = new WWW(EncodeURL(url), form);
        }

        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogWarning(Logs.Fmt("Path [{0}] isn't accessible: '{1}'", www.url, www.error));

            callback(null);
        }
        else
        {
            // Hashing the exact bytes lets a cached copy written from these bytes be recognised as
            // identical later.
            HashAlgorithm hasher = MD5.Create();

            RawDescData rawData = new RawDescData {
                BasePath = path,
                DescData = www.bytes,
                DescDataMD5 = hasher.ComputeHash(www.bytes)
            };
            hasher.Dispose();

            callback(rawData);
        }
    }

    private IEnumerator DownloadImage_Routine(RawDescData desc, XmlNode node, System.Action<WWW> callback)
    {
        // img is relative to the description's base path, so the same attribute works for the
        // remote, bundled and cached copies.
        string imageLocalPath = node.Attributes["img"].Value;
        string imageUrl = Path.Combine(desc.BasePath, imageLocalPath);

        WWW imgWWW = new WWW(EncodeURL(imageUrl));
        yield return imgWWW;

        if (!string.IsNullOrEmpty(imgWWW.error))
        {
            Debug.LogError(Logs.Fmt("Fail to download image '{0}': '{1}'", imageUrl, imgWWW.error));

            // Null tells the caller the image is unavailable; the error is logged here.
            callback(null);
        }
        else
        {
            callback(imgWWW);
        }
    }

    /// <summary>
    /// Replaces the whole cache with source. It deletes the old folder so no stale images remain,
    /// writes the description bytes unchanged, then downloads each locale game's image one at a
    /// time and stores it under its img path.
    /// </summary>
    private IEnumerator BuildCache_Routine(RawDescData source)
    {
        string cachePath = GetCachePath();

        string descCacheFile = Path.Combine(cachePath, LocalFilename);

        if (File.Exists(descCacheFile))
        {
            File.Delete(descCacheFile);
        }

        if (Directory.Exists(cachePath))
        {
            Directory.Delete(cachePath, true);
        }

        Directory.CreateDirectory(cachePath);

        // CacheIsExists checks only this file, so from here on the cache counts as present even
        // while images are still downloading.
        File.WriteAllBytes(descCacheFile, source.DescData);

        XmlDocument xml = source.GetXml();
        XmlNode localeNode = xml.SelectSingleNode(string.Format("//{0}", Locale));

        Action< string, byte[] > save = (fileName, data) =>
        {
            // save skips with a warning any name whose full path leaves the cache folder: with
            // root /p/other-games/, img ../x.png resolves to /p/x.png and is rejected. The
            // trailing separator keeps a sibling such as /p/other-games2 from passing the prefix
            // test.
            string root = Path.GetFullPath(GetCachePath()).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(root, fileName));
            if (!target.StartsWith(root, StringComparison.Ordinal))
            {
                Debug.LogWarning(Logs.Fmt("Image path '{0}' is outside of cache folder", fileName));
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.WriteAllBytes(target, data);
        };

        // Every game node's image is cached here, including skipped titles and nodes without url,
        // since filtering happens only when entries are built.
        foreach (XmlNode node in localeNode.SelectNodes("game"))
        {
            yield return StartCoroutine(DownloadImage_Routine(source, node, www=>{
                if (www != null)
                {
                    save(node.Attributes["img"].Value, www.bytes);
                }
            }));
        }
    }

    private bool CacheIsExists()
    {
        return File.Exists(Path.Combine(GetCachePath(), LocalFilename));
    }

    /// <summary>
    /// Trimmed text of the game's url child element, or empty when it is absent; an empty url
    /// excludes the entry.
    /// </summary>
    private static string EntryUrl(XmlNode node)
    {
        XmlNode n = node.SelectSingleNode("url");
        return n == null ? string.Empty : n.InnerText.Trim();
    }

    /// <summary>
    /// Matching ignores case; unknown strings log a warning and fall back to None.
    /// </summary>
    private static GameStatus ParseGameStatus(string str)
    {
        GameStatus status = GameStatus.None;

        switch (str.ToLower())
        {
        case "none":
            status = GameStatus.None;
            break;
        case "new":
            status = GameStatus.New;
            break;
        case "free":
            status = GameStatus.Free;
            break;
        case "sale":
            status = GameStatus.Sale;
            break;
        default:
            Debug.LogWarning(Logs.Fmt("Unknown status string = '{0}'", str));
            break;
        }

        return status;
    }

    private bool SkipThisTitle(string title)
    {
        return SkipTitle.Exists(t => t.ToLower().Trim() == title.ToLower().Trim());
    }

    /// <summary>
    /// Builds entries without textures straight from the description, so the list can be announced
    /// before images load; titles in SkipTitle and entries lacking url are left out.
    /// </summary>
    private List<GameEntry> MakeGameEntriesList(RawDescData desc)
    {
        XmlDocument xml = desc.GetXml();
        XmlNode localeNode = xml.SelectSingleNode(string.Format("//{0}", Locale));

        List<GameEntry> entries = new List<GameEntry>();

        foreach (XmlNode node in localeNode.SelectNodes("game"))
        {
            string title = node.Attributes["title"].Value;
            string appUrl = EntryUrl(node);
            if (SkipThisTitle(title) || string.IsNullOrEmpty(appUrl))
            {
                continue;
            }

            XmlNode statusNode = node.Attributes.GetNamedItem("status");
            GameStatus status = statusNode == null ? GameStatus.None : ParseGameStatus(statusNode.Value);

            GameEntry entry = new GameEntry {
                Title = title,
                AppUrl = appUrl,
                Status = status
            };
            entries.Add(entry);
        }

        return entries;
    }

    /// <summary>
    /// Applies the same filtering as MakeGameEntriesList, but also downloads each image from the
    /// description's base path and keeps only entries whose image loaded, in document order.
    /// </summary>
    private IEnumerator LoadGameEntries_Routine(RawDescData desc, System.Action<List<GameEntry>> callback)
    {
        Debug.Log(Logs.Fmt("Load entries from [{0}]", desc.BasePath));

        XmlDocument xml = desc.GetXml();
        XmlNode localeNode = xml.SelectSingleNode(string.Format("//{0}", Locale));
        List<GameEntry> entries = new List<GameEntry>();

        foreach (XmlNode node in localeNode.SelectNodes("game"))
        {
            GameEntry entry = new GameEntry {
                Title = node.Attributes["title"].Value,
                AppUrl = EntryUrl(node)
            };
            if (SkipTitle.Exists(t => t.ToLower().Trim() == entry.Title.ToLower().Trim()))
                continue;

            if (string.IsNullOrEmpty(entry.AppUrl))
                continue;

            WWW www = null;
            yield return StartCoroutine(DownloadImage_Routine(desc, node, result=>www = result));

            if (www != null)
            {
                entry.Texture = www.texture;

                XmlNode statusNode = node.Attributes.GetNamedItem("status");
                entry.Status = statusNode == null ? GameStatus.None : ParseGameStatus(statusNode.Value);

                entries.Add(entry);
            }
        }

        callback(entries);
    }

    #endregion


    #region MonoBehaviour implementation

    private IEnumerator Start()
    {
        RawDescData remoteDesc = null;
        RawDescData cachedDesc = null;

        GEvents.ActionEvent<OtherGamesEvents.StartLoading>.Call();

        // try/finally lets the completion events fire even when the coroutine ends early through
        // yield break.
        try
        {
            yield return StartCoroutine(GetRawDescData_Routine(RemoteUrl, desc => remoteDesc = desc));

            // A remote failure with an existing cache skips straight to reading the cache below.
            if (remoteDesc == null)
            {
                if (!CacheIsExists())
                {
                    RawDescData localDesc = null;
                    yield return StartCoroutine(GetRawDescData_Routine(GetLocalUrl(), desc=>localDesc = desc));
                    if (localDesc == null)
                    {
                        Debug.LogError("Can't obtain local desc data !");
                        yield break;
                    }

                    Debug.Log("Make cache from local data");

                    List<GameEntry> gamesList = MakeGameEntriesList(localDesc);
                    // Announced before caching so the list can be shown while images download.
                    GEvents.ActionEvent<OtherGamesEvents.GamesDataLoaded>.Call(new OtherGamesEvents.GamesDataLoaded { GameEntries = gamesList });

                    yield return StartCoroutine(BuildCache_Routine(localDesc));
                }
            }
            else
            {
               
                List<GameEntry> gamesList = MakeGameEntriesList(remoteDesc);
                GEvents.ActionEvent<OtherGamesEvents.GamesDataLoaded>.Call(new OtherGamesEvents.GamesDataLoaded { GameEntries = gamesList });

                bool needRebuildCache = !CacheIsExists();

                // With a cache present, reread it and rebuild only if its MD5 differs from the
                // remote one.
                if (!needRebuildCache)
                {
                    yield return StartCoroutine(GetRawDescData_Routine(GetCacheUrl(), desc => cachedDesc = desc));
                    needRebuildCache = !HashesEqual(cachedDesc.DescDataMD5, remoteDesc.DescDataMD5);
                }

                if (needRebuildCache)
                {
                    Debug.Log("Re-Download local cache");

                    yield return StartCoroutine(BuildCache_Routine(remoteDesc));

                    // Cleared so the freshly written description is read back below instead of the
                    // stale copy.
                    cachedDesc = null;
                }
            }

            // Textured entries always come from the cache, whichever source filled it.
            if (CacheIsExists())
            {
                if (cachedDesc == null)
                {
                    yield return StartCoroutine(GetRawDescData_Routine(GetCacheUrl(), desc => cachedDesc = desc));
                }

                yield return StartCoroutine(LoadGameEntries_Routine(cachedDesc, result => m_gameEntries = result));
            }
        }
        finally
        {
            // Runs on normal completion and on yield break; m_gameEntries stays null when no cache
            // could be read.
            m_isInitialized = true;
            GEvents.ActionEvent<OtherGamesEvents.FinishInitializeData>.Call(new OtherGamesEvents.FinishInitializeData { GameEntries = m_gameEntries });

            GEvents.ActionEvent<OtherGamesEvents.FinishLoading>.Call();
        }
    }

    #endregion
}
