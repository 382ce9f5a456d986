/*
 * Syncs chosen entries of a DataStorage with a single file on an FTP server, using a temporary
 * SQLite database file as the transfer format. SyncOut copies the listed paths into a fresh temp
 * database, reads that file's bytes, deletes it and uploads the bytes. SyncIn downloads the file,
 * writes it to a temp path, opens it as a database and copies the listed paths into the target
 * storage. Both run as coroutines through Async.Instance.Run and return the resulting operation.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Tornevio.Network;
using Tornevio.Threading;

using UnityEngine;

namespace Tornevio.Storage
{
    public class FtpStorage : ExternalStorage
    {
        private FtpClient m_ftp;
        private string m_fileName;

        private FtpStorage(string ftpUrl, string fileName, string user, string password)
        {
            m_ftp = new FtpClient(ftpUrl, user, password);
            m_fileName = fileName;
        }

        public static ExternalStorage Create(string ftpUrl, string fileName, string user, string password)
        {
            return new FtpStorage(ftpUrl, fileName, user, password);
        }

        private static string GetTempStoragePath()
        {
            // A GUID in the name keeps separate syncs from sharing one temp file.
            return Path.Combine(Path.GetTempPath(), Logs.Fmt("ftp_sync-{0}", Guid.NewGuid()));
        }

        private static DataStorage CreateTempStorage(string path)
        {
            return SqliteStorage.Create(path);
        }

        private static void CleanupTemp(string tempPath)
        {
            if (File.Exists(tempPath))
            {
                try
                {
                    File.Delete(tempPath);
                    Debug.Log(Logs.Fmt("Temp cleanup: {0}",tempPath));
                }
                catch (Exception e)
                {
                    Debug.Log(Logs.Fmt("Fail to cleanup temp file [{0}] : {1}", tempPath, e.Message));
                }
            }
        }

        /// <summary>
        /// Copies inside one transaction on the destination, which is expected to implement
        /// ITransactionalDataStorage. Paths for which the source returns null are skipped. On any
        /// failure, the temp file is deleted, the transaction is rolled back and the exception is
        /// rethrown to the caller.
        /// </summary>
        private static void StorageCopy(DataStorage source,DataStorage destination,string tempPath,IEnumerable<string> paths)
        {
            var t = destination as ITransactionalDataStorage;
            t.BeginTransaction();
            try
            {
                foreach (var path in paths)
                {
                    var content = source.Read(path);
                    if (content != null)
                    {
                        destination.Write(path, content);
                    }
                }
                t.Commit();
            }
            catch(Exception)
            {
                CleanupTemp(tempPath);
                t.Rollback();
                throw;
            }
        }

        private IEnumerator UploadFileAsync(byte[] content)
        {
            var uploadOp = m_ftp.UploadFile(m_fileName, content);
            yield return Async.Wait(uploadOp);
            // The upload result is the coroutine's last yielded value, which SyncOutAsync reads
            // back as uploadOp.Result.
            yield return uploadOp.Result;
        }

        private IEnumerator SyncOutAsync(DataStorage storage, IEnumerable<string> paths)
        {
            var tempPath = GetTempStoragePath();
            // Disposing the temp storage closes its SQLite connection before the file is read and
            // deleted below.
            using (DataStorage tempStorage = CreateTempStorage(tempPath))
            {
                StorageCopy(storage, tempStorage, tempPath, paths);
            }

            var content = File.ReadAllBytes(tempPath);

            CleanupTemp(tempPath);

            var uploadOp = Async.Instance.Run<bool>(() => { return UploadFileAsync(content);});
            yield return Async.Wait(uploadOp);
            var uploaded = uploadOp.Result;
            // A failed upload cancels the operation with a message naming the remote file.
            if (!uploaded)
            {
                yield return Async.Cancel(Logs.Fmt("Fail to upload ({0})", m_fileName));
            }
            yield return VoidType.Value;
        }

        public override IAsyncOpBase<VoidType> SyncOut(DataStorage storage, IEnumerable<string> paths)
        {
            return Async.Instance.Run<VoidType>(()=> { return SyncOutAsync(storage, paths); });
        }

        private IEnumerator DownloadFileAsync()
        {
            var downloadOp = m_ftp.DownloadFile(m_fileName);
            yield return Async.Wait(downloadOp);
            byte[] result = null;
            try
            {
                result = downloadOp.Result;
            }
            catch(Exception)
            {
                throw;
            }
            yield return result;
        }

        private IEnumerator SyncInAsync(DataStorage storage, IEnumerable<string> paths)
        {
            var tempPath = GetTempStoragePath();
            var getRemoteFile = Async.Instance.Run<byte[]>(() => { return DownloadFileAsync(); });
            yield return Async.Wait(getRemoteFile);

            var remoteContent = getRemoteFile.Result;

            // The downloaded bytes are written out as a database file so CreateTempStorage can
            // open it. Because the file already exists, no new table is created in it.
            File.WriteAllBytes(tempPath, remoteContent);
            using (DataStorage tempStorage = CreateTempStorage(tempPath))
            {
                StorageCopy(tempStorage, storage, tempPath, paths);
            }

            CleanupTemp(tempPath);
            yield return VoidType.Value;
        }

        public override IAsyncOpBase<VoidType> SyncIn(DataStorage storage, IEnumerable<string> paths)
        {
            return Async.Instance.Run<VoidType>(() => { return SyncInAsync(storage, paths); });
        }
    }
}
