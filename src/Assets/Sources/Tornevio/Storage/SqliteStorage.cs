/*
 * Stores byte blobs keyed by path in one SQLite table, with a cached size and MD5 string per row,
 * and adds SQL transactions through TransactionalDataStorage. The connection is opened in the
 * constructor, which creates the file and table when the file does not exist yet. Dispose or the
 * finalizer releases it. Reads check existence before opening a row, while Open itself inserts an
 * empty row for an unknown path, so reading a missing path does not create one.
 */
using System;
using System.IO;

using SQLite;

namespace Tornevio.Storage
{
    public class SqliteStorage : TransactionalDataStorage
    {
        private string m_path;
        private SQLiteConnection m_connection;
        private bool m_isReleased = false;

        /// <summary>
        /// The class and property names match the table and columns in the CREATE TABLE statement
        /// in InitializeStructure.
        /// </summary>
        [Table("default_storage")]
        public class StorageRow
        {
            [PrimaryKey, Unique]
            public string path { get; set; }
            public long cached_size { get; set; }
            public string cached_md5 { get; set; }
            public byte[] data { get; set; }
        }

        private SqliteStorage(string path)
        {
            m_path = path;
            m_connection = GetConnection();
        }

        public static DataStorage Create(string path)
        {
            return new SqliteStorage(path);
        }

        /// <summary>
        /// Opens on demand whenever the connection is null, so any method that goes through here
        /// reopens a connection released by Dispose.
        /// </summary>
        private SQLiteConnection GetConnection()
        {
            if (m_connection == null)
            {
                SQLiteOpenFlags flags = File.Exists(m_path) ?
                    SQLiteOpenFlags.ReadWrite
                    : SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite;
                m_connection = new SQLiteConnection(m_path, flags, false);
                // The table is created only for a file this call has just created; an existing
                // file is expected to have it already.
                if ((flags & SQLiteOpenFlags.Create) != 0)
                {
                    UnityEngine.Debug.Log(Logs.Fmt("Create new storage file: '{0}'",m_path));
                    InitializeStructure(m_connection);
                }
            }
            return m_connection;
        }

        private static void InitializeStructure(SQLiteConnection connection)
        {
            try
            {
                var createCmd = @"
CREATE TABLE 'default_storage' ( 
		path  VARCHAR( 140 )  PRIMARY KEY NOT NULL,
		cached_size BIGINT,
		cached_md5  VARCHAR( 140 ),
		data BLOB 
);";

                connection.Execute(createCmd);
            }
            catch(Exception e)
            {
                UnityEngine.Debug.LogError("Fail to initialize sqlite database");
                throw e;
            }
        }

        /// <summary>
        /// Releases the connection if the object was never disposed; DoDispose suppresses this
        /// finalizer.
        /// </summary>
        ~SqliteStorage()
        {
            ReleaseConnection();
        }

        private void ReleaseConnection()
        {
            if (m_connection != null)
            {
                m_connection.Dispose();
                m_connection = null;
            }
        }

        protected override void DoDispose()
        {
            ReleaseConnection();
            GC.SuppressFinalize(this);
        }

        public bool IsValid
        {
            get { return m_connection != null; }
        }

        public void Validate()
        {
            if (!IsValid)
            {
                throw new InvalidOperationException("SQLite connection is disposed or not initialized");
            }
        }

        public override bool Exists(string path)
        {
            var connection = GetConnection();
            // path is the primary key, so the count is either 0 or 1.
            return connection.ExecuteScalar<int>("select count(path) as result from default_storage where path = ?", path) == 1;
        }

        /// <summary>
        /// Works as get-or-create: a missing path gets a new row with zero size, an empty MD5 and
        /// null data, inserted at once.
        /// </summary>
        public StorageRow Open(string path)
        {
            StorageRow result = null;

            var connection = GetConnection();

            var resultSet = connection.Query<StorageRow>("select * from default_storage where path = ?", path);
            if (resultSet.Count == 0)
            {
                result = new StorageRow()
                {
                    path = path,
                    cached_size = 0,
                    cached_md5 = String.Empty,
                    data = null
                };
                connection.Insert(result);
            }
            else
            {
                result = resultSet[0];
            }

            return result;
        }

        protected override byte[] ReadInternal(string path)
        {
            // Existence is checked first, so reading a missing path returns null instead of
            // inserting an empty row through Open.
            return Exists(path) ? Open(path).data : null;
        }

        /// <summary>
        /// For the listed result codes, a rollback is issued before the exception is rethrown;
        /// every other error is rethrown unchanged.
        /// </summary>
        private static void BeginTransaction(SQLiteConnection connection)
        {
            try
            {
                connection.Execute("begin transaction");
            }
            catch(Exception e)
            {
                SQLiteException sqlError = e as SQLiteException;
                if (sqlError != null)
                {
                    switch (sqlError.Result)
                    {
                        case SQLite3.Result.Busy:
                        case SQLite3.Result.NoMem:
                        case SQLite3.Result.Interrupt:
                        case SQLite3.Result.IOError:
                        case SQLite3.Result.Full:
                            Rollback(connection);
                            break;
                    }
                }
                throw;
            }
        }

        private static void Rollback(SQLiteConnection connection)
        {
            connection.Execute("rollback");
        }

        private static void Commit(SQLiteConnection connection)
        {
            connection.Execute("commit");
        }

        protected override void WriteInternal(string path, byte[] data)
        {
            var connection = GetConnection();
            try
            {
                var row = Open(path);
                // The row takes its own copy of the bytes, and size and MD5 are computed from that
                // copy before the single Update writes all of them.
                row.data = new byte[data.Length];
                Array.Copy(data, row.data, data.Length);
                row.cached_size = data.Length;
                row.cached_md5 = Utils.FormatBytesAsString(Utils.GetMD5().ComputeHash(row.data));
                connection.Update(row);
            }
            catch(Exception)
            {
                throw;
            }
        }

        public override void Delete(string path)
        {
            var connection = GetConnection();
            connection.Execute("delete from default_storage where path = ?", path);
        }

        public override string[] GetAllDataAtPath(string path)
        {
            var connection = GetConnection();
            // Matches paths by prefix. Backslash, % and _ are escaped so they match literally; for
            // path "save_1" the pattern is "save\_1%", which matches "save_1/slot" but not
            // "saveX1".
            var resultSet = connection.Query<StorageRow>("select * from default_storage where path like ? escape '\\'",
                Logs.Fmt("{0}%",path.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_")));

            var result = FUtils.Map(resultSet, (StorageRow r) => { return r.path; });
            return result.ToArray();
        }

        protected override void BeginTransactionInternal()
        {
            var connection = GetConnection();
            BeginTransaction(connection);
        }

        protected override void RollbackInternal()
        {
            var connection = GetConnection();
            Rollback(connection);
            // Clears the base class's transaction flag only after the rollback statement has run;
            // if the statement throws, the flag stays set.
            TransactionIsFinished();
        }

        protected override void CommitInternal()
        {
            var connection = GetConnection();
            Commit(connection);
            TransactionIsFinished();
        }
    }
}
