/*
 * Checks the two inputs of a start. The command line is parsed by CommandLineParser into
 * CommandLineOptions. The call parameter file is read as JSON into AdjustmentParametersInfo, whose
 * Communication becomes serial or TCP settings according to its __type value.
 */
using System.IO.Ports;
using CalibrationUtilityTool.Common;
using CalibrationUtilityTool.CommonTools.Serialization;
using CalibrationUtilityTool.Interaction;
using CommandLine;
using Xunit;

namespace CalibrationUtilityTool.Tests
{
    /// <summary>
    /// Touches no files, so it needs no WorkingFolder.
    /// </summary>
    public class StartParametersTests
    {
        [Fact]
        public void OptionsAreReadAfterTheExePath()
        {
            // MainWindowViewModel parses Environment.GetCommandLineArgs(), whose first item is the exe.
            var result = new Parser().ParseArguments<CommandLineOptions>(new[] { @"C:\Tool\CalibrationUtilityTool.exe", "-e", "-p", "secret", "-l", "en" });

            // The exe path counts as neither an error nor an option.
            Assert.Empty(result.Errors);
            Assert.True(result.Value.IsEmbedded);
            Assert.Equal("secret", result.Value.Password);
            Assert.Equal("en", result.Value.Localization);
            // Without -e the start is not embedded.
            Assert.False(new Parser().ParseArguments<CommandLineOptions>(new[] { "CalibrationUtilityTool.exe" }).Value.IsEmbedded);
        }

        /// <summary>
        /// Passing AdjustmentParametersInfo.KnownType lets the reader build the settings class that
        /// __type names, given as the class name and its namespace.
        /// </summary>
        private static AdjustmentParametersInfo Read(string json) =>
            (AdjustmentParametersInfo)Serialization.DeserializeJson(json, typeof(AdjustmentParametersInfo), AdjustmentParametersInfo.KnownType);

        [Fact]
        public void ParameterFilesGiveSerialOrTcpSettings()
        {
            var serial = Read("{\"Culture\":\"en-US\",\"ProtocolName\":\"Modbus RTU\",\"Communication\":{\"__type\":\"SerialCommunicationSettings:#CalibrationUtilityTool.Interaction\",\"Address\":3,\"BaudRate\":19200,\"DataBits\":8,\"Parity\":2,\"Port\":\"COM1\",\"StopBits\":1}}");
            var tcp = Read("{\"ProtocolName\":\"Auto Detection Protocol\",\"Communication\":{\"__type\":\"TcpCommunicationSettings:#CalibrationUtilityTool.Interaction\",\"IpAddress\":\"127.0.0.1\"}}");

            Assert.Equal("en-US", serial.Culture);
            var settings = Assert.IsType<SerialCommunicationSettings>(serial.Communication);
            // Parity 2 is Parity.Even in System.IO.Ports (None 0, Odd 1, Even 2), and StopBits 1
            // is StopBits.One.
            Assert.Equal(("COM1", 3, 19200, Parity.Even, StopBits.One), (settings.Port, settings.Address, settings.BaudRate, settings.Parity, settings.StopBits));
            // The TCP file needs only the address to give TcpCommunicationSettings.
            Assert.Equal("127.0.0.1", Assert.IsType<TcpCommunicationSettings>(tcp.Communication).IpAddress);
        }
    }
}
