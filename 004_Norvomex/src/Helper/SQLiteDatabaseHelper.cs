/*
 * Wraps one SQLite database file and one table behind a single long-lived connection. GetInstance
 * makes sure the file exists, then builds either a shared instance or a fresh one; construction
 * opens the connection and creates the table from its column definition when it is missing. Each
 * public method runs one command in its own transaction on that connection, logs any error and
 * returns false or null instead of throwing. After Dispose the connection is null, so further
 * calls fail, log, and return false or null.
 */
using System;
using System.IO;
using NLog;
using System.Data;
using System.Data.SQLite;
using Norvomex.Foundation.Exceptions;

namespace Norvomex.Helper
{
    public class SQLiteDatabaseHelper : IDisposable
    {
        #region  Static Variables and Functions

        private static NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shared instance for isSingleton calls; it is created on the first such call and then
        /// kept.
        /// </summary>
        private static SQLiteDatabaseHelper _defaultSQLiteDatabaseHelper = null;

        /// <summary>
        /// Returns null when the file can't be created or construction throws. With isSingleton
        /// set, only the first call's path, table name and structure are used; later singleton
        /// calls get that same instance whatever they pass.
        /// </summary>
        public static SQLiteDatabaseHelper GetInstance(string databaseFileFullPath, string tableName, string tableRowStructure, bool isSingleton = false)
        {
            SQLiteDatabaseHelper databaseHelperInstance = null;
            try
            {
                if (_IsValidDatabaseFileFullPath(databaseFileFullPath))
                {
                    if(isSingleton)
                    {
                        if (_defaultSQLiteDatabaseHelper == null)
                        {
                            _defaultSQLiteDatabaseHelper = new SQLiteDatabaseHelper(databaseFileFullPath, tableName, tableRowStructure);
                        }
                        databaseHelperInstance = _defaultSQLiteDatabaseHelper;
                    }
                    else
                    {
                        databaseHelperInstance = new SQLiteDatabaseHelper(databaseFileFullPath, tableName, tableRowStructure);
                    }
                }
            }
            catch (Exception exp)
            {
                Logger.Error(exp.Message);
            }
            return databaseHelperInstance;
        }

        /// <summary>
        /// Creates an empty file when none exists; SQLite opens a zero-length file as an empty
        /// database. It returns false only if creating the file throws, and an existing file is
        /// accepted as is.
        /// </summary>
        private static bool _IsValidDatabaseFileFullPath(string databaseFileFullPath)
        {
            bool isValid = false;
            try
            {
                if (!File.Exists(databaseFileFullPath))
                {
                    var fileStream = File.Create(databaseFileFullPath);
                    isValid = fileStream != null;
                    // File.Create opens the file without sharing, so the handle is closed at once
                    // to let the later SQLite connection open it.
                    fileStream.Close();
                }
                isValid = true;
            }
            catch (Exception exp)
            {
                isValid = false;
                Logger.Error(exp.Message);
            }
            return isValid;
        }

        #endregion

        #region  SQLite Command Formats

        /// <summary>
        /// In these format strings, the slots receive table names, column names, conditions and row
        /// values as raw SQL text via string.Format. Only the deleted column's value travels as a
        /// parameter.
        /// </summary>
        private static string _FormattedConnectionString
        {
            get
            {
                return "DATA SOURCE={0}";
            }
        }

        private static string _FormattedGetRowCountFromTableCommand
        {
            get
            {
                return "SELECT COUNT(*) FROM {0}";
            }
        }

        private static string _FormattedCreateTableCommand
        {
            get
            {
                // With table 'Items' and structure 'Id TEXT, Name TEXT' this becomes 'CREATE TABLE
                // Items(Id TEXT, Name TEXT)'.
                return "CREATE TABLE {0}({1})";
            }
        }

        private static string _FormattedAddDataToTableCommand
        {
            get
            {
                return "INSERT INTO {0} VALUES({1})";
            }
        }

        private static string _FormattedDeleteDataFromTableCommand
        {
            get
            {
                return "DELETE FROM {0} WHERE {1}=@columnData";
            }
        }

        private static string _FormattedDropTableCommand
        {
            get
            {
                return "DROP TABLE {0}";
            }
        }
        
        private static string _FormattedQueryDataFromTableCommand
        {
            get
            {
                // The second slot takes a whole clause, so a condition such as "WHERE Id='7'" must
                // include the keyword. An empty string returns every row.
                return "SELECT * FROM {0} {1}";
            }
        }

        #endregion

        #region  Instance Variables

        /// <summary>
        /// Path, table name and column definition are set once in _Initialize. Changing them later
        /// alters the SQL text of subsequent commands but not the connection that is already open.
        /// </summary>
        public string _DatabaseFileFullPath { get; set; }

        public string _TableName { get; set; }

        public string _TableRowStructrue { get; set; }

        private SQLiteConnection _Connection { get; set; }

        #endregion

        #region  Lifecycle

        public SQLiteDatabaseHelper(string databaseFileFullPath, string tableName, string tableRowStructure)
        {
            _Initialize(databaseFileFullPath, tableName, tableRowStructure);
        }

        #endregion

        #region  IDisposable Implementation

        public void Dispose()
        {
            _Cleanup();
        }

        #endregion

        #region  Public Methods

        /// <summary>
        /// Returns an open reader that the caller must read and dispose, or null on any error. The
        /// SELECT runs in a transaction that is committed before the reader is returned.
        /// </summary>
        public SQLiteDataReader QueryDataFromTable(string queryCondition)
        {
            SQLiteDataReader dataReader = null;
            try
            {
                using (var transaction = _Connection.BeginTransaction())
                {
                    using (var command = new SQLiteCommand(_Connection))
                    {
                        command.CommandText = string.Format(_FormattedQueryDataFromTableCommand, _TableName, queryCondition);
                        dataReader = command.ExecuteReader();
                    }
                    transaction.Commit();
                }
            }
            catch (Exception exp)
            {
                dataReader = null;
                Logger.Error(exp.Message);
            }
            return dataReader;
        }

        /// <summary>
        /// rowData is the full comma-separated value list, quoted as SQL literals by the caller;
        /// "'7','x'" gives INSERT INTO Items VALUES('7','x'). Returns true only when the insert ran
        /// and committed; a transaction disposed without commit is rolled back.
        /// </summary>
        public bool AddRowDataToTable(string rowData)
        {
            bool isSuccessful = false;
            try
            {
                using (var transaction = _Connection.BeginTransaction())
                {
                    using (var command = new SQLiteCommand(_Connection))
                    {
                        command.CommandText = string.Format(_FormattedAddDataToTableCommand, _TableName, rowData);
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
                isSuccessful = true;
            }
            catch (Exception exp)
            {
                isSuccessful = false;
                Logger.Error(exp.Message);
            }
            return isSuccessful;
        }

        /// <summary>
        /// Deletes every row whose column equals columnData, with columnName inserted as raw text.
        /// A null value is bound as an empty string, so it matches empty-text cells rather than
        /// NULL ones. Zero matching rows still counts as success.
        /// </summary>
        public bool RemoveRowDataFromTable(string columnName, string columnData)
        {
            bool isSuccessful = false;
            try
            {
                using (var transaction = _Connection.BeginTransaction())
                {
                    using (var command = new SQLiteCommand(_Connection))
                    {
                        command.CommandText = string.Format(_FormattedDeleteDataFromTableCommand, _TableName, columnName);
                        command.Parameters.AddWithValue("@columnData", columnData ?? string.Empty);
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
                isSuccessful = true;
            }
            catch (Exception exp)
            {
                isSuccessful = false;
                Logger.Error(exp.Message);
            }
            return isSuccessful;
        }

        /// <summary>
        /// Empties the table by dropping it and recreating it from the stored column definition in
        /// one transaction. If the DROP throws, the uncommitted transaction rolls back. A failed
        /// recreate is caught inside _CreateTableIfNotAvailable, so the commit still runs and false
        /// is returned.
        /// </summary>
        public bool RemoveAllDataFromTable()
        {
            bool isSuccessful = false;
            try
            {
                using (var transaction = _Connection.BeginTransaction())
                {
                    using (var command = new SQLiteCommand(_Connection))
                    {
                        command.CommandText = string.Format(_FormattedDropTableCommand, _TableName);
                        command.ExecuteNonQuery();
                        isSuccessful = _CreateTableIfNotAvailable(command);
                    }
                    transaction.Commit();
                }
            }
            catch (Exception exp)
            {
                isSuccessful = false;
                Logger.Error(exp.Message);
            }
            return isSuccessful;
        }

        /// <summary>
        /// Counts rows with COUNT(*). A missing table or any other error yields false, the same as
        /// an empty table.
        /// </summary>
        public bool HasRowsInTable()
        {
            bool hasRows = false;
            try
            {
                using (var transaction = _Connection.BeginTransaction())
                {
                    using (var command = new SQLiteCommand(_Connection))
                    {
                        command.CommandText = string.Format(_FormattedGetRowCountFromTableCommand, _TableName);

                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            if (reader != null && reader.Read())
                            {
                                hasRows = reader.GetInt32(0) > 0;
                            }
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception exp)
            {
                hasRows = false;
                Logger.Error(exp.Message);
            }
            return hasRows;
        }

        #endregion

        #region  Private Methods

        /// <summary>
        /// The settings are stored before preparing because _PrepareDatabase and the table helpers
        /// read them from the properties.
        /// </summary>
        private void _Initialize(string databaseFileFullPath, string tableName, string tableRowStructure)
        {
            try
            {
                _DatabaseFileFullPath = databaseFileFullPath;
                _TableName = tableName;
                _TableRowStructrue = tableRowStructure;

                if (!_PrepareDatabase())
                {
                    throw new InvalidOperationException("Database could not be prepared: " + databaseFileFullPath);
                }
            }
            catch (Exception exp)
            {
                Logger.Error(exp.Message);
                // Any half-opened connection is released before rethrowing, so a failed
                // constructor leaves no open handle; GetInstance catches the rethrown exception.
                _ReleaseDatabase();
                throw;
            }
        }

        private void _Cleanup()
        {
            try
            {
                _ReleaseDatabase();
            }
            catch (Exception exp)
            {
                Logger.Error(exp.Message);
            }
        }

        /// <summary>
        /// Opens the connection for the instance's lifetime and ensures the table exists, in one
        /// committed transaction. It returns false on any error, leaving the opened connection for
        /// _Initialize to release.
        /// </summary>
        private bool _PrepareDatabase()
        {
            bool isValid = false;

            lock(this)
            {
                try
                {
                    _Connection = new SQLiteConnection(string.Format(_FormattedConnectionString, _DatabaseFileFullPath));
                    _Connection.Open();

                    using (var transaction = _Connection.BeginTransaction())
                    {
                        using (var command = new SQLiteCommand(_Connection))
                        {
                            isValid = _CreateTableIfNotAvailable(command);
                        }
                        transaction.Commit();
                    }
                }
                catch (Exception exp)
                {
                    isValid = false;
                    Logger.Error(exp.Message);
                }
            }

            return isValid;
        }

        /// <summary>
        /// The connection is nulled after disposing, so a second call does nothing.
        /// </summary>
        private void _ReleaseDatabase()
        {
            try
            {
                if (_Connection != null)
                {
                    _Connection.Close();
                    _Connection.Dispose();
                    _Connection = null;
                }
            }
            catch (Exception exp)
            {
                Logger.Error(exp.Message);
            }
        }

        /// <summary>
        /// Reuses the caller's command and overwrites its text. Existence is checked again after
        /// CREATE, so the result reflects the table's real state.
        /// </summary>
        private bool _CreateTableIfNotAvailable(SQLiteCommand command)
        {
            bool isSuccessful = false;
            try
            {
                if (!_IsTableExistent(command))
                {
                    command.CommandText = string.Format(_FormattedCreateTableCommand, _TableName, _TableRowStructrue);
                    command.ExecuteNonQuery();
                }
                isSuccessful = _IsTableExistent(command);
            }
            catch (Exception exp)
            {
                isSuccessful = false;
                Logger.Error(exp.Message);
            }
            return isSuccessful;
        }

        /// <summary>
        /// Probes by running SELECT COUNT(*) on the table. When the table is missing, SQLite
        /// rejects the statement and the caught exception yields false. A first run on a new file
        /// therefore logs one error before the table is created.
        /// </summary>
        private bool _IsTableExistent(SQLiteCommand command)
        {
            bool isTableExistent = false;
            try
            {
                command.CommandText = string.Format(_FormattedGetRowCountFromTableCommand, _TableName);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    isTableExistent = reader != null;
                }
            }
            catch (Exception exp)
            {
                isTableExistent = false;
                Logger.Error(exp.Message);
            }
            return isTableExistent;
        }

        #endregion
    }
    
}
