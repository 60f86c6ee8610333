/*
 * Gives one shared SingletonWindow wrapper per dialog type through static properties backed by the
 * MVVM Light SimpleIoc container. The static constructor points CommonServiceLocator at
 * SimpleIoc.Default and registers all seven wrapper types. C# runs it before the first access to
 * any property, so the registrations exist before any lookup. Each getter resolves its wrapper
 * through the locator, and SimpleIoc reuses an unkeyed instance once it is made, so every read of
 * a property returns the same wrapper.
 */
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using Norvomex.Helper;

namespace Norvomex.View
{
    public class ViewLocator
    {
        #region Singleton property

        static ViewLocator()
        {
            // Sets the provider first, so ServiceLocator.Current resolves from the same container
            // the registrations below go into.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<SingletonWindow<PeerRequestWindow>>();
            SimpleIoc.Default.Register<SingletonWindow<PhotoShowcaseWindow>>();
            SimpleIoc.Default.Register<SingletonWindow<RemoteViewRequestWindow>>();
            SimpleIoc.Default.Register<SingletonWindow<SetPasswordWindow>>();
            SimpleIoc.Default.Register<SingletonWindow<SettingWindow>>();
            SimpleIoc.Default.Register<SingletonWindow<HotspotRetryWindow>>();
            SimpleIoc.Default.Register<SingletonWindow<ConfirmLanguageWindow>>();
        }

        #region windows
        public static SingletonWindow<PeerRequestWindow> PeerRequestWindow
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SingletonWindow<PeerRequestWindow>>();
            }
        }

        public static SingletonWindow<PhotoShowcaseWindow> PhotoShowcaseWindow
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SingletonWindow<PhotoShowcaseWindow>>();
            }
        }

        public static SingletonWindow<RemoteViewRequestWindow> RemoteViewRequestWindow
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SingletonWindow<RemoteViewRequestWindow>>();
            }
        }

        public static SingletonWindow<SetPasswordWindow> SetPasswordWindow
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SingletonWindow<SetPasswordWindow>>();
            }
        }

        public static SingletonWindow<SettingWindow> SettingWindow
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SingletonWindow<SettingWindow>>();
            }
        }

        /// <summary>
        /// Connecting reads this several times per dialog. Each read returns the same wrapper, so
        /// its visibility checks, event hookups and Close all act on one shared dialog.
        /// </summary>
        public static SingletonWindow<HotspotRetryWindow> HotspotRetryWindow
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SingletonWindow<HotspotRetryWindow>>();
            }
        }

        public static SingletonWindow<ConfirmLanguageWindow> ConfirmLanguageWindow
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SingletonWindow<ConfirmLanguageWindow>>();
            }
        }
        #endregion
        #endregion
    }
}
