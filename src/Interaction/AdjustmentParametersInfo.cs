/*
 * The parameter file that the configurator writes before it starts this program in embedded mode
 * (-e): the culture, the protocol and how to reach the device. Communication holds a serial or a
 * TCP settings object, told apart by the JSON "__type" hint, so readers pass KnownType.
 */
using System;
using System.IO.Ports;

namespace CalibrationUtilityTool.Interaction
{
    public class AdjustmentParametersInfo
    {
        public static readonly Type[] KnownType = { typeof(SerialCommunicationSettings), typeof(TcpCommunicationSettings) };

        public string Culture { get; set; }

        public string ProtocolName { get; set; }

        public CommunicationSettings Communication { get; set; }
    }

    public abstract class CommunicationSettings
    {
    }

    public class SerialCommunicationSettings : CommunicationSettings
    {
        public string Port { get; set; }

        public int Address { get; set; }

        public int BaudRate { get; set; }

        public Parity Parity { get; set; }

        public int DataBits { get; set; }

        public StopBits StopBits { get; set; }
    }

    public class TcpCommunicationSettings : CommunicationSettings
    {
        public string IpAddress { get; set; }
    }
}
