/*
 * The contract of a communication plug-in: the channels it can use, and the device it finds on a
 * channel or with given settings. DeviceCommunicationExtension carries the serializer that stores
 * the data blocks an "Auto Detection Protocol" device hands over.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using CalibrationUtilityTool.CommonObject.Services;

namespace CalibrationUtilityTool.CommonObject.Communication
{
    public interface ICommunication
    {
        string ProtocolName { get; }

        string Title { get; }

        IEnumerable<CommunicationChannel> Channels { get; }

        ContentControl CommonProtocolView { get; }

        Task<Device> GetDevice(CommunicationChannel channel, string password, DeviceCommunicationExtension extension);

        Task<Device> GetDevice(IDeviceCommunicationSettings settings, string password, DeviceCommunicationExtension extension);
    }

    public interface IDeviceCommunication
    {
        string ProtocolName { get; }

        string Address { get; }

        T GetService<T>() where T : class, IDeviceService;

        Task<bool> CheckIsOnline();
    }

    public interface ICalibrationSerializer
    {
        /// <summary>
        /// Stores the cases and maps found in a device's data and returns the plug-in matching it
        /// carries.
        /// </summary>
        Task<IDevMatchingService> DeserializeAsync(IEnumerable<string> data);
    }

    public class DeviceCommunicationExtension
    {
        public ICalibrationSerializer Serializer { get; set; }
    }
}
