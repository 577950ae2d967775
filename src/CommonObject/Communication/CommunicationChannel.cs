/*
 * A channel a device is reached through. Channels of the same kind and title are one channel, so
 * that protocols sharing a port list it once.
 */
using System.IO.Ports;
using System.Net;

namespace CalibrationUtilityTool.CommonObject.Communication
{
    public abstract class CommunicationChannel
    {
        protected CommunicationChannel(string title, int priority)
        {
            Title = title;
            Priority = priority;
        }

        public string Title { get; }

        public int Priority { get; }

        public override bool Equals(object obj) => obj?.GetType() == GetType() && ((CommunicationChannel)obj).Title == Title;

        public override int GetHashCode() => Title?.GetHashCode() ?? 0;

        public override string ToString() => Title;
    }

    public class SerialPortChannel : CommunicationChannel
    {
        public SerialPortChannel(string portName) : base(portName, 0)
        {
        }
    }

    public interface IDeviceCommunicationSettings
    {
    }

    public class SerialPortDeviceCommunicationSettings : IDeviceCommunicationSettings
    {
        public SerialPortDeviceCommunicationSettings(int address, int baudRate, Parity parity, int dataBits, StopBits stopBits, string port)
        {
            Address = address;
            BaudRate = baudRate;
            Parity = parity;
            DataBits = dataBits;
            StopBits = stopBits;
            Port = port;
        }

        public int Address { get; }

        public int BaudRate { get; }

        public Parity Parity { get; }

        public int DataBits { get; }

        public StopBits StopBits { get; }

        public string Port { get; }
    }

    public class TcpPortDeviceCommunicationSettings : IDeviceCommunicationSettings
    {
        public TcpPortDeviceCommunicationSettings(string title, IPAddress ipAddress, int address)
        {
            Title = title;
            IpAddress = ipAddress;
            Address = address;
        }

        public string Title { get; }

        public IPAddress IpAddress { get; }

        public int Address { get; }
    }
}
