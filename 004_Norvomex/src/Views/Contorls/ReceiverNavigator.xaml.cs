/*
 * Code-behind for a navigator that shows the receiver's progress as three nodes: choose role,
 * broadcast signal and receive files. Setting Phase recomputes each node's Status, so earlier
 * steps are Finished, the current one is Ongoing and later ones are NotStarted. A phase outside
 * these three marks all nodes NotStarted.
 */
using Norvomex.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Norvomex.Views.Contorls
{
    public partial class ReceiverNavigator : UserControl
    {
        /// <summary>
        /// ChooseRole is also the default value, and WPF does not run the callback for a default.
        /// Until Phase first changes, the nodes keep the statuses given in XAML.
        /// </summary>
        public static readonly DependencyProperty PhaseProperty = DependencyProperty.Register(
            "Phase", typeof(SharePhase), typeof(ReceiverNavigator), new PropertyMetadata(SharePhase.ChooseRole, _OnPhaseChanged));

        public ReceiverNavigator()
        {
            InitializeComponent();
        }

        public SharePhase Phase
        {
            get { return (SharePhase)GetValue(PhaseProperty); }
            set { SetValue(PhaseProperty, value); }
        }

        /// <summary>
        /// WPF calls this only when the value actually changes, so setting the same phase twice
        /// does nothing.
        /// </summary>
        private static void _OnPhaseChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                var navigator = obj as ReceiverNavigator;
                var phase = (SharePhase)args.NewValue;
                switch (phase)
                {
                    case SharePhase.ChooseRole:
                        // Node state
                        navigator.chooseRole.Status = NodeStatus.Ongoing;
                        navigator.broadcastSignal.Status = NodeStatus.NotStarted;
                        navigator.receiveFiles.Status = NodeStatus.NotStarted;
                        break;
                    case SharePhase.BroadcastSignal:
                        // Node state
                        navigator.chooseRole.Status = NodeStatus.Finished;
                        navigator.broadcastSignal.Status = NodeStatus.Ongoing;
                        navigator.receiveFiles.Status = NodeStatus.NotStarted;
                        break;
                    case SharePhase.ReceiveFiles:
                        // Node state
                        navigator.chooseRole.Status = NodeStatus.Finished;
                        navigator.broadcastSignal.Status = NodeStatus.Finished;
                        navigator.receiveFiles.Status = NodeStatus.Ongoing;
                        break;
                    // Sender-side phases such as PickFiles or SendFiles land here and clear all
                    // three nodes.
                    default:
                        // Node state
                        navigator.chooseRole.Status = NodeStatus.NotStarted;
                        navigator.broadcastSignal.Status = NodeStatus.NotStarted;
                        navigator.receiveFiles.Status = NodeStatus.NotStarted;
                        break;
                }
            }
            catch
            { }
        }
    }
}
