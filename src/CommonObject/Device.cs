/*
 * A device found by a communication plug-in, with the communication it is reached through.
 */
using CalibrationUtilityTool.CommonObject.Communication;

namespace CalibrationUtilityTool.CommonObject
{
    public class Device
    {
        public Device(string deviceName, string deviceVersion, string deviceId, IDeviceCommunication deviceCommunication)
        {
            DeviceName = deviceName;
            DeviceVersion = deviceVersion;
            DeviceId = deviceId;
            DeviceCommunication = deviceCommunication;
        }

        public string DeviceName { get; }

        public string DeviceVersion { get; }

        public string DeviceId { get; }

        public bool IsDeviceOnline { get; set; }

        public IDeviceCommunication DeviceCommunication { get; }
    }

    /// <summary>
    /// The program's side of the plug-in host: the application model that holds the plug-ins.
    /// </summary>
    public interface IHost
    {
    }
}
