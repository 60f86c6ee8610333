/*
 * Registers the application's view models and four shared service objects with the MvvmLight
 * SimpleIoc container, and exposes each view model through an instance property that resolves it
 * from ServiceLocator. Registration happens in the static constructor, which C# runs before the
 * first instance is created or Cleanup is called, so the container is filled before any getter
 * runs. Each view model is built on first request and then cached, so every getter and Cleanup
 * share the same instances. Any failure is logged and swallowed, and the registrations after the
 * failing step are then missing.
 */
using System;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using Norvomex.Updater.ViewModels;
using Norvomex.Discovery.Adapter;
using Norvomex.Foundation;
using Norvomex.Common.Log;
using Norvomex.Share.Adapter;
namespace Norvomex.ViewModels
{
    /// <summary>
    ///     This class contains static references to all the view models in the
    ///     application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        ///     Initializes the ViewModelLocator class.
        /// </summary>
        static ViewModelLocator()
        {
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);
            
                // Makes ServiceLocator.Current return SimpleIoc.Default; every getter and Cleanup
                // below resolves through this, so it must come before any GetInstance call.
                ServiceLocator.SetLocatorProvider(
                         () => SimpleIoc.Default);
                // Registering without a factory defers construction until the first GetInstance.
                // So these view models may depend on the interfaces registered further down, since
                // those are in place by the time anything is resolved.
                SimpleIoc.Default.Register<GuideViewModel>();
                SimpleIoc.Default.Register<Norvomex.Updater.ViewModels.UpdateViewModel>();
                SimpleIoc.Default.Register<HeaderViewModel>();
                SimpleIoc.Default.Register<ChooseRoleViewModel>();
                SimpleIoc.Default.Register<SetupViewModel>();
                SimpleIoc.Default.Register<HistoryViewModel>();
                SimpleIoc.Default.Register<ConnectViewModel>();
                SimpleIoc.Default.Register<TransferViewModel>();
                SimpleIoc.Default.Register<SenderViewModel>();
                SimpleIoc.Default.Register<ReceiverViewModel>();

                // The four objects are fetched once here. Each factory lambda below returns the
                // same captured object, so every resolution of an interface yields this startup
                // instance.
                var deviceDiscovery = DeviceDiscoveryCreator.DeviceDiscovery;
                var deviceDiscoverable = DeviceDiscoverableCreator.DeviceDiscoverable;
                var connector = Connector.Current;
                var share = Foundation.Share.Current;

                // If fetching any of the four objects above throws, none of these interface
                // registrations run, and resolving a view model that needs one will fail later.
                SimpleIoc.Default.Register<IDeviceDiscovery>(
                        () => { return deviceDiscovery; });
                SimpleIoc.Default.Register<IDeviceDiscoverable>(
                        () => { return deviceDiscoverable; });
                SimpleIoc.Default.Register<IConnector>(
                        () => { return connector; });
                SimpleIoc.Default.Register<IShare>(
                        () => { return share; });

                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                // Only the message is logged; the stack trace is dropped and the exception does
                // not reach the caller.
                Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
            }
        }


        /// <summary>
        ///     Provides a cleanup method for all the models.
        /// </summary>
        public static void Cleanup()
        {
            // Each view model is resolved before its Cleanup call, so one that was never shown is
            // created here only to be cleaned up.
            try
            {
                Logger.LogMethodEntry(LOGSEVERITY.DEBUG);
            
                // Cleanup runs in registration order; an exception in any step skips the remaining
                // view models and is only logged.
                var guideViewModel = ServiceLocator.Current.GetInstance<GuideViewModel>();
                guideViewModel.Cleanup();

                var updateViewModel = ServiceLocator.Current.GetInstance<Norvomex.Updater.ViewModels.UpdateViewModel>();
                updateViewModel.Cleanup();

                var headerViewModel = ServiceLocator.Current.GetInstance<HeaderViewModel>();
                headerViewModel.Cleanup();

                var chooseRoleViewModel = ServiceLocator.Current.GetInstance<ChooseRoleViewModel>();
                chooseRoleViewModel.Cleanup();

                var setupViewModel = ServiceLocator.Current.GetInstance<SetupViewModel>();
                setupViewModel.Cleanup();

                var histroyViewModel = ServiceLocator.Current.GetInstance<HistoryViewModel>();
                histroyViewModel.Cleanup();

                var connectViewModel = ServiceLocator.Current.GetInstance<ConnectViewModel>();
                connectViewModel.Cleanup();
                    
                var transferViewModel = ServiceLocator.Current.GetInstance<TransferViewModel>();
                transferViewModel.Cleanup();

                var senderViewModel = ServiceLocator.Current.GetInstance<SenderViewModel>();
                senderViewModel.Cleanup();

                var receiverViewModel = ServiceLocator.Current.GetInstance<ReceiverViewModel>();
                receiverViewModel.Cleanup();
            
                Logger.LogMethodExit(LOGSEVERITY.DEBUG);
            }
            catch (Exception ex)
            {
                Logger.LogMethodException(ex.Message, LOGSEVERITY.ERROR);
            }
        }

        /// <summary>
        /// The getters are meant for XAML binding; each call returns the cached container instance,
        /// so every view binding this property shares one view model.
        /// </summary>
        public GuideViewModel GuideViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<GuideViewModel>(); 
            }
        }

        public Norvomex.Updater.ViewModels.UpdateViewModel UpdateViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<Norvomex.Updater.ViewModels.UpdateViewModel>(); 
            }
        }

        public HeaderViewModel HeaderViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<HeaderViewModel>();
            }
        }

        public ChooseRoleViewModel ChooseRoleViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ChooseRoleViewModel>();
            }
        }

        public SetupViewModel SetupViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SetupViewModel>();
            }
        }

        public HistoryViewModel HistoryViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<HistoryViewModel>();
            }
        }

        public ConnectViewModel ConnectViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ConnectViewModel>();
            }
        }

        public TransferViewModel TransferViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<TransferViewModel>();
            }
        }

        public SenderViewModel SenderViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SenderViewModel>();
            }
        }

        public ReceiverViewModel ReceiverViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ReceiverViewModel>();
            }
        }
    }
}
