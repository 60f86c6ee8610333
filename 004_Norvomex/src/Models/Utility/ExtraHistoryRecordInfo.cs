using Norvomex.Common.Type;
using Norvomex.ViewModels;

namespace Norvomex.Models.Utility
{
    /// <summary>
    /// The devices on both ends of a finished item, from which its history record is written.
    /// </summary>
    public class ExtraHistoryRecordInfo
    {
        public ShareRole Role { get; set; }

        public string LocalDeviceName { get; set; }

        public AvatarType LocalDeviceAvatar { get; set; }

        public string PeerDeviceName { get; set; }

        public AvatarType PeerDeviceAvatar { get; set; }
    }
}
