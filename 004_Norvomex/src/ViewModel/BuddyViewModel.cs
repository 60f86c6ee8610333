/*
 * Keeps an observable list of BuddyRecord items in step with BuddyDatabase.Default and shows it
 * sorted by Name through a CollectionViewSource. Commands change the list at once or after a
 * database call, and raise notifications for the loading and empty states. A full reload and
 * removing all records run on the thread pool and send list changes back to the UI thread; add,
 * remove and update call the database on the caller's thread despite their helper names.
 * _UpdateRecord with _GetIndex matches records by Id and only ever inserts clones, so the list
 * never holds the object a caller passed in.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using NLog;
using Norvomex.Helper;
using Norvomex.Model;

namespace Norvomex.ViewModel
{
    /// <summary>
    /// Buddy view model.
    /// </summary>
    public class BuddyViewModel : ViewModelBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region Constructors/Destructor/Initialize/Cleanup
        public BuddyViewModel()
        {
            this._Initialize();
        }

        /// <summary>
        /// Empties and drops the list before disposing the shared database; after this Records is
        /// null, and a command that touches it throws and only logs.
        /// </summary>
        public override void Cleanup()
        {
            this._Cleanup();
            base.Cleanup();
        }

        #endregion

        #region Properties

        public CollectionViewSource RecordsViewSource { get; set; }

        public ObservableCollection<BuddyRecord> Records { get; set; }

        private bool _toTrustAllDevices = false;
        public bool ToTrustAllDeivces {
            get { return this._toTrustAllDevices; }
            set
            {
                // Set returns true only when the value changed, so the extra notification is
                // raised only then; setting the same value raises nothing.
                if (base.Set<bool>("ToTrustAllDeivces", ref this._toTrustAllDevices, value))
                {
                    RaisePropertyChanged("ToTrustAllDeivces");
                }
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance has records in database.
        /// BuddyDatabase.Default.HasRecords 有这个属性
        /// </summary>
        /// <value><c>true</c> if this instance has records in database; otherwise, <c>false</c>.</value>
        public bool HasRecordsInDatabase { get; private set; }

        /// <summary>
        /// False while loading, so the empty-state tip does not show before the background load
        /// fills the list; otherwise true for a null or empty list.
        /// </summary>
        public bool ToShowNoRecordsTipsOnView
        {
            get
            {
                var bRst = false;
                if (IsLoading)
                {
                    bRst = false;
                }
                else
                {
                    bRst = Records == null || !(Records.Count > 0);
                }
                return bRst;
            }
        }

        /// <summary>
        /// An auto property with no notification of its own; the commands raise IsLoading by name
        /// after changing it.
        /// </summary>
        public bool IsLoading { get; set; }

        #endregion


        /// <summary>
        /// 判断id是否已经存在
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool IsTrusted(string id)
        {
            // A linear search by Id over the in-memory list only, not the database; a null Records
            // throws inside the try and gives false.
            var rst = false;
            try
            {
                foreach (var entity in Records)
                {
                    if (entity.Id == id)
                    {
                        rst = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                rst = false;
                Logger.Error("IsTrusted: " + ex.Message);
            }

            return rst;
        }
        #region Commands

        RelayCommand _updateRecordsView;
        public RelayCommand UpdateRecordsView
        {
            get
            {
                // The command is created on first access and cached for later reads.
                return this._updateRecordsView ?? (this._updateRecordsView = new RelayCommand(() =>
                {
                    try
                    {
                        // The list is cleared and IsLoading set before the worker is queued, so
                        // the view shows loading rather than the no-records tip until the worker
                        // finishes.
                        this.Records.Clear();
                        this.RaisePropertyChanged("LastSpanInDays");
                        this.IsLoading = true;
                        this.RaisePropertyChanged("IsLoading");
                        this.RaisePropertyChanged("ToShowNoRecordsTipsOnView");
                        ThreadPool.QueueUserWorkItem(_UpdateRecordsViewInBackground);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("UpdateRecordsView: " + ex.Message);
                    }
                }));
            }
        }


        RelayCommand<BuddyRecord> _addRecord;
        public RelayCommand<BuddyRecord> AddRecord
        {
            get
            {
                return this._addRecord ?? (this._addRecord = new RelayCommand<BuddyRecord>((record) =>
                {
                    try
                    {
                        // Runs on the caller's thread; only the list change is posted to the UI
                        // thread, and only after the database insert succeeds.
                        this._AddRecordInBackground(record);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("AddRecord: " + ex.Message);
                    }
                }));
            }
        }

        RelayCommand<BuddyRecord> _removeRecord;
        public RelayCommand<BuddyRecord> RemoveRecord
        {
            get
            {
                return this._removeRecord ?? (this._removeRecord = new RelayCommand<BuddyRecord>((record) =>
                {
                    try
                    {
                        // The item leaves the list at once, and the notification is raised before
                        // the database delete that follows on the same thread.
                        this.Records.Remove(record);
                        this.RaisePropertyChanged("ToShowNoRecordsTipsOnView");
                        _RemoveRecordInBackground(record);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("RemoveRecord: " + ex.Message);
                    }
                }));
            }
        }

        RelayCommand<BuddyRecord> _updateRecord;
        public RelayCommand<BuddyRecord> UpdateRecord
        {
            get
            {
                return this._updateRecord ?? (this._updateRecord = new RelayCommand<BuddyRecord>((record) =>
                {
                    try
                    {
                        // The database is updated first; only on success is the list entry with
                        // the same Id replaced, or the record appended if no entry has that Id.
                        _UpdateRecordInBackground(record);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("UpdateRecord: " + ex.Message);
                    }
                }));
            }
        }

        RelayCommand _removeAllRecords;
        public RelayCommand RemoveAllRecords
        {
            get
            {
                return this._removeAllRecords ?? (this._removeAllRecords = new RelayCommand(() =>
                {
                    try
                    {
                        // Raised straight away so the tip appears without waiting for the
                        // database.
                        this.Records.Clear();
                        this.RaisePropertyChanged("ToShowNoRecordsTipsOnView");
                        // The list is cleared at once; the background step empties the database.
                        ThreadPool.QueueUserWorkItem(_RemoveAllRecordsInBackground);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("RemoveAllRecords: " + ex.Message);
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
                this.Records = new ObservableCollection<BuddyRecord>();
                this.RecordsViewSource = new CollectionViewSource();
                this.RecordsViewSource.Source = this.Records;
                // Sorting applies to the view, not to Records, so the indices used by _GetIndex
                // follow insertion order.
                this.RecordsViewSource.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        private void _Cleanup()
        {
            try
            {
                if (this.Records != null)
                {
                    this.Records.Clear();
                    this.Records = null;
                }
                BuddyDatabase.Default.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Error("_Cleanup: " + ex.Message);
            }
        }

        private void _UpdateRecordsViewInBackground(object state)
        {
            try
            {
                // The database is read off the UI thread; the list changes only inside the
                // dispatcher call, because an ObservableCollection bound to the view must be
                // changed on its owning thread.
                var records = BuddyDatabase.Default.GetAllRecords();
                this.HasRecordsInDatabase = BuddyDatabase.Default.HasRecords;
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    foreach (var entity in records)
                    {
                        // Each entity is merged by Id, so a record already in the list is
                        // overwritten rather than added twice.
                        _UpdateRecord(this.Records, entity.Clone(), "_UpdateRecordsViewInBackground");
                    }
                    // IsLoading is cleared only on this path; if the read throws, the catch logs
                    // and IsLoading stays true, keeping the no-records tip hidden.
                    this.IsLoading = false;
                    this.RaisePropertyChanged("IsLoading");
                    this.RaisePropertyChanged("HasRecordsInDatabase");
                    this.RaisePropertyChanged("ToShowNoRecordsTipsOnView");
                });
            }
            catch (Exception ex)
            {
                Logger.Error("_UpdateRecordsViewInBackground: " + ex.Message);
            }
        }

        private void _AddRecordInBackground(object state)
        {
            try
            {
                var record = state as BuddyRecord;
                var rst = BuddyDatabase.Default.AddRecord(record);
                // A failed insert leaves the list unchanged.
                if (rst)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        _UpdateRecord(this.Records, record.Clone(), "_AddRecordInBackground");
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error("_AddRecordInBackground： " + ex.Message);
            }
        }

        private void _RemoveRecordInBackground(object state)
        {
            try
            {
                var record = state as BuddyRecord;
                var rst = BuddyDatabase.Default.RemoveRecord(record);
                if (rst)
                {
                    // With isAdd false the entry with this Id is removed if one is still there,
                    // and nothing is ever added; this runs on the caller's thread, not through the
                    // dispatcher.
                    _UpdateRecord(this.Records, record, "_AddRecordInBackground", false);
                }
                // HasRecords is read after the delete so the flag reflects it; only the
                // notification goes to the UI thread.
                this.HasRecordsInDatabase = BuddyDatabase.Default.HasRecords;
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    this.RaisePropertyChanged("HasRecordsInDatabase");
                });
            }
            catch (Exception ex)
            {
                Logger.Error("_RemoveRecordInBackground: " + ex.Message);
            }
        }

        private void _UpdateRecordInBackground(object state)
        {
            try
            {
                var record = state as BuddyRecord;
                var rst = BuddyDatabase.Default.UpdateRecord(record);
                if (rst)
                {
                    _UpdateRecord(this.Records, record, "_AddRecordInBackground");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("_UpdateRecordInBackground: " + ex.Message);
            }
        }

        private void _RemoveAllRecordsInBackground(object state)
        {
            try
            {
                // Deletes one record at a time from a fresh read; a false result is ignored, but
                // an exception stops the loop and is logged.
                foreach (var record in BuddyDatabase.Default.GetAllRecords())
                {
                    BuddyDatabase.Default.RemoveRecord(record);
                }
                this.HasRecordsInDatabase = BuddyDatabase.Default.HasRecords;
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    this.RaisePropertyChanged("HasRecordsInDatabase");
                });
            }
            catch (Exception ex)
            {
                Logger.Error("_RemoveAllRecordsInBackground: " + ex.Message);
            }
        }

        /// <summary>
        /// 如果在集合中存在相同的id，则覆盖；
        /// 如果在集合中不存在相同的id，
        /// a) isAdd == true，则添加
        /// b) isAdd == false，不操作。
        /// </summary>
        /// <param name="records">Records.</param>
        /// <param name="updatedRecord">Updated record.</param>
        /// <param name="parentName">Parent name.</param>
        /// <param name="isAdd">If set to <c>true</c> is add.</param>
        private bool _UpdateRecord(ObservableCollection<BuddyRecord> records, BuddyRecord updatedRecord, string parentName, bool isAdd = true)
        {
            var rst = false;
            try
            {
                // Cases by isAdd and Id presence: present and true replaces at that index, present
                // and false removes, absent and true appends, absent and false does nothing.
                // Example: list [A, B] with B' for Id B and isAdd true gives [A, B'].
                var index = _GetIndex(records, updatedRecord.Id);
                if (index >= 0)  // 包含某个值
                {
                    if (isAdd)
                    {
                        records[index] = updatedRecord.Clone();
                    }
                    else
                    {
                        records.RemoveAt(index);
                    }
                }
                else
                {
                    if (isAdd)
                    {
                        records.Add(updatedRecord.Clone());
                    }
                }
            }
            catch (Exception ex)
            {
                rst = false;
                Logger.Error(parentName + "-->_UpdateRecord: " + ex.Message);
            }
            // Returns false in every case; the callers here ignore the value.
            return rst;
        }

        /// <summary>
        /// 获取id所在对象的索引值，如果不存在，则返回-1。
        /// </summary>
        /// <returns>The index.</returns>
        /// <param name="records">Records.</param>
        /// <param name="id">Identifier.</param>
        private int _GetIndex(ObservableCollection<BuddyRecord> records, string id)
        {
            var rst = -1;
            try
            {
                // Iterates this.Records, which every caller also passes as records; gives the
                // position of the first matching Id, or -1 if none matches or the list is null.
                foreach (var entity in this.Records)
                {
                    if (entity.Id == id)
                    {
                        rst = this.Records.IndexOf(entity);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                rst = -1;
                Logger.Error("_GetIndex: " + ex.Message);
            }
            return rst;
        }

        #endregion
    }
}
