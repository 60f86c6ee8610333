/*
 * Carries one batch of device changes to event handlers as three sequences: devices added, removed
 * and updated. The constructor stores each reference as passed, without copying, so a null or
 * lazily evaluated sequence reaches handlers as it is.
 */
using System;
using System.Collections.Generic;
using Norvomex.Common.Data;

namespace Norvomex.Discovery.Adapter
{
    public class DeviceUpdatedEventArgs : EventArgs
    {
        public DeviceUpdatedEventArgs(
            IEnumerable<DeviceInfo> addDeviceInfos,
            IEnumerable<DeviceInfo> removeDeviceInfos,
            IEnumerable<DeviceInfo> updateDeviceInfos)
        {
            this.AddDeviceInfos = addDeviceInfos;
            this.RemoveDeviceInfos = removeDeviceInfos;
            this.UpdateDeviceInfos = updateDeviceInfos;
        }

        public IEnumerable<DeviceInfo> AddDeviceInfos { get; private set; }
        public IEnumerable<DeviceInfo> RemoveDeviceInfos { get; private set; }
        public IEnumerable<DeviceInfo> UpdateDeviceInfos { get; private set; }
    }
}
