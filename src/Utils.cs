using System;
using DalnoMex.SoftwareEC.V3.WPF.Service;

namespace DalnoMex.SoftwareEC.V3.WPF
{
    public static class Utils
    {
        /// <summary>
        /// The id kept in the section "DeviceId"; the first call creates and stores a new one.
        /// </summary>
        public static string GetDeviceId()
        {
            string deviceId = LocalDataService.Self.GetSection("DeviceId");
            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = Guid.NewGuid().ToString();
                LocalDataService.Self.SetSection("DeviceId", deviceId);
            }
            return deviceId;
        }
    }
}
