/*
 * Copy helpers for UserInfo that carry over only UserName and AvatarType; both throw
 * NullReferenceException on a null argument before changing anything.
 */
using Norvomex.Models;

namespace Norvomex.Helper
{
    public static class ModelExtension
    {
        /// <summary>
        /// Fills an existing target in place instead of creating a new object; other UserInfo
        /// properties on the target are left as they were.
        /// </summary>
        public static void CopyTo(this UserInfo source, UserInfo target)
        {
            if (null == source || null == target)
            {
                throw new System.NullReferenceException();
            }

            target.UserName = source.UserName;
            target.AvatarType = source.AvatarType;
        }

        public static UserInfo Clone(this UserInfo source)
        {
            if (null == source)
            {
                throw new System.NullReferenceException();
            }

            return new UserInfo
                {
                    UserName = source.UserName,
                    AvatarType = source.AvatarType
                };
        }
    }
}
