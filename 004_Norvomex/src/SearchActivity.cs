using Android.App;
using Android.Content;
using Android.Views;
using Android.OS;
using Android.Widget;
using System.Collections.Generic;
using Android.Graphics.Drawables;
using Android.Graphics;
using System;
using Java.IO;

namespace Norvomex
{
    /// <summary>
    /// Activity listing documentActivity.AllDocuments.searchedItemsPaths; tapping a row toggles
    /// that path in SelectedItemsPaths, shared with the documents screen.
    /// </summary>
    [Activity(Label = "Search results", MainLauncher = false, Icon = "@drawable/icon", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@android:style/Theme.Holo.Light.DarkActionBar")]
    class SearchActivity : Activity
    {
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.DocumentsMenu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The submit button only closes this screen; the selection already lives in the
                // shared static lists.
                case Resource.Id.documents_menu_submit_button:
                    Finish();

                    break;
                default:
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.SearchLayout); ActionBar.SetBackgroundDrawable(new ColorDrawable(Color.ParseColor("#0099cc")));
            ActionBar.SetIcon(new ColorDrawable(Color.White));

            var list = FindViewById<ListView>(Resource.Id.MySearchListView);


            var adapter = new SearchAdapter(this);
            list.Adapter = adapter;

            // e.Position indexes searchedItemsPaths directly, so the row order must match that
            // list's order.
            list.ItemClick += (sender, e) =>
            {
                if (documentActivity.AllDocuments.SelectedItemsPaths.Contains(documentActivity.AllDocuments.searchedItemsPaths[e.Position]))
                {
                    documentActivity.AllDocuments.SelectedItemsPaths.Remove(documentActivity.AllDocuments.searchedItemsPaths[e.Position]);
    
                }
                else
                {
                    documentActivity.AllDocuments.SelectedItemsPaths.Add(documentActivity.AllDocuments.searchedItemsPaths[e.Position]);

                }

                // Both adapters are refreshed because the documents list shows the same selection
                // state.
                adapter.NotifyDataSetChanged();
        documentActivity.AllDocuments.documentAdapter.NotifyDataSetChanged();

            };
        }

        }

        /// <summary>
        /// Reads the shared searchedItemsPaths on every call, so it reflects changes without being
        /// rebuilt.
        /// </summary>
        class SearchAdapter : BaseAdapter
        {
            Activity _activity;

            public SearchAdapter(Activity activity)
            {
                _activity = activity;
            }

            public override int Count
            {
                get { return documentActivity.AllDocuments.searchedItemsPaths.ToArray().Length; }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            public override long GetItemId(int position)
            {
                // Every row gets the same id, the current list length, not a per-row id.
                return documentActivity.AllDocuments.searchedItemsPaths.ToArray().Length;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View view = convertView ??
                    _activity.LayoutInflater.Inflate(
                        Resource.Layout.SearchAdapterLayout,
                        parent, false);

                TextView sizeview = view.FindViewById<TextView>(Resource.Id.textView2);
                CheckedTextView nameview = view.FindViewById<CheckedTextView>(Resource.Id.textView1);


                nameview.SetTextColor(Color.Black);
                File f = new File(documentActivity.AllDocuments.searchedItemsPaths.ToArray()[position]);

                nameview.Text = f.Name;

                // Bytes divided by 1048576 and rounded to two decimals, so 2097022 bytes shows
                // as "2MB".
                sizeview.Text = Math.Round((f.Length() / 1048576.0), 2).ToString() + "MB";


                // Check state is reset on every bind because convertView rows are reused and would
                // otherwise keep a stale check.
                if (documentActivity.AllDocuments.SelectedItemsPaths.Contains(f.Path))
                {
                    nameview.Checked = true;
                }
                else
                {
                    nameview.Checked = false;
                }

                return view;
            }
        }
    }
