// Stand-in for Android.Widget: text views, buttons, check boxes, images, list views with
// their adapters and filters, the search view and toasts.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; }
        public Color TextColor { get; private set; }
        public void SetTextColor(Color color) { TextColor = color; }
        public void SetSingleLine(bool singleLine) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Text = ""; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }

        public bool Checked { get; set; }

        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context context) : base(context) { }

        public bool Checked { get; set; }
    }

    /// <summary>Shows a placeholder of what it is given: a bitmap, drawable or resource id.</summary>
    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public object Image { get; private set; }
        public void SetImageBitmap(Bitmap bm) { Image = bm; }
        public void SetImageDrawable(Graphics.Drawables.Drawable drawable) { Image = drawable; }
        public void SetImageResource(int resId) { Image = resId; }
    }

    public interface IListAdapter
    {
        int Count { get; }
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        event EventHandler Changed;
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public event EventHandler Changed;

        public void NotifyDataSetChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void NotifyDataSetInvalidated()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public abstract class ArrayAdapter : BaseAdapter
    {
        protected ArrayAdapter(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public override Java.Lang.Object GetItem(int position) => ItemAt(position)?.ToString();

        internal abstract object ItemAt(int position);
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        private readonly List<T> objects;
        private readonly int resource;
        private readonly int textViewResourceId;

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context)
        {
            this.resource = resource;
            this.textViewResourceId = textViewResourceId;
            this.objects = new List<T>(objects);
        }

        public override int Count => objects.Count;

        public void Add(T @object)
        {
            objects.Add(@object);
            NotifyDataSetChanged();
        }

        public void Clear()
        {
            objects.Clear();
            NotifyDataSetChanged();
        }

        public new T GetItem(int position)
        {
            return objects[position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        internal override object ItemAt(int position) => objects[position];

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? new LayoutInflater(Context).Inflate(resource, parent, false);
            var text = view.FindViewById<TextView>(textViewResourceId);
            if (text != null)
            {
                text.Text = objects[position]?.ToString();
            }
            return view;
        }
    }

    public class AdapterView : ViewGroup
    {
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public AdapterView(Context context) : base(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return ItemClick != null;
        }
    }

    /// <summary>Lays out one row per adapter item (nothing scrolls off), again on every change,
    /// handing each row back to GetView as its convertView.</summary>
    public class ListView : AdapterView
    {
        private IListAdapter adapter;

        public ListView(Context context) : base(context) { }

        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                {
                    adapter.Changed -= OnChanged;
                }
                adapter = value;
                RemoveAllViews();
                if (adapter != null)
                {
                    adapter.Changed += OnChanged;
                    OnChanged(adapter, EventArgs.Empty);
                }
            }
        }

        private void OnChanged(object sender, EventArgs e)
        {
            var rows = Enumerable.Range(0, ChildCount).Select(GetChildAt).ToList();
            RemoveAllViews();
            for (var i = 0; i < adapter.Count; i++)
            {
                AddView(adapter.GetView(i, i < rows.Count ? rows[i] : null, this));
            }
        }
    }

    public interface IFilterable
    {
        Filter Filter { get; }
    }

    public abstract class Filter : Java.Lang.Object
    {
        public class FilterResults : Java.Lang.Object
        {
            public int Count { get; set; }
            public Java.Lang.Object Values { get; set; }
        }

        protected abstract FilterResults PerformFiltering(ICharSequence constraint);

        protected abstract void PublishResults(ICharSequence constraint, FilterResults results);

        /// <summary>Filters at once; Android does it on a worker thread, then publishes.</summary>
        public void InvokeFilter(string constraint)
        {
            var text = new Java.Lang.String(constraint ?? "");
            PublishResults(text, PerformFiltering(text));
        }
    }

    public class SearchView : LinearLayout
    {
        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(string query) { Query = query; }
            public string Query { get; }
            public bool Handled { get; set; }
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(string newText) { NewText = newText; }
            public string NewText { get; }
            public bool Handled { get; set; }
        }

        public class CloseEventArgs : EventArgs
        {
            public bool Handled { get; set; }
        }

        public SearchView(Context context) : base(context) { }

        public string Query { get; private set; } = "";
        public string QueryHint { get; private set; }

        public event EventHandler<CloseEventArgs> Close;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;
        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public void SetQueryHint(string hint)
        {
            QueryHint = hint;
        }

        /// <summary>As typing, then (with submit) as pressing the search key, which submits only a query with text.</summary>
        public void SetQuery(string query, bool submit)
        {
            Query = query;
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(query));
            if (submit && !string.IsNullOrWhiteSpace(query))
            {
                QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(query));
            }
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>A shown toast lands in Host.Toasts.</summary>
    public class Toast : Java.Lang.Object
    {
        private string text;

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast { text = text };
        }

        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
        {
        }

        public void Show()
        {
            Host.Toasts.Add(text);
        }
    }
}
