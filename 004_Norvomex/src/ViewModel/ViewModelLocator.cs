/*
 * Configures the MVVM Light container once, in a static constructor that runs before the class is
 * first used, and exposes the view models as properties for binding. The service registrations
 * return existing singletons, and the core services are registered only outside design mode. Each
 * property resolves through SimpleIoc, which returns the same cached default instance on every
 * call.
 */
using CommonServiceLocator;
using Norvomex.Foundation.Core;
using Norvomex.Foundation.Discovery;
using Norvomex.Foundation.Entity;
using Norvomex.Foundation.Interface;
using Norvomex.Foundation.Network;
using Norvomex.Foundation.Service;
using Norvomex.Foundation.Stream;
using Norvomex.Helper;
using Norvomex.Resource;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Norvomex.UIControl.UserControls;

namespace Norvomex.ViewModel
{
    public class ViewModelLocator
    {
        static ViewModelLocator()
        {
            // ServiceLocator for MVVM-Light.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            // Registered first, so that view models resolved later receive the shared messenger
            // through their constructors.
            SimpleIoc.Default.Register<IMessenger, Messenger>();

            if (!AppEnvironment.IsInDesignMode)
            {
                // Register Services.
                SimpleIoc.Default.Register<ISharable>(() => CoreManager.Instance);
                SimpleIoc.Default.Register<IServiceStatus>(() => CoreManager.Instance);
                SimpleIoc.Default.Register<IDiscovery>(() => LANDiscovery.Instance);
            }
            SimpleIoc.Default.Register<IManageNetwork>(() => NetworkManager.Instance);

            // Entities
            SimpleIoc.Default.Register<CoreLocalDevice>(() => CoreLocalDevice.Instance);

            // Register ViewModels.
            SimpleIoc.Default.Register<BuddyViewModel>();
            // SettingViewModel receives CoreLocalDevice, IManageNetwork and IMessenger through
            // constructor injection from the registrations above.
            SimpleIoc.Default.Register<SettingViewModel>();
            SimpleIoc.Default.Register<FeedbackViewModel>();
            // Passing true creates the instance at registration time. These two are therefore
            // constructed inside the static constructor, after the registrations above them.
            SimpleIoc.Default.Register<ShareViewModel>(true);
            SimpleIoc.Default.Register<DiscoverViewModel>(true);
        }

        public SettingViewModel Setting
        {
            get { return ServiceLocator.Current.GetInstance<SettingViewModel>(); }
        }

        public FeedbackViewModel Feedback
        {
            get { return ServiceLocator.Current.GetInstance<FeedbackViewModel>(); }
        }

        public ShareViewModel Share
        {
            get { return ServiceLocator.Current.GetInstance<ShareViewModel>(); }
        }

        public DiscoverViewModel Discover
        {
            get { return ServiceLocator.Current.GetInstance<DiscoverViewModel>(); }
        }

        public BuddyViewModel Buddy
        {
            get { return ServiceLocator.Current.GetInstance<BuddyViewModel>(); }
        }

        public static void Cleanup()
        {
            // ViewModelBase.Cleanup unregisters the view model from its messenger, and only these
            // two view models are cleaned up here.
            ServiceLocator.Current.GetInstance<ShareViewModel>().Cleanup();
            ServiceLocator.Current.GetInstance<DiscoverViewModel>().Cleanup();
        }
    }
}
