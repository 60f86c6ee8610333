using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Data;

using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;

using Norvomex.Common.Log;
using Norvomex.Foundation.Core;
using Norvomex.Helper;
using Norvomex.Models;
using Norvomex.Updater.ViewModels;

namespace Norvomex.ViewModels
{
    /// <summary>
    /// The transfer history: the records of the Records table in History.db under the data
    /// folder, newest first. AddRecord and RemoveRecord change the table and the shown list
    /// together.
    /// </summary>
    public class HistoryViewModel : NorvomexViewModelBase
    {
        #region Constructors

        public HistoryViewModel()
        {
            this._Initialize();
        }

        #endregion

        #region Public Methods

        public override void Cleanup()
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                if (this._database != null)
                {
                    this._database.Dispose();
                    this._database = null;
                }

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
            }

            base.Cleanup();
        }

        #endregion

        #region Public Properties

        public ObservableCollection<HistoryRecord> HistroyRecords { get; private set; }

        public CollectionViewSource HistroyRecordsViewSource { get; private set; }

        public RelayCommand<HistoryRecord> AddRecord
        {
            get
            {
                return this._addRecord ?? (this._addRecord = new RelayCommand<HistoryRecord>(record =>
                {
                    try
                    {
                        Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                        if (this._Database.AddRowDataToTable(HistoryDatabase.ConstructTableRowData(record)))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => this.HistroyRecords.Insert(0, record));
                        }

                        Logger.LogMethodExit(LOGSEVERITY.DEBUG);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
                    }
                }));
            }
        }

        public RelayCommand<HistoryRecord> RemoveRecord
        {
            get
            {
                return this._removeRecord ?? (this._removeRecord = new RelayCommand<HistoryRecord>(record =>
                {
                    try
                    {
                        Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                        if (this._Database.RemoveRowDataFromTable("Guid", record.Guid))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => this.HistroyRecords.Remove(record));
                        }

                        Logger.LogMethodExit(LOGSEVERITY.DEBUG);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
                    }
                }));
            }
        }

        #endregion

        #region Private Methods

        private void _Initialize()
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);

                this.HistroyRecords = new ObservableCollection<HistoryRecord>();
                this.HistroyRecordsViewSource = new CollectionViewSource() { Source = this.HistroyRecords };

                // A span of 0 days reads every record.
                var records = HistoryDatabase.ParseRecordsFromDataReader(
                    this._Database.QueryDataFromTable(HistoryDatabase.ConstructTableQueryCondition(DateTime.Now, 0)));
                foreach (var record in records.OrderByDescending(r => r.Timestamp))
                {
                    this.HistroyRecords.Add(record);
                }

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
            }
        }

        #endregion

        private SQLiteDatabaseHelper _Database
        {
            get
            {
                if (this._database == null)
                {
                    Directory.CreateDirectory(ConfigurationManager.DataLocation);
                    this._database = SQLiteDatabaseHelper.GetInstance(
                        Path.Combine(ConfigurationManager.DataLocation, "History.db"), HistoryDatabase.TableName, HistoryDatabase.TableRowStructure);
                }

                return this._database;
            }
        }

        #region Member Variables

        private SQLiteDatabaseHelper _database;
        private RelayCommand<HistoryRecord> _addRecord;
        private RelayCommand<HistoryRecord> _removeRecord;

        #endregion
    }
}
