// Stand-in for Android.Views: views and view groups, the layout and menu inflaters (they read
// the app's layout and menu XML files at run time, see Host.Resources) and the options menu.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
    }

    [Flags]
    public enum GravityFlags
    {
        Center = 0x11,
    }

    [Flags]
    public enum SoftInput
    {
        AdjustPan = 0x20,
    }

    public class View : Java.Lang.Object
    {
        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        private IOnClickListener onClickListener;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Id { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Clickable { get; set; }
        public Color BackgroundColor { get; private set; }
        public ViewGroup Parent { get; internal set; }

        public event EventHandler Click;

        public void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
        }

        public void SetOnClickListener(IOnClickListener l)
        {
            onClickListener = l;
        }

        /// <summary>What a tap does: the view's own reaction, then its listeners.</summary>
        public virtual bool PerformClick()
        {
            onClickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return onClickListener != null || Click != null;
        }

        public View FindViewById(int id)
        {
            return FindViewTraversal(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewTraversal(id);
        }

        internal virtual View FindViewTraversal(int id)
        {
            return Id == id ? this : null;
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index)
        {
            return index < children.Count ? children[index] : null;
        }

        public void AddView(View child)
        {
            children.Add(child);
            child.Parent = this;
        }

        public void RemoveAllViews()
        {
            children.Clear();
        }

        internal override View FindViewTraversal(int id)
        {
            return base.FindViewTraversal(id) ?? children.Select(c => c.FindViewTraversal(id)).FirstOrDefault(v => v != null);
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context context;

        public LayoutInflater(Context context)
        {
            this.context = context;
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Create(Host.Resources.Load(resource).Root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        /// <summary>
        /// One view per element: android.widget/android.view classes by their short names, a
        /// fragment by its class (created and attached to the activity), ids by the app's
        /// Resource.Id names, text from android:text.
        /// </summary>
        private View Create(XElement element)
        {
            var name = element.Name.LocalName;
            if (name == "fragment")
            {
                return Support.V4.App.Fragment.Attach((Activity)context, element);
            }
            var type = new[] { "Android.Widget.", "Android.Views." }.Select(ns => typeof(View).Assembly.GetType(ns + name)).FirstOrDefault(t => t != null)
                ?? (element.HasElements ? typeof(ViewGroup) : typeof(View));
            var view = (View)Activator.CreateInstance(type, context);
            view.Id = Host.Resources.Id(Host.Resources.Attribute(element, "id"));
            var text = Host.Resources.Attribute(element, "text");
            if (text != null && view is TextView)
            {
                ((TextView)view).Text = text;
            }
            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(Create(child));
            }
            return view;
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        View ActionView { get; }
        bool CollapseActionView();
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
        bool PerformIdentifierAction(int id, int flags);
    }

    /// <summary>An activity's options menu; performing an item dispatches it to the activity.</summary>
    internal class Menu : IMenu
    {
        internal class Item : IMenuItem
        {
            public int ItemId { get; set; }
            public View ActionView { get; set; }

            public bool CollapseActionView()
            {
                return ActionView != null;
            }
        }

        private readonly Activity activity;
        internal readonly List<Item> Items = new List<Item>();

        public Menu(Activity activity)
        {
            this.activity = activity;
        }

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);

        public bool PerformIdentifierAction(int id, int flags)
        {
            // The action bar's Up button is no menu item, but is dispatched as one.
            var item = FindItem(id) ?? (id == Android.Resource.Id.Home ? new Item { ItemId = id } : null);
            return item != null && activity.OnMenuItemSelected(0, item);
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context context;

        public MenuInflater(Context context)
        {
            this.context = context;
        }

        /// <summary>Adds each item of a menu file; an actionViewClass becomes its action view.</summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (var element in Host.Resources.Load(menuRes).Descendants().Where(e => e.Name.LocalName == "item"))
            {
                var actionViewClass = Host.Resources.Attribute(element, "actionViewClass");
                ((Menu)menu).Items.Add(new Menu.Item
                {
                    ItemId = Host.Resources.Id(Host.Resources.Attribute(element, "id")),
                    ActionView = actionViewClass == null ? null
                        : (View)Activator.CreateInstance(typeof(View).Assembly.GetType("Android.Widget." + actionViewClass.Split('.').Last(), true), context),
                });
            }
        }
    }
}
