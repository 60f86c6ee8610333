/*
 * Groups the items sent or received in one transfer under an ID and a fixed capacity, and derives
 * the session's status, total length and elapsed time from those items. AddItem keeps the
 * top-level items and a flattened list of every file, including files nested in directories, and
 * links each item back to this session.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norvomex.Foundation.Core
{
	class CoreSession
	{
		private readonly IList<CoreItemInfo> items = new List<CoreItemInfo>();
		private readonly IList<CoreFileInfo> files = new List<CoreFileInfo>();

		internal CoreSession(CoreContext context, string id, long capacity)
		{
			if (context == null) throw new ArgumentNullException("context");
			if (string.IsNullOrEmpty(id)) throw new ArgumentNullException("id");
			if (capacity <= 0) throw new ArgumentNullException("capacity");

			Context = context;
			ID = id;
			Capacity = capacity;
		}

		internal string ID { get; private set; }

		internal CoreContext Context { get; set; }

		internal CoreSessionStatus Status
		{
			get
			{

				// Until Capacity items have been added, the session stays Pending whatever their
				// states; for example, capacity 3 with two Transferred items is still Pending. An
				// empty session always lands here, since the constructor requires a capacity above
				// zero.
				if (Capacity > items.Count || items.All(item => item.Status == CoreItemStatus.Pending))
				{
					return CoreSessionStatus.Pending;
				}
				if (items.Any(item => item.Status == CoreItemStatus.Transferring || item.Status == CoreItemStatus.Pending))
				{
					return CoreSessionStatus.Transferring;
				}
				if (items.All(item => item.Status == CoreItemStatus.Canceled))
				{
					return CoreSessionStatus.Cancelled;
				}
				// Canceled items count as successful here, so only items in another end state make
				// the session Failed. Successful is also named Completed.
				if (!items.All(IsItemSuccessful))
				{
					return CoreSessionStatus.Failed;
				}
				return CoreSessionStatus.Successful;
			}
		}

		private bool IsItemSuccessful(CoreItemInfo item)
		{
			return item.Status == CoreItemStatus.Transferred || item.Status == CoreItemStatus.Canceled;
		}


		internal IEnumerable<CoreItemInfo> Items
		{
			// Returns a copy, so callers can enumerate it while items are being added.
			get { return items.ToList(); }
		}

		internal IEnumerable<CoreFileInfo> Files
		{
			get { return files.ToList(); }
		}

		internal int ItemsCount
		{
			get { return items.Count; }
		}

		internal long Capacity
		{
			get; private set;
		}

		internal long ItemsLength
		{
			get { return items.Sum(item => item.Length); }
		}

		/// <summary>
		/// Spans from the earliest item begin time to the latest end time; items that begin at
		/// 10:00 and 10:02 and end at 10:05 and 10:03 give five minutes.
		/// </summary>
		internal TimeSpan TimeElapsed
		{
			get
			{
				if (items.Count == 0)
				{
					return TimeSpan.MaxValue;
				}

				var start = DateTime.MaxValue;
				var end = DateTime.MinValue;

				foreach (var item in items)
				{
					if (item.TransferBeginTime < start)
					{
						start = item.TransferBeginTime;
					}
					if (item.TransferEndTime > end)
					{
						end = item.TransferEndTime;
					}
				}

				return end - start;
			}
		}

		internal void AddItem(CoreItemInfo item)
		{
			if (item == null) throw new ArgumentNullException("item");
			// Items beyond Capacity are dropped without an error.
			if (ItemsCount >= Capacity) return;

			items.Add(item);
            item.Session = this;

			ManageFiles(item);
		}

		private void ManageFiles(CoreItemInfo item)
		{
			switch (item.Type)
			{
				case CoreItemType.File:
					var file = (CoreFileInfo)item;
					files.Add(file);
					break;
				case CoreItemType.Directory:
					((CoreDirectoryInfo)item).Children.ForEach(ManageFiles);
					break;
			}
		}

		internal void ClearItems()
		{
			items.Clear();
		}

		internal CoreItemInfo GetItemByID(string id)
		{
			// Searches top-level items only, not directory children, and returns null when no ID
			// matches.
			return Items.FirstOrDefault(item => item.ID == id);
		}
	}
}
