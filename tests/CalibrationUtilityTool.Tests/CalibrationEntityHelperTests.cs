/*
 * Tests how calibration entities are made: from an identity and a protocol name through
 * CalibrationEntityHelper, and from a Device through ToCalibrationEntity. The devices use a
 * hand-built communication that hands out a fixed two-container service or nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalibrationUtilityTool.Common;
using CalibrationUtilityTool.CommonObject;
using CalibrationUtilityTool.CommonObject.Communication;
using CalibrationUtilityTool.CommonObject.Services;
using CalibrationUtilityTool.CommonObject.Type;
using CalibrationUtilityTool.Localization.Properties;
using Xunit;

namespace CalibrationUtilityTool.Tests
{
    public class CalibrationEntityHelperTests
    {
        /// <summary>
        /// Two containers, 1 and 12. The second has an empty caption, which the second test expects
        /// to be shown through the container resource format.
        /// </summary>
        private class ContainerService : ICalibrationContainerService
        {
            public string Name => "Containers";

            public IReadOnlyDictionary<int, CalibrationContainer> Containers { get; } = new Dictionary<int, CalibrationContainer>
            {
                [1] = new CalibrationContainer(1, "Вход 1"),
                [12] = new CalibrationContainer(12, "")
            };
        }

        private class Communication : IDeviceCommunication
        {
            public ICalibrationContainerService Service;
            public string ProtocolName { get; set; }
            public string Address => "COM1";
            /// <summary>
            /// Returns the container service only when one was set and T is compatible with it, and
            /// null otherwise. That makes the plain device behave as one without containers, which
            /// the second test relies on.
            /// </summary>
            public T GetService<T>() where T : class, IDeviceService => Service as T;
            public Task<bool> CheckIsOnline() => Task.FromResult(true);
        }

        [Fact]
        public void EntityTypeFollowsTheProtocol()
        {
            // "Modbus TCP" is expected to give a Device entity with protocol "Modbus" and the
            // device resource text, so the third argument does not appear in it. "Auto Detection
            // Protocol" gives a Container shown by its caption, and an unknown protocol gives
            // null.
            var device = CalibrationEntityHelper.CreateCalibrationEntity("SIM-100", "Modbus TCP", "ignored");
            var container = CalibrationEntityHelper.CreateCalibrationEntity("0001", "Auto Detection Protocol", "Вход 1");

            Assert.Equal(TypeCalibrationEntity.Device, device.Type);
            Assert.Equal("Modbus", device.Protocol);
            Assert.Equal(Resources.CaseManagerGridDeviceTxt, device.CalibrationEntityToString());
            Assert.Equal(TypeCalibrationEntity.Container, container.Type);
            Assert.Equal("Вход 1", container.CalibrationEntityToString());
            Assert.Null(CalibrationEntityHelper.CreateCalibrationEntity("x", "Unknown", ""));
        }

        [Fact]
        public void DeviceGivesOneEntityOrOnePerContainer()
        {
            var plain = new Device("SIM-100", "1.0", "7", new Communication { ProtocolName = "Modbus RTU" });
            var withContainers = new Device("AUTO", "1.0", "8", new Communication { ProtocolName = "Auto Detection Protocol", Service = new ContainerService() });

            // Without a container service, the device yields exactly one entity, keyed by the
            // device name, with the protocol reduced from "Modbus RTU" to "Modbus".
            var single = plain.ToCalibrationEntity().Single();
            Assert.Equal(("SIM-100", "Modbus"), (single.Identity, single.Protocol));
            var entities = withContainers.ToCalibrationEntity();
            // Container keys become zero-padded four-digit identities in the order asserted here:
            // 1 gives "0001" and 12 gives "0012".
            Assert.Equal(new[] { "0001", "0012" }, entities.Select(e => e.Identity));
            Assert.All(entities, e => Assert.Equal(TypeCalibrationEntity.Container, e.Type));
            // The container with an empty caption falls back to the container resource format
            // filled with its identity, "0012".
            Assert.Equal(string.Format(Resources.CaseManagerGridContainerTxt, "0012"), entities[1].CalibrationEntityToString());
        }
    }
}
