// Stand-in for the devices' communication plug-ins, which can't be had here: "Auto Detection Protocol"
// (a device with containers, data blocks and a password) and "Modbus RTU" (one device without
// containers), both reached over a serial and a TCP channel. They talk to the simulated devices.
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using CalibrationUtilityTool.CommonObject;
using CalibrationUtilityTool.CommonObject.Communication;
using CalibrationUtilityTool.CommonObject.Services;
using StandIn.Devices;

namespace StandIn.Communication
{
    public class TcpChannel : CommunicationChannel
    {
        public TcpChannel(string title) : base(title, 1) { }
    }

    [Export(typeof(ICommunication))]
    public class AutoDetectionCommunication : SimCommunication
    {
        public AutoDetectionCommunication() : base(SimDevice.Auto, "Автоопределение") { }
    }

    [Export(typeof(ICommunication))]
    public class ModbusCommunication : SimCommunication
    {
        public ModbusCommunication() : base(SimDevice.Modbus, "Modbus RTU") { }
    }

    public abstract class SimCommunication : ICommunication
    {
        private static readonly CommunicationChannel[] SharedChannels = { new SerialPortChannel("COM1"), new TcpChannel("TCP/IP") };
        private ContentControl _view;

        protected SimCommunication(SimDevice device, string title) { Sim = device; Title = title; }

        public SimDevice Sim { get; }
        public string ProtocolName => Sim.Protocol;
        public string Title { get; }
        public IEnumerable<CommunicationChannel> Channels => SharedChannels;

        // Read on the UI thread.
        public ContentControl CommonProtocolView => _view ?? (_view = new ContentControl { Content = Title });

        public Task<Device> GetDevice(CommunicationChannel channel, string password, DeviceCommunicationExtension extension) =>
            Connect(channel?.Title, password, extension);

        public Task<Device> GetDevice(IDeviceCommunicationSettings settings, string password, DeviceCommunicationExtension extension) =>
            Connect(settings is SerialPortDeviceCommunicationSettings s ? s.Port : (settings as TcpPortDeviceCommunicationSettings)?.IpAddress?.ToString(), password, extension);

        private async Task<Device> Connect(string address, string password, DeviceCommunicationExtension extension)
        {
            var link = new SimDeviceCommunication(Sim, address);
            if (Sim.Containers != null)
            {
                Sim.CheckPassword(password);
                link.Containers = new ContainerService(Sim);
                if (extension?.Serializer != null)
                    link.Matching = await extension.Serializer.DeserializeAsync(Sim.DataLines());
            }
            return new Device(Sim.Name, Sim.Version, Sim.Id, link);
        }
    }

    public class SimDeviceCommunication : IDeviceCommunication
    {
        public SimDeviceCommunication(SimDevice device, string address) { Sim = device; Address = address; }

        public SimDevice Sim { get; }
        public string ProtocolName => Sim.Protocol;
        public string Address { get; }
        public ICalibrationContainerService Containers { get; set; }
        public IDevMatchingService Matching { get; set; }

        public T GetService<T>() where T : class, IDeviceService => Containers as T ?? Matching as T;
        public Task<bool> CheckIsOnline() => Task.FromResult(Sim.IsOnline);
    }

    public class ContainerService : ICalibrationContainerService
    {
        public ContainerService(SimDevice device) =>
            Containers = device.Containers.ToDictionary(c => c.Key, c => new CalibrationContainer(c.Key, c.Value));

        public string Name => "CalibrationContainerService";
        public IReadOnlyDictionary<int, CalibrationContainer> Containers { get; }
    }
}
