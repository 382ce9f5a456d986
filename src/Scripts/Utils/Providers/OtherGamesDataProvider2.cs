using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text;
using System;
using System.IO;
using System.Security.Cryptography;

[SingletonResourcePrefab("Sys/Other Games Data")]
[PersistentSingleton]
public class OtherGamesDataProvider2 : Singleton<OtherGamesDataProvider2>
{
    #region Data
    private class RawDescData
    {
        public byte[] DescData;
        public byte[] DescDataMD5;
        public string BasePath;

        public XmlDocument GetXml()
        {
            XmlReaderSettings settings = new XmlReaderSettings()
            {
                IgnoreComments = true,
            };
            XmlDocument xDoc = new XmlDocument();
            string encodeText = Utils.StringFromBytes(DescData, Encoding.UTF8);
            xDoc.Load(XmlReader.Create( new StringReader(encodeText), settings));
            return xDoc;
        }
    }

    [Serializable]
    public class CustomParameter
    {
        public string Name;
        public string Value;        
    }    

    public string RemoteUrl = string.Empty;

    public string RemoteFilename = "games.php";

    public string LocalFilename = "games.xml";

    public string Locale = "ru";

    public List<string> SkipUids = new List<string>();

    public string LineSplitMarker = "\\";

    public List<CustomParameter> RequestParameters = new List<CustomParameter>();

    public enum GameStatus
    {        
        None,
        New,
        Free,
        Sale,
        Soon,
    }    

    [Serializable]
    public class GameEntry
    {
        public Texture2D Texture;
        public string Title;
        public string AppUrl;
        public string StoreId = string.Empty;
        public string Uid;
        public GameStatus Status = GameStatus.None;
        public int Version;
    }

    private bool m_isInitialized = false;
    private List<GameEntry> m_gameEntries = null;
    
    private bool m_versionIsChanged = false;
    #endregion

    #region Properties
    public bool IsInitialized
    {
        get { return m_isInitialized; }
    }

    public List<GameEntry> GameEntries
    {
        get 
        {
            if (!IsInitialized) 
                throw new InvalidOperationException("OtherGamesDataProvider is not initialized yet !");
            return m_gameEntries; 
        }      
    }

    public bool VersionIsChanged { get { return m_versionIsChanged; } }
    #endregion
    #region Routine
    private static string GetLocalUrl()
    {
        string localPath = Path.Combine(Application.streamingAssetsPath, "other-games");
        localPath = localPath.Replace('\\', '/');
        if (Path.DirectorySeparatorChar != '/')
            localPath = localPath.Replace('/', Path.DirectorySeparatorChar);        
        return localPath.Contains("://") ? localPath : string.Format("file://{0}", localPath);
    }

    private static string GetCachePath()
    {
        string path = Path.Combine(Application.persistentDataPath, "other-games");
        path = path.Replace('\\', '/');
        if (Path.DirectorySeparatorChar != '/')
            path = path.Replace('/', Path.DirectorySeparatorChar);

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

    private static bool IsInsideFolder(string folder, string fileName)
    {
        string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(Path.Combine(folder, fileName));
        return fullPath.StartsWith(root, StringComparison.Ordinal);
    }

    private static bool HashesEqual(byte[] hash1, byte[] hash2)
    {
        if (hash1 == null && hash2 == null) return true;
        if (hash1 == null || hash2 == null || hash1.Length != hash2.Length)
            return false;

        for (int i = 0, e = hash1.Length; i < e; ++i)
        {
            if (hash1[i] != hash2[i])
                return false;
        }
        return true;
    }

    private string GetPlatformString()
    {
        string platform = "default";
#if UNITY_ANDROID
        platform = "android";
#elif UNITY_IPHONE
        platform = "ios";
#elif UNITY_WP8
        platform = "wp8";        
#endif
        return platform;
    }

    // Download raw data
    private IEnumerator GetRawDescData_Routine(string path, Action<RawDescData> callback)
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
            RequestParameters.ForEach((CustomParameter param) => { form.AddField(param.Name, param.Value); } );            
            form.AddField("platform", GetPlatformString());                      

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
            MD5 hasher = MD5.Create();
            RawDescData rawData = new RawDescData
            {
                BasePath = path,
                DescData = www.bytes,
                DescDataMD5 = hasher.ComputeHash(www.bytes),
            };
            hasher.Dispose();
            callback(rawData);
        }
    }

    private static string GetImageDownloadPath(RawDescData desc, string imagePath)
    {
        string imgUrl = Path.Combine(desc.BasePath, imagePath);
        const string filePrefix = "file://";
        if (imgUrl.StartsWith(filePrefix))
        {
            imgUrl = imgUrl.Substring(filePrefix.Length);            
            imgUrl = Logs.Fmt("file://{0}", imgUrl.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar));
        }
        return imgUrl; 
    }

    private IEnumerator DownloadImage_Routine(RawDescData desc, XmlNode node, Action<WWW> callback)
    {
        string imageUrl = GetImageDownloadPath(desc, node.Attributes["img"].Value);

        WWW imgWWW = new WWW(EncodeURL(imageUrl));       
        yield return imgWWW;

        if (!string.IsNullOrEmpty(imgWWW.error)) // Эта картинка не грузится !
        {
            Debug.LogError(Logs.Fmt("Fail to download image '{0}': '{1}'", imageUrl, imgWWW.error));
            callback(null);
        }
        else
        {
            callback(imgWWW);
        }
    }

    // Download xml & images, Make Cache
    private IEnumerator BuildCache_Routine(RawDescData source)
    {        
        string cachePath = GetCachePath();        

        XmlDocument src = source.GetXml();
        XmlNode descNode = src.SelectSingleNode(string.Format("//{0}", Locale));
        List<KeyValuePair<string, byte[]>> fileList = new List<KeyValuePair<string,byte[]>>();

        foreach (XmlNode node in descNode.SelectNodes("game"))
        {                   
            string title = MakeTitle(node.Attributes["title"].Value);

            // Поле uid используется для идентификации игр внутри других игр 
            // Если у игры нет uid, то в качестве него используется заголовок
            string uid = (node.Attributes["uid"] == null) ? title : node.Attributes["uid"].Value;      

            if (SkipUid(uid) || string.IsNullOrEmpty(EntryUrl(node)))
                continue;

            {
                WWW www = null;
                yield return StartCoroutine(DownloadImage_Routine(source, node, (WWW result) => { www = result; }));
                if (www != null)                                                                                                
                    fileList.Add(new KeyValuePair<string,byte[]>(node.Attributes["img"].Value, www.bytes));                
            }
        }

        System.Action<string, byte[]> saveFile = (fileName, data) => 
        {            
            if (!IsInsideFolder(cachePath, fileName))
            {
                Debug.LogWarning(Logs.Fmt("File path [{0}] is outside of cache folder, skipped", fileName));
                return;
            }
            
            string localDirPath = Path.GetDirectoryName(fileName);
            string saveDirPath = Path.Combine(cachePath, localDirPath);                                    
            if (!Directory.Exists(saveDirPath))
            {
                Directory.CreateDirectory(saveDirPath);
            }           
            File.WriteAllBytes(Path.Combine(cachePath, fileName), data);
        };
        
        Debug.Log(Logs.Fmt("Write files to cache'{0}'", cachePath));
        foreach (var entry in fileList)
        {
            saveFile(entry.Key, entry.Value);
        }

        // В кэш записываем оригинальный файл xml (а не подменённый)
        saveFile(LocalFilename, source.DescData);        
        yield return null;
    }
        
    private bool CacheIsExists()
    {
        return File.Exists(Path.Combine(GetCachePath(), LocalFilename));
    }

    private static string EntryUrl(XmlNode node)
    {      
        XmlNode urlNode = node.SelectSingleNode("url");
        if (urlNode == null)
        {
            return string.Empty;
        }
        else
        {
            return urlNode.InnerText.Trim();
        }
    }

    private static OtherGamesDataProvider2.GameStatus ParseGameStatus(string str)
    {
        GameStatus result = GameStatus.None;

        switch (str.ToLower())
        {
            case "none":
                result = GameStatus.None;                
                break;
            case "new":
                result = GameStatus.New;
                break;
            case "free":
                result = GameStatus.Free;
                break;
            case "sale":
                result = GameStatus.Sale;
                break;
            case "soon":
                result = GameStatus.Soon;
                break;
            default:
                Debug.LogWarning(Logs.Fmt("Unknown status string = '{0}'", str));
                break;
        }

        return result;
    }

    private bool SkipUid(string uid)
    {
        if (string.IsNullOrEmpty(uid)) return false;
        string temp = uid.ToLower().Trim();
        return SkipUids.Exists((string t) => t.ToLower().Trim() == temp);
    }

    private string MakeTitle(string title)
    {        
        return title.Replace(LineSplitMarker, "\n");
    }

    private List<GameEntry> MakeGameEntriesList(RawDescData desc)
    {
        XmlDocument doc = desc.GetXml();
        XmlNode descNode = doc.SelectSingleNode(string.Format("//{0}", Locale));        
        List<GameEntry> entries = new List<GameEntry>();
        foreach (XmlNode node in descNode.SelectNodes("game"))
        {            
            string title = MakeTitle(node.Attributes["title"].Value);            
            string url = EntryUrl(node);
            XmlNode uidNode = node.Attributes.GetNamedItem("uid");
            string uid = uidNode == null ? title : uidNode.Value;

            if (SkipUid(uid) || string.IsNullOrEmpty(url))
                continue;

            XmlNode statusNode = node.Attributes.GetNamedItem("status");
            GameStatus status = statusNode == null ? GameStatus.None : ParseGameStatus(statusNode.Value);
            XmlNode storeIdNode = node.Attributes.GetNamedItem("storeid");
            string storeId = storeIdNode == null ? string.Empty : storeIdNode.Value; 
            XmlNode versionNode = node.Attributes.GetNamedItem("version");
            int version = 0;
            if (versionNode != null && !int.TryParse(versionNode.Value, out version))
            {
                Debug.LogWarning(Logs.Fmt("Incorrect int [{0}] value for 'version' - xml attribute", versionNode.Value));
            }
            GameEntry entry = new GameEntry
            {
                Title = title,
                AppUrl = EntryUrl(node),
                StoreId = storeId,
                Status = status,
                Version = version,
                Uid = uid
            };

            entries.Add(entry);
        }
        return entries;
    }

    // Cache -> list game entries
    private IEnumerator LoadGameEntries_Routine(RawDescData desc, Action<List<GameEntry>> callback)
    {
        Debug.Log(Logs.Fmt("Load entries from [{0}]", desc.BasePath));

        XmlDocument doc = desc.GetXml();
        XmlNode descNode = doc.SelectSingleNode(string.Format("//{0}", Locale));
        List<GameEntry> entries = new List<GameEntry>();

        foreach (XmlNode node in descNode.SelectNodes("game"))
        {            
            string title = MakeTitle(node.Attributes["title"].Value);
            // Обработать ручками, чтобы если нет uid-а, в качестве Uid-а использовалось значение Title 
            XmlNode uidNode = node.Attributes.GetNamedItem("uid");
            string uid = uidNode == null ? title : uidNode.Value;
            XmlNode storeIdNode = node.Attributes.GetNamedItem("storeid");
            string storeId = storeIdNode == null ? string.Empty : storeIdNode.Value; 
            XmlNode versionNode = node.Attributes.GetNamedItem("version");
            int version = 0;
            if (versionNode != null)
                int.TryParse(versionNode.Value, out version);
            GameEntry entry = new GameEntry
            {
                Title = title,
                AppUrl = EntryUrl(node),
                Uid = uid,
                StoreId = storeId,
                Version = version
            };

            if (SkipUid(uid))
                continue;

            if (!string.IsNullOrEmpty(entry.AppUrl))
            {
                WWW www = null;
                yield return StartCoroutine(DownloadImage_Routine(desc, node, (WWW result) => { www = result; }));
                if (www != null)
                {
                    entry.Texture = www.texture;
                    GEvents.ActionEvent<OtherGamesEvents2.GameIconLoaded>.Call(new OtherGamesEvents2.GameIconLoaded() { Uid = uid, TextureIcon = entry.Texture });
                    XmlNode statusNode = node.Attributes.GetNamedItem("status");
                    entry.Status = statusNode == null ? GameStatus.None : ParseGameStatus(statusNode.Value);                                        
                    entries.Add(entry);
                }
            }
        }
        callback(entries);
    }
    #endregion

    public void Process()
    {
        if (m_gameEntries != null)
        {
            GEvents.ActionEvent<OtherGamesEvents2.StartLoading>.Call();
            GEvents.ActionEvent<OtherGamesEvents2.FinishInitializeData>.Call(new OtherGamesEvents2.FinishInitializeData() { GameEntries = m_gameEntries });
            GEvents.ActionEvent<OtherGamesEvents2.FinishLoading>.Call();
        }
        else
        {
            StartCoroutine(Initialize_Routine());
        }
    }

    private bool LocalCacheIsConsistent(OtherGamesDataProvider2.RawDescData cache)
    {
        XmlDocument doc = cache.GetXml();
        XmlNode descNode = doc.SelectSingleNode(string.Format("//{0}", Locale));
        
        foreach (XmlNode node in descNode.SelectNodes("game"))
        {                        
            string title = MakeTitle(node.Attributes["title"].Value);
            XmlNode uidNode = node.Attributes.GetNamedItem("uid");
            string uid = uidNode == null ? title : uidNode.Value;

            string url = EntryUrl(node);
            

            if (SkipUid(uid))
                continue;

            if (!string.IsNullOrEmpty(url))
            {
                string imagePath = GetImageDownloadPath(cache, node.Attributes["img"].Value);
                                
                string localCachePath = imagePath.Substring("file://".Length);
                if (!File.Exists(localCachePath))
                {                    
                    Debug.LogWarning(Logs.Fmt("Local file: [{0}] isnt' exist - cache is invalid !", localCachePath));
                    return false;
                }                
            }
        }
        return true;
    }

    private bool VersionsAreEqual(RawDescData data1, RawDescData data2)
    {
        Func<RawDescData, string> SelectLocalDescVersion = (RawDescData desc) =>
        {
            XmlDocument doc = desc.GetXml();
            XmlNode versionNode = doc.SelectSingleNode("//games");
            var version = versionNode.Attributes.GetNamedItem("version");
            return version == null ? "0" : version.Value;
        };

        string version1 = SelectLocalDescVersion(data1);
        string version2 = SelectLocalDescVersion(data2);
        Debug.Log(Logs.Fmt("Other games version info: [local]={0},  [incoming]={1}", version1, version2));               
        return version1 == version2;
    }

    private IEnumerator Initialize_Routine()
    {        
        RawDescData remoteDesc = null;
        RawDescData cachedDesc = null;
        GEvents.ActionEvent<OtherGamesEvents2.StartLoading>.Call();
        m_versionIsChanged = false;
        try
        {
            yield return StartCoroutine(GetRawDescData_Routine(RemoteUrl, desc => { remoteDesc = desc; }));                                                 
            if (remoteDesc == null) // Удалённый источник данных не доступен 
            {
                if (!CacheIsExists())
                {
                    RawDescData localDescData = null;
                    yield return StartCoroutine(GetRawDescData_Routine(GetLocalUrl(), (desc) => { localDescData = desc; }));
                    if (localDescData == null)
                    {
                        Debug.LogError("Can't obtain local desc data !");
                        yield break;
                    }
                    else
                    {
                        Debug.Log("Make cache from local data");
                        List<OtherGamesDataProvider2.GameEntry> gamesList = MakeGameEntriesList(localDescData);
                        GEvents.ActionEvent<OtherGamesEvents2.GamesDataLoaded>.Call(new OtherGamesEvents2.GamesDataLoaded() { GameEntries = gamesList });
                        yield return StartCoroutine(BuildCache_Routine(localDescData));
                    }
                }
            }
            else
            {
                List<OtherGamesDataProvider2.GameEntry> gamesList = MakeGameEntriesList(remoteDesc);
                GEvents.ActionEvent<OtherGamesEvents2.GamesDataLoaded>.Call(new OtherGamesEvents2.GamesDataLoaded() { GameEntries = gamesList });

                bool needRebuildCache = !CacheIsExists();

                if (!needRebuildCache)
                {
                    yield return StartCoroutine(GetRawDescData_Routine(GetCacheUrl(), desc => { cachedDesc = desc; }));
                    needRebuildCache = !HashesEqual(cachedDesc.DescDataMD5, remoteDesc.DescDataMD5) || !LocalCacheIsConsistent(cachedDesc);
                    if (needRebuildCache)
                    {
                        m_versionIsChanged = !VersionsAreEqual(cachedDesc, remoteDesc);
                    }
                }
                

                if (needRebuildCache) // Необходимо перестроить кэш !                      
                {
                    Debug.Log("Re-Download local cache");
                    yield return StartCoroutine(BuildCache_Routine(remoteDesc)); 
                    cachedDesc = null;
                }
            }            


            if (CacheIsExists())
            {
                if (cachedDesc == null)
                {
                    yield return StartCoroutine(GetRawDescData_Routine(GetCacheUrl(), desc => { cachedDesc = desc; }));
                }
                yield return StartCoroutine(LoadGameEntries_Routine(cachedDesc, result => { m_gameEntries = result; }));
            }
            else
            {
                Debug.LogWarning("Cache not found ?");
            }                            
        }
        finally
        {
            m_isInitialized = true;

            if (m_gameEntries == null)
            {
                Debug.LogWarning("Game entries isn't initialized");
                // Инициилизируем список заглушкой, чтобы не возникало ошибок обращения к null объекту 
                m_gameEntries = new List<GameEntry>();
            }

            GEvents.ActionEvent<OtherGamesEvents2.FinishInitializeData>.Call(new OtherGamesEvents2.FinishInitializeData() { GameEntries = m_gameEntries });
            GEvents.ActionEvent<OtherGamesEvents2.FinishLoading>.Call();
        }
    }
    
}
