/*
 * Saves objects as serialized text under string paths in a SQLite store file in the persistent
 * data folder. GetStorage opens the store on first use and OnDestroy disposes it; Store serializes
 * with DefaultSerializer and writes, while Restore checks the path, reads and deserializes.
 */
using System;
using Tornevio.Cryptography;
using Tornevio.Serialization;
using Tornevio.Storage;
using UnityEngine;
using System.IO;
using Debug = UnityEngine.Debug;

[PersistentSingleton]
public class GameDataStorage : Singleton<GameDataStorage>
{
    private Tornevio.Storage.DataStorage m_localStorage;

    /// <summary>
    /// Opens once and reuses the instance; after OnDestroy clears it, another call opens a new one.
    /// </summary>
    public Tornevio.Storage.DataStorage GetStorage()
    {
        if (m_localStorage == null)
        {
            var path = StoragePath;
            Debug.Log(Logs.Fmt("Local data storage: [{0}]", path));

            m_localStorage = SqliteStorage.Create(path);
        }
        return m_localStorage;
    }

    public string StoragePath
    {
        get { return Path.Combine(Application.persistentDataPath, "store1"); }
    }

    /// <summary>
    /// Checks the file on disk, so it works before GetStorage has opened anything.
    /// </summary>
    public bool StorageExists {
        get { return File.Exists(StoragePath); }
    }
    public void Store(string path, object data, bool synchronizedStorage)
    {
        string serialized = DefaultSerializer.Instance.SerializeToString(data);
        GetStorage().WriteText(path, serialized);
    }

    public bool DataExists(string path)
    {
        return GetStorage().Exists(path);
    }

    /// <summary>
    /// Returns false with data left at default(T) when the path is missing or its text is empty;
    /// errors from deserialization are not caught here.
    /// </summary>
    public bool Restore<T>(string path, out T data)
    {
        data = default(T);
        if (!DataExists(path))
            return false;

        string content = GetStorage().ReadText(path);

        if (string.IsNullOrEmpty(content))
        {
            Debug.LogWarning(Logs.Fmt("storage return an empty string at [{0}]", path));
            return false;
        }

        data = DefaultSerializer.Instance.Deserialize<T>(content);

        return true;
    }

    void OnDestroy()
    {
        if (m_localStorage != null)
        {
            m_localStorage.Dispose();
            m_localStorage = null;
        }
    }

    class CryptoCodec: IDataCodec
    {
        byte[] IDataCodec.Code(byte[] bytes)
        {
            // Encrypts a copy, leaving the caller's array unchanged; Decode does the same in
            // reverse.
            byte[] copy = new byte[bytes.Length];
            Array.Copy(bytes, copy, bytes.Length);
            ArrayEncryption.EncryptInplace(copy, null);
            return copy;
        }

        byte[] IDataCodec.Decode(byte[] bytes)
        {
            byte[] copy = new byte[bytes.Length];
            Array.Copy(bytes, copy, bytes.Length);
            ArrayEncryption.DecryptInplace(copy, null);
            return copy;
        }
    }
}
