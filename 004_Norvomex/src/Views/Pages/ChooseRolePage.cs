using System.Threading;
using System.Windows.Controls;

namespace Norvomex.Views.Pages
{
    /// <summary>
    /// The page where the user chooses to send or receive.
    /// </summary>
    public class ChooseRolePage : Page
    {
        /// <summary>
        /// Set by whoever holds the page's semaphore; the main window closes it when it closes.
        /// </summary>
        public static Semaphore Sem;
    }
}
