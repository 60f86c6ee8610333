/*
 * Code-behind for a navigator that shows the sender's progress as four nodes: choose role, pick
 * files, choose receiver and send files. Setting Phase recomputes the Status of every node,
 * marking earlier steps Finished, the current one Ongoing and later ones NotStarted. Any other
 * phase resets all four to NotStarted. ChooseRole is both the registered default and the first
 * case, and WPF runs no callback for a default value. The nodes therefore keep their XAML statuses
 * until Phase first changes.
 */
using Norvomex.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Norvomex.Views.Contorls
{
    public partial class SenderNavigator : UserControl
    {
        /// <summary>
        /// The callback fires only on a real change of value, so assigning the current phase again
        /// leaves the nodes untouched.
        /// </summary>
        public static readonly DependencyProperty PhaseProperty = DependencyProperty.Register(
            "Phase", typeof(SharePhase), typeof(SenderNavigator), new PropertyMetadata(SharePhase.ChooseRole, _OnPhaseChanged));

        public SenderNavigator()
        {
            InitializeComponent();
        }

        public SharePhase Phase
        {
            get { return (SharePhase)GetValue(PhaseProperty); }
            set { SetValue(PhaseProperty, value); }
        }

        private static void _OnPhaseChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                var navigator = obj as SenderNavigator;
                var phase = (SharePhase)args.NewValue;
                // For example, SharePhase.ChooseReceiver gives Finished, Finished, Ongoing and
                // NotStarted for chooseRole, pickFiles, chooseReceiver and sendingFiles, in that
                // order.
                switch (phase)
                {
                    case SharePhase.ChooseRole:
                        // Node state
                        navigator.chooseRole.Status = NodeStatus.Ongoing;
                        navigator.pickFiles.Status = NodeStatus.NotStarted;
                        navigator.chooseReceiver.Status = NodeStatus.NotStarted;
                        navigator.sendingFiles.Status = NodeStatus.NotStarted;
                        break;
                    case SharePhase.PickFiles:
                        // Node state
                        navigator.chooseRole.Status = NodeStatus.Finished;
                        navigator.pickFiles.Status = NodeStatus.Ongoing;
                        navigator.chooseReceiver.Status = NodeStatus.NotStarted;
                        navigator.sendingFiles.Status = NodeStatus.NotStarted;
                        break;
                    case SharePhase.ChooseReceiver:
                        // Node state
                        navigator.chooseRole.Status = NodeStatus.Finished;
                        navigator.pickFiles.Status = NodeStatus.Finished;
                        navigator.chooseReceiver.Status = NodeStatus.Ongoing;
                        navigator.sendingFiles.Status = NodeStatus.NotStarted;
                        break;
                    case SharePhase.SendFiles:
                        // Node state
                        navigator.chooseRole.Status = NodeStatus.Finished;
                        navigator.pickFiles.Status = NodeStatus.Finished;
                        navigator.chooseReceiver.Status = NodeStatus.Finished;
                        navigator.sendingFiles.Status = NodeStatus.Ongoing;
                        break;
                    // Receiver-side phases such as BroadcastSignal and ReceiveFiles reach this
                    // branch and reset all four nodes to NotStarted.
                    default:
                        // Node state
                        navigator.chooseRole.Status = NodeStatus.NotStarted;
                        navigator.pickFiles.Status = NodeStatus.NotStarted;
                        navigator.chooseReceiver.Status = NodeStatus.NotStarted;
                        navigator.sendingFiles.Status = NodeStatus.NotStarted;
                        break;
                }
            }
            catch
            { }
        }
    }
}
