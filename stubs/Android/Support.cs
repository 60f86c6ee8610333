// Stand-in for the Android Support v4 library (Android.Support.V4.App): fragment activities
// and the fragments that a layout's <fragment> element creates in them.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    public class FragmentActivity : Android.App.Activity
    {
        internal readonly List<Fragment> Fragments = new List<Fragment>();

        protected override void OnResume()
        {
            base.OnResume();
            Fragments.ForEach(f => f.OnResume());
        }
    }

    public class Fragment : Java.Lang.Object
    {
        public Android.App.Activity Activity { get; private set; }
        public View View { get; private set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnResume() { }

        /// <summary>Creates the fragment that a layout names (class or android:name) in its activity.</summary>
        internal static View Attach(Android.App.Activity activity, XElement element)
        {
            var name = Android.App.Host.Resources.Attribute(element, "name") ?? (string)element.Attribute("class");
            var fragment = (Fragment)Activator.CreateInstance(activity.GetType().Assembly.GetType(name, true, true));
            fragment.Activity = activity;
            ((FragmentActivity)activity).Fragments.Add(fragment);
            fragment.OnCreate(null);
            fragment.View = fragment.OnCreateView(activity.LayoutInflater, null, null) ?? new View(activity);
            fragment.View.Id = Android.App.Host.Resources.Id(Android.App.Host.Resources.Attribute(element, "id"));
            return fragment.View;
        }
    }

    public class ListFragment : Fragment
    {
        private IListAdapter listAdapter;

        public ListView ListView { get; private set; }

        public IListAdapter ListAdapter
        {
            get => listAdapter;
            set
            {
                listAdapter = value;
                if (ListView != null)
                {
                    ListView.Adapter = value;
                }
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ListView = new ListView(Activity) { Id = Android.Resource.Id.List, Adapter = listAdapter };
            ListView.ItemClick += (sender, e) => OnListItemClick(ListView, e.View, e.Position, e.Id);
            return ListView;
        }

        public virtual void OnListItemClick(ListView l, View v, int position, long id) { }
    }
}
