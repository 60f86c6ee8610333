namespace Norvomex.Foundation.Security
{
    using Norvomex.Foundation.Core;

    /// <summary>
    /// The reason text sent with a Verify or Exception message.
    /// </summary>
    internal static class SecureReasonHelper
    {
        internal static string GetReasonByErrorCode(CoreSecureErrorCode code)
        {
            switch (code)
            {
                case CoreSecureErrorCode.Success:
                    return "Success";
                case CoreSecureErrorCode.UserBusy:
                    return "The user is busy";
                case CoreSecureErrorCode.UserCanceled:
                    return "The user canceled";
                case CoreSecureErrorCode.VerificationError:
                    return "The passphrase was wrong";
                default:
                    return "Error " + (int)code;
            }
        }
    }
}
