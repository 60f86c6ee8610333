/*
 * Asks the Windows WinINet API whether the machine has an internet connection; the returned
 * connection-description flags are ignored.
 */
using System.Runtime.InteropServices;

namespace Norvomex.Helper
{
    public class InternetConnctionHelper
    {
        [DllImport("wininet")]

        private static extern bool InternetGetConnectedState(

        out int connectionDescription, int reservedValue);



        public static bool IsInternetConnctionAvailable() {

            int desc = 0;

            if (InternetGetConnectedState(out desc, 0))
            {

                return true;

            }

            return false;

        }
    }
}
