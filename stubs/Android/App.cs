// Stand-in for Android.App: activities with their action bar, options menu and lifecycle
// (driven by Host), dialogs, alert dialogs and progress dialogs; and the platform ids of
// Android.Resource.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Home = 16908332;
            public const int List = 16908298;
            public const int Text1 = 16908308;
        }
    }
}

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Icon { get; set; }
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    public class ActionBar : Java.Lang.Object
    {
        public bool DisplayHomeAsUp { get; private set; }
        public void SetBackgroundDrawable(Drawable d) { }
        public void SetIcon(Drawable icon) { }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { DisplayHomeAsUp = showHomeAsUp; }
    }

    public class Application : Context
    {
        private readonly ApplicationInfo info = new ApplicationInfo();

        public override Context ApplicationContext => this;
        public override ApplicationInfo ApplicationInfo => info;
    }

    public class Activity : Context
    {
        internal Views.Menu Menu;
        private View contentView;

        public Intent Intent { get; internal set; }
        public ActionBar ActionBar { get; } = new ActionBar();
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public MenuInflater MenuInflater => new MenuInflater(this);
        public bool IsFinishing { get; internal set; }

        public void SetContentView(int layoutResID)
        {
            contentView = LayoutInflater.Inflate(layoutResID, null, false);
        }

        public View FindViewById(int id) => contentView?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => contentView?.FindViewById<T>(id);

        public void Finish()
        {
            Host.Finish(this);
        }

        public void RunOnUiThread(Action action)
        {
            action();
        }

        public override void StartActivity(Intent intent)
        {
            Host.StartActivity(this, intent, -1);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Host.StartActivity(this, intent, requestCode);
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnResume() { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual bool OnMenuItemSelected(int featureId, IMenuItem item) => OnOptionsItemSelected(item);

        internal void PerformCreate()
        {
            OnCreate(null);
            Menu = new Views.Menu(this);
            OnCreateOptionsMenu(Menu);
        }

        internal void PerformResume() => OnResume();

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    /// <summary>A shown dialog is in Host.Dialogs until it is dismissed.</summary>
    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public string Title { get; private set; }
        public bool Cancelable { get; private set; } = true;

        /// <summary>The dialog's content (from SetContentView or the builder's SetView).</summary>
        public View View { get; internal set; }

        public bool IsShowing => Host.Dialogs.Contains(this);

        public void SetContentView(int layoutResID)
        {
            View = new LayoutInflater(Context).Inflate(layoutResID, null, false);
        }

        public T FindViewById<T>(int id) where T : View => View?.FindViewById<T>(id);

        public void SetTitle(string title) { Title = title; }

        public void SetCancelable(bool flag) { Cancelable = flag; }

        public void Show()
        {
            if (!IsShowing)
            {
                Host.Dialogs.Add(this);
            }
        }

        public void Dismiss()
        {
            Host.Dialogs.Remove(this);
        }
    }

    public class AlertDialog : Dialog
    {
        private readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();

        public AlertDialog(Context context) : base(context)
        {
        }

        public string Message { get; private set; }

        public void SetMessage(string message) { Message = message; }

        /// <summary>A tap on the button calls its handler, then dismisses the dialog.</summary>
        public Button GetButton(int whichButton)
        {
            Button button;
            return buttons.TryGetValue(whichButton, out button) ? button : null;
        }

        private void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var button = new Button(Context) { Text = text };
            button.Click += (sender, e) =>
            {
                handler?.Invoke(this, new DialogClickEventArgs(which));
                Dismiss();
            };
            buttons[which] = button;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title) { dialog.SetTitle(title); return this; }
            public Builder SetMessage(string message) { dialog.SetMessage(message); return this; }
            public Builder SetView(View view) { dialog.View = view; return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton((int)DialogButtonType.Positive, text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton((int)DialogButtonType.Negative, text, handler);
                return this;
            }

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public bool Indeterminate { get; set; }

        public void SetProgressStyle(ProgressDialogStyle style) { }
    }
}
