/*
 * Stores known devices as BuddyRecord rows in the SQLite table TrustedDevices through
 * SQLiteDatabaseHelper. Row values are built as one quoted literal string in the order Id, Avatar,
 * Name, Timestamp. That order matches both the schema and the column indexes read back in
 * _ParseRecordsFromDataReader, so all three must change together. The read and write methods
 * reopen the helper if Dispose cleared it. Their errors are logged and turned into false or an
 * empty collection rather than thrown. UpdateRecord is a remove followed by an add, done under a
 * lock on the instance.
 */
using NLog;
using Norvomex.Foundation.Core;
using Norvomex.Model;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Text;

namespace Norvomex.Helper
{
    /// <summary>
    /// 保存已知设备的数据库
    /// </summary>
    internal class BuddyDatabase
    {
        /// <summary>
        /// Created on the first read of Default, on Buddy.db under
        /// ConfigurationManager.DataLocation, and reused after that.
        /// </summary>
        private static BuddyDatabase _defaultInstance = null;

        /// <summary>
        /// 获取保存已知设备的默认数据库单例对象
        /// </summary>
        public static BuddyDatabase Default
        {
            get
            {
                if (_defaultInstance == null)
                {
                    _defaultInstance = new BuddyDatabase(_DefaultDatabaseFileFullPath);
                }
                return _defaultInstance;
            }
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static string _DefaultDatabaseFileFullPath
        {
            get { return Path.Combine(ConfigurationManager.DataLocation, "Buddy.db"); }
        }

        /// <summary>
        /// 获取数据表名
        /// </summary>
        private static string _TableName
        {
            get { return "TrustedDevices"; }
        }

        /// <summary>
        /// 获取数据表结构
        /// </summary>
        private static string _TableRowStructure
        {
            // Column definitions only, joined without line breaks. Id is the primary key that
            // RemoveRecord and UpdateRecord match on.
            get
            {
                StringBuilder _temp_tableRowStructure =
                    new StringBuilder();
                _temp_tableRowStructure.Append(
                    "Id              varchar(128)    NOT NULL    PRIMARY KEY UNIQUE,");
                _temp_tableRowStructure.Append(
                    "Avatar          integer         NOT NULL,");
                _temp_tableRowStructure.Append(
                    "Name            varchar(128)    NOT NULL,");
                _temp_tableRowStructure.Append(
                    "Timestamp       datetime        NOT NULL");

                return _temp_tableRowStructure.ToString();
            }
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value">原始值</param>
        /// <returns>转义后的值</returns>
        private static string _EscapeSqlValue(string value)
        {
            // Doubles each single quote so the value fits inside a quoted SQL literal, e.g. it's
            // becomes it''s. Null stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 构建数据表行数据
        /// </summary>
        /// <param name="record">备案文件记录</param>
        /// <returns>数据表行数据</returns>
        private static string _ConstructTableRowData(BuddyRecord record)
        {
            var _temp_tableRowData = new StringBuilder();

            try
            {
                // A null Id or Name is formatted as the empty literal ''. If an exception is
                // thrown, the text appended before it is still returned.
                _temp_tableRowData.AppendFormat("'{0}',", _EscapeSqlValue(record.Id));
                // The avatar enum is stored as its integer value, which the reader casts back
                // after GetInt32.
                _temp_tableRowData.AppendFormat("'{0}',", (Int32)record.Avatar);
                _temp_tableRowData.AppendFormat("'{0}',", _EscapeSqlValue(record.Name));
                // The invariant culture and a 24-hour pattern keep the stored text independent of
                // the user's locale.
                _temp_tableRowData.AppendFormat("'{0}'", record.Timestamp.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
            return _temp_tableRowData.ToString();
        }

        /// <summary>
        /// 构建数据表查询行条件
        /// </summary>
        /// <param name="record">备案文件记录</param>
        /// <returns>数据表查询行条件</returns>
        private static string _ConstructTableQueryCondition(BuddyRecord record)
        {
            var _temp_tableQueryCondition = "";

            try
            {
                if (record != null)
                {
                    // A null record yields an empty condition, which GetAllRecords passes so the
                    // query has no WHERE clause.
                    _temp_tableQueryCondition = string.Format("WHERE Id='{0}'", _EscapeSqlValue(record.Id));
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
            return _temp_tableQueryCondition;
        }

        /// <summary>
        /// 依据SQLite数据读取器"reader"构建已备案的设备对象
        /// </summary>
        private static ICollection<BuddyRecord> _ParseRecordsFromDataReader(SQLiteDataReader reader)
        {
            ICollection<BuddyRecord> records = new List<BuddyRecord>();

            try
            {
                // Reads by column position 0 to 3, so the table columns must stay in the order Id,
                // Avatar, Name, Timestamp. A null reader gives an empty collection.
                while (reader != null && reader.Read())
                {
                    var record = new BuddyRecord();

                    record.Id        = reader.GetString(0);
                    record.Avatar    = (CoreAvatar)reader.GetInt32(1);
                    record.Name      = reader.GetString(2);
                    record.Timestamp = reader.GetDateTime(3);

                    records.Add(record);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
            finally
            {
                // Closed on an exception too; any rows read so far are still returned.
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return records;
        }

        /// <summary>
        /// 根据传入的已知设备数据库文件路径初始化构造已知设备的实例
        /// </summary>
        /// <param name="databaseFileFullPath">已知设备的数据库文件路径</param>
        public BuddyDatabase(string databaseFileFullPath)
        {
            _Initialize(databaseFileFullPath);
        }

        /// <summary>
        /// 释放数据库资源
        /// </summary>
        public void Dispose()
        {
            _Cleanup();
        }

        /// <summary>
        /// Returns false after Dispose without reopening the helper, unlike the methods below.
        /// </summary>
        public bool HasRecords
        {
            get
            {
                if (_SQLiteDatabase == null)
                {
                    return false;
                }
                return _SQLiteDatabase.HasRowsInTable();
            }
        }

        /// <summary>
        /// 获取已备案的所有设备
        /// </summary>
        /// <returns>备案文件记录集</returns>
        public ICollection<BuddyRecord> GetAllRecords()
        {
            ICollection<BuddyRecord> records = new List<BuddyRecord>();

            try
            {
                if (_SQLiteDatabase == null)
                {
                    // Reopens the helper if Dispose cleared it, on the path given to the constructor.
                    _SQLiteDatabase = SQLiteDatabaseHelper.GetInstance(_DatabaseFileFullPath, _TableName, _TableRowStructure);
                }
                // An exception thrown outside the parse leaves the empty list created above as the
                // result.
                records = _ParseRecordsFromDataReader(_SQLiteDatabase.QueryDataFromTable(_ConstructTableQueryCondition(null)));
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
            return records;
        }

        /// <summary>
        /// 插入一个新备案过的设备
        /// </summary>
        /// <param name="record">备案文件记录</param>
        /// <returns>是否成功</returns>
        public bool AddRecord(BuddyRecord record)
        {
            Boolean _temp_result = false;

            try
            {
                // The lock is on the instance. UpdateRecord holds the same lock, and Monitor locks
                // are reentrant, so this nested call does not block.
                lock (this)
                {
                    if (_SQLiteDatabase == null)
                    {
                        _SQLiteDatabase = SQLiteDatabaseHelper.GetInstance(_DatabaseFileFullPath, _TableName, _TableRowStructure);
                    }
                    // A null record produces empty row text rather than an exception, because
                    // _ConstructTableRowData catches the error. The result then comes from the
                    // helper.
                    _temp_result = _SQLiteDatabase.AddRowDataToTable(_ConstructTableRowData(record));
                }
            }
            catch (Exception e)
            {
                _temp_result = false;
                Logger.Error(e.Message);
            }
            return _temp_result;
        }

        /// <summary>
        /// 移除指定的备案设备
        /// </summary>
        /// <param name="record">备案文件记录</param>
        /// <returns>是否成功</returns>
        public bool RemoveRecord(BuddyRecord record)
        {
            Boolean _temp_result = false;

            try
            {
                // Reopens the helper if Dispose cleared it.
                if (_SQLiteDatabase == null)
                {
                    _SQLiteDatabase = SQLiteDatabaseHelper.GetInstance(_DatabaseFileFullPath, _TableName, _TableRowStructure);
                }
                // Matches on the Id column only. A null record throws here, and the catch returns
                // false.
                _temp_result = _SQLiteDatabase.RemoveRowDataFromTable("Id", record.Id);
            }
            catch (Exception e)
            {
                _temp_result = false;
                Logger.Error(e.Message);
            }
            return _temp_result;
        }

        public bool UpdateRecord(BuddyRecord record)
        {
            Boolean _temp_result = false;

            try
            {
                lock (this)
                {
                    // The result of the remove is not checked, and only the add decides the return
                    // value. Removing first keeps the add from meeting the existing primary key
                    // Id.
                    RemoveRecord(record);
                    _temp_result = AddRecord(record);
                }
            }
            catch (Exception e)
            {
                _temp_result = false;
                Logger.Error(e.Message);
            }

            return _temp_result;
        }

        /// <summary>
        /// 根据传入的的已知设备数据库文件路径初始化已知设备的实例
        /// </summary>
        /// <param name="databaseFileFullPath">备案文件的数据库文件路径</param>
        private void _Initialize(string databaseFileFullPath)
        {
            try
            {
                // The path is kept even if opening fails, so later calls can retry GetInstance on
                // it.
                _DatabaseFileFullPath = databaseFileFullPath;
                if (_SQLiteDatabase == null)
                {
                    // The path argument is stored and the helper is opened on it.
                    _SQLiteDatabase = SQLiteDatabaseHelper.GetInstance(_DatabaseFileFullPath, _TableName, _TableRowStructure);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        /// <summary>
        /// 清除相关数据
        /// </summary>
        private void _Cleanup()
        {
            try
            {
                if (_SQLiteDatabase != null)
                {
                    _SQLiteDatabase.Dispose();
                    // Setting the field to null is what makes later calls reopen the helper and
                    // what makes HasRecords report false.
                    _SQLiteDatabase = null;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        /// <summary>
        /// Set once by _Initialize and used for every reopen.
        /// </summary>
        private string _DatabaseFileFullPath { get; set; }
        private SQLiteDatabaseHelper _SQLiteDatabase { get; set; }
    }
}
