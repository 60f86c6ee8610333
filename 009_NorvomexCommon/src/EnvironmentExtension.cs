using System;

namespace Norvomex.Common
{
    public static class EnvironmentExtension
    {
        /// <summary>
        /// The current user's profile folder.
        /// </summary>
        public static string UserProfile
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile); }
        }
    }
}
