/*
 * Turns a non-zero native error code into a Win32Exception carrying that code; zero means success
 * and returns quietly.
 */
using System.Security;
using System.ComponentModel;
using System.Diagnostics;

namespace Norvomex.Foundation.Helper
{
    public class ErrorHelper
    {
        [DebuggerStepThrough]
        public static void ThrowOnError(int error)
        {
            if (error != 0)
            {
                throw new Win32Exception(error);
            }
        }

        [DebuggerStepThrough]
        public static void ThrowOnError(uint error)
        {
            // The unsigned code is cast to int and handled the same way.
            ThrowOnError((int)error);
        }
    }
}
