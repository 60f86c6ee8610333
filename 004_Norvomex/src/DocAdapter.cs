using System;
using System.Linq;
using Android.Widget;
using Java.Lang;
using Android.App;
using Android.Graphics;
using Android.Views;

namespace Norvomex
{
	/// <summary>
	/// Adapter for the document picker list: shows each path from the shared document container
	/// with its size and a tick if already selected, and filters by substring.
	/// </summary>
	class docAdapter : BaseAdapter, IFilterable
	{
		private Filter filter;

		/// <summary>
		/// Sized once from the container count at construction; documents added to the container
		/// later are not shown until a new adapter is built.
		/// </summary>
		private string[] AllItems = new string[documentActivity.AllDocuments.DocumentsPathsContainer.Count];
		public string[] MatchItems;
		private Android.App.Activity _activity;

		public docAdapter (Android.App.Activity activity)
		{
			_activity = activity;
			fillFiles();
		}

		private void fillFiles()
		{
			for (int i = 0; i < documentActivity.AllDocuments.DocumentsPathsContainer.Count; i++)
			{
				AllItems [i] = documentActivity.AllDocuments.DocumentsPathsContainer[i];
			}

			// MatchItems starts as the same array as AllItems, so the unfiltered list shows every
			// document.
			MatchItems = AllItems;

			filter = new SuggestionsFilter(this);
		}

		public override int Count
		{
			get
			{
				return MatchItems.Length;
			}
		}

		public Filter Filter
		{
			get
			{
				return filter;
			}
		}

		public void ResetSearch()
		{
			MatchItems = AllItems;
			NotifyDataSetChanged ();
		}

		public override Java.Lang.Object GetItem (int position)
		{
			return null;
		}

		public override long GetItemId (int position)
		{
			// Every row reports the same id, the current match count, so ids cannot tell rows
			// apart.
			return MatchItems.Length;
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			View view = convertView; 
			view = view ?? _activity.LayoutInflater.Inflate (Resource.Layout.TextviewApt, parent, false); 

			CheckedTextView checkBox = view.FindViewById<CheckedTextView> (Resource.Id.textview_apt_check);
			TextView sizeTextView = view.FindViewById<TextView> (Resource.Id.textview_apt_size);

			// Position indexes MatchItems, which the filter may have replaced; Count reads the
			// same array so the two stay in step.
			Java.IO.File file = new Java.IO.File (MatchItems [position]); 

			ImageView imgView = view.FindViewById<ImageView> (Resource.Id.imageview_apt_imageview); 
			imgView.SetImageResource (Resource.Drawable.docIcon64x64);

			// Bytes divided by this constant and rounded to two places, e.g. 2097022 bytes gives 2
			// "MB".
			sizeTextView.Text = System.Math.Round((file.Length())/1048576.0,2) + "MB";
			checkBox.Text = file.Name;

			if (documentActivity.AllDocuments.SelectedItemsPaths.Contains (file.Path.ToString())) 
			{
				checkBox.Checked = true;  
			}
			else
			{
				checkBox.Checked = false;
				// Only the unchecked branch resets colours; a recycled row keeps whatever colours
				// it had when checked.
				view.SetBackgroundColor (Android.Graphics.Color.White);
				checkBox.SetTextColor (Android.Graphics.Color.Black);

			}
			return view; 
		}

		private class SuggestionsFilter : Filter
		{
			private readonly docAdapter _adapter;

			public SuggestionsFilter(docAdapter adapter)
			{
				_adapter = adapter;
			}
				
			/// <summary>
			/// A null or empty constraint restores the full list through ResetSearch and returns
			/// empty results; otherwise matching is case-insensitive on the whole path, not only
			/// the file name.
			/// </summary>
			protected override Filter.FilterResults PerformFiltering(ICharSequence constraint)
			{
				var returnObj = new Filter.FilterResults();
				if (!string.IsNullOrEmpty (constraint.ToString()))
				{
					var searchFor = constraint.ToString ();
					var matchItems = _adapter.AllItems
						.Where(i => (i.IndexOf(searchFor, StringComparison.OrdinalIgnoreCase) >= 0))
						.Select(result => result).ToList();
					
					// MatchItems is replaced here on the filter thread, before PublishResults
					// runs, so the list can see the new array before it is notified.
					_adapter.MatchItems = matchItems.ToArray();
					var values = new Java.Lang.Object[matchItems.Count];
					for (var i = 0; i < matchItems.Count; i++)
					{
						values [i] = new Java.Lang.String (matchItems[i]);
					}

					returnObj.Values = values;
					returnObj.Count = matchItems.Count;
				}
				else
				{
					_adapter.ResetSearch ();
				}

				return returnObj;
		
			}

			/// <summary>
			/// Results are ignored; the adapter reads MatchItems directly.
			/// </summary>
			protected override void PublishResults(ICharSequence constraint, Filter.FilterResults results)
			{
				_adapter.NotifyDataSetChanged();
			}
		}
	}
}
