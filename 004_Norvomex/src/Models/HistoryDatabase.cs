/*
 * Builds SQL text fragments for a transfer history table and reads its rows back into
 * HistoryRecord objects. The column definitions, the value list built from a record and the
 * reader's column ordinals share one fixed column order, so all three must change together.
 * Timestamps are written as invariant yyyy-MM-dd HH:mm:ss text, the same format the date filter
 * compares against. Errors are logged and lead to partial or empty results rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Text;
using Norvomex.Common.Log;
using Norvomex.Helper;

namespace Norvomex.Models
{
    ///TABLE Records
    ///|Guid varchar(128) | NOT NULL PRIMARY KEY UNIQUE | Timestamp datetime | NOT NULL | Role integer | NOT NULL | 
    /// DeviceName varchar(128) | NOT NULL | DeviceAvatar integer | NOT NULL | ItemType integer | NOT NULL |
    /// ItemSize interger64 | NOT NULL | ItemFullPath varchar(512) | NOT NULL|
    internal class HistoryDatabase
    {
        public static string TableName
        {
            get { return "Records"; }
        }

        /// <summary>
        /// Column definitions for a CREATE TABLE statement, in the same order as the values from
        /// ConstructTableRowData and the ordinals read in ParseRecordsFromDataReader.
        /// </summary>
        public static string TableRowStructure
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("Guid            varchar(128)    NOT NULL    PRIMARY KEY UNIQUE,");
                builder.Append("Timestamp       datetime        NOT NULL,");
                builder.Append("Role            integer         NOT NULL,");
                builder.Append("DeviceName      varchar(128)    NOT NULL,");
                builder.Append("DeviceAvatar    integer         NOT NULL,");
                builder.Append("ItemType        integer         NOT NULL,");
                builder.Append("ItemSize        interger64      NOT NULL,");
                builder.Append("ItemFullPath    varchar(512)    NOT NULL");
                return builder.ToString();
            }
        }

        /// <summary>
        /// Builds a comma-separated value list for an INSERT, in table column order. Text values
        /// are quoted with embedded single quotes doubled, enums are written as integers and the
        /// size as a plain number. If reading a property throws part way through, the text built so
        /// far is returned.
        /// </summary>
        public static string ConstructTableRowData(HistoryRecord record)
        {
            StringBuilder builder = new StringBuilder();

            try
            {
                Logger.LogMethodEntry();

                builder.AppendFormat("'{0}',", EscapeSqlText(record.Guid));
                // Fixed-width, year-first text sorts in the same order as time, which the >
                // comparison in ConstructTableQueryCondition relies on.
                builder.AppendFormat("'{0}',", record.Timestamp.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                builder.AppendFormat("{0},", (Int32) record.Role);
                builder.AppendFormat("'{0}',", EscapeSqlText(record.DeviceName));
                builder.AppendFormat("{0},", (Int32) record.DeviceAvatar);
                builder.AppendFormat("{0},", (Int32) record.ItemType);
                builder.AppendFormat("{0},", record.ItemSize);
                builder.AppendFormat("'{0}'", EscapeSqlText(record.ItemFullPath));

                Logger.LogMethodExit();
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Null becomes an empty string, and it's becomes it''s, so the quote stays inside the SQL
        /// literal.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return null == value ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds a WHERE clause that keeps records newer than timestamp minus the span. For
        /// example, a span of 7 from noon keeps rows after noon seven days earlier. A span too
        /// large for the date range makes the TimeSpan or the subtraction throw; this is logged and
        /// returns an empty string.
        /// </summary>
        public static string ConstructTableQueryCondition(DateTime timestamp, uint spanInDays)
        {
            string rtStr = "";

            try
            {
                Logger.LogMethodEntry();

                TimeSpan timeSpan = new TimeSpan((Int32) spanInDays, 0, 0, 0);
                DateTime spanDateTime = timestamp - timeSpan;

                // A span of 0 leaves the time unchanged, so no clause is produced and every record
                // matches.
                if (spanDateTime == timestamp)
                {
                    rtStr = "";
                }
                else
                {
                    rtStr = string.Format("WHERE Timestamp>'{0}'", spanDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                }

                Logger.LogMethodExit();
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message);
            }

            return rtStr;
        }

        /// <summary>
        /// Reads every row into a HistoryRecord by ordinals 0 to 7, casting stored integers back to
        /// their enum types. The reader is closed in every case. A null reader gives an empty list,
        /// and a row that fails to read ends the loop, returning the records read so far.
        /// </summary>
        public static ICollection<HistoryRecord> ParseRecordsFromDataReader(SQLiteDataReader reader)
        {
            ICollection<HistoryRecord> records = new List<HistoryRecord>();
            try
            {
                Logger.LogMethodEntry();

                while (null != reader && reader.Read())
                {
                    HistoryRecord aRecord = new HistoryRecord();
                    aRecord.Guid = reader.GetString(0);
                    aRecord.Timestamp = reader.GetDateTime(1);
                    aRecord.Role = (ViewModels.ShareRole) reader.GetInt32(2);
                    aRecord.DeviceName = reader.GetString(3);
                    aRecord.DeviceAvatar = (Common.Type.AvatarType) reader.GetInt32(4);
                    aRecord.ItemType = (Share.Adapter.NorvoMexemType) reader.GetInt32(5);
                    aRecord.ItemSize = reader.GetInt64(6);
                    aRecord.ItemFullPath = reader.GetString(7);
                    records.Add(aRecord);
                }

                Logger.LogMethodExit();
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message);
            }
            finally
            {
                if (null != reader)
                {
                    reader.Close();
                }
            }

            return records;
        }
    }
}
