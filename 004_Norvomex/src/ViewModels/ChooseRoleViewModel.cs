using Norvomex.Updater.ViewModels;

namespace Norvomex.ViewModels
{
    /// <summary>
    /// Registered and cleaned up by the ViewModelLocator; nothing else uses it yet.
    /// </summary>
    public class ChooseRoleViewModel : NorvomexViewModelBase
    {
    }
}
