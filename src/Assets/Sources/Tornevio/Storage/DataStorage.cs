/*
 * Defines the byte-level storage contract. Subclasses supply raw reads, writes, existence checks,
 * deletion and listing, while DataStorage runs the data through a chain of codecs on the way in
 * and out. Extension methods add text access, and ExternalStorage describes asynchronous syncing
 * of chosen paths between a DataStorage and some remote location.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Tornevio.Threading;

namespace Tornevio.Storage
{
    public abstract class DataStorage : IDisposable
    {
        private List<IDataCodec> m_codecs;

        public byte[] Read(string path)
        {
            byte[] result = ReadInternal(path);
            if (m_codecs != null)
            {
                // Codecs are undone in reverse order of Write: with codecs [A, B], Write stores
                // B.Code(A.Code(x)) and Read returns A.Decode(B.Decode(stored)).
                for (int i = m_codecs.Count - 1; i >= 0; i--) { result = m_codecs[i].Decode(result); }
            }
            return result;
        }

        public void Write(string path, byte[] bytes)
        {
            byte[] data = bytes;
            if (m_codecs != null)
            {
                m_codecs.ForEach((IDataCodec c) => { data = c.Code(data); });
            }
            WriteInternal(path, data);
        }

        public abstract bool Exists(string path);
        public abstract void Delete(string path);

        public abstract string[] GetAllDataAtPath(string path);

        protected abstract byte[] ReadInternal(string path);
        protected abstract void WriteInternal(string path, byte[] data);

        /// <summary>
        /// Codecs are appended to the existing chain, so the order of calls sets the coding order;
        /// with no codecs added, bytes pass through unchanged.
        /// </summary>
        public void AddCodecs(IEnumerable<IDataCodec> codecs)
        {
            if (m_codecs == null)
            {
                m_codecs = new List<IDataCodec>();
            }
            m_codecs.AddRange(codecs);
        }

        protected virtual void DoDispose() { }

        /// <summary>
        /// Subclasses release their resources by overriding DoDispose.
        /// </summary>
        public void Dispose()
        {
            this.DoDispose();
        }
    }

    public abstract class ExternalStorage
    {
        public abstract IAsyncOpBase<VoidType> SyncOut(DataStorage storage, IEnumerable<string> paths);
        public abstract IAsyncOpBase<VoidType> SyncIn(DataStorage storage, IEnumerable<string> paths);
    }

    public static class StorageExtension
    {
        public static string ReadText(this DataStorage storage, string path)
        {
            var bytes = storage.Read(path);
            // A null result from Read is passed on as null rather than converted to a string.
            return bytes == null ? null : Utils.StringFromBytes(bytes);
        }

        public static void WriteText(this DataStorage storage, string path, string text)
        {
            var data = Utils.StringToBytes(text);
            storage.Write(path, data);
        }
    }

    public static class StorageUtils
    {
        public static IAsyncOpBase<VoidType> Copy(DataStorage source, string sourcePath, DataStorage destination, string destinationPath)
        {
            return null;
        }
    }
}
