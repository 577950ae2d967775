/*
 * Checks how DeviceMatchingService names plug-ins for an entity. The names come either from the
 * entity's protocol section in DeviceMatching.json in the current folder, or from a matching block
 * that GeneralCalibrationSerializer reads along with scenario and map blocks. By the asserts,
 * PluginType 0 entries give calibrator names and PluginType 1 gives case tool names. The 0000
 * entry is the base name returned even for an identity with no entry.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalibrationUtilityTool.CommonObject.Type;
using CalibrationUtilityTool.Services;
using Xunit;

namespace CalibrationUtilityTool.Tests
{
    public class MatchingTests : WorkingFolder
    {
        private static readonly CalibrationEntity First = new CalibrationEntity(TypeCalibrationEntity.Container, "0001", "Auto Detection Protocol", "");
        private static readonly CalibrationEntity Unknown = new CalibrationEntity(TypeCalibrationEntity.Container, "0009", "Auto Detection Protocol", "");

        /// <summary>
        /// Identity 0001 appears twice, once per plug-in type, so a lookup keys on identity and
        /// type together.
        /// </summary>
        private const string Matching = "{\"Items\":[{\"Identity\":\"0000\",\"PluginName\":\"Base\",\"PluginType\":0},{\"Identity\":\"0001\",\"PluginName\":\"Calibrator\",\"PluginType\":0},{\"Identity\":\"0001\",\"PluginName\":\"Tool\",\"PluginType\":1}]}";

        [Fact]
        public void MatchingFileNamesThePluginsPerProtocol()
        {
            // Substring(9) drops the leading {"Items": (9 characters), leaving the array and its
            // closing brace; the appended "]}" then closes the Protocols array and the root. The
            // Modbus section names Wrong for 0001, so the lookup must go by the entity's protocol.
            File.WriteAllText("DeviceMatching.json", "{\"Protocols\":[{\"Name\":\"Modbus\",\"Devices\":[{\"Identity\":\"0001\",\"PluginName\":\"Wrong\",\"PluginType\":0}]}," +
                                                     "{\"Name\":\"Auto Detection Protocol\",\"Devices\":" + Matching.Substring(9) + "]}");
            var service = new DeviceMatchingService();

            Assert.Equal("Calibrator", service.GetCalibratorPluginName(First));
            Assert.Equal("Tool", service.GetCaseToolPluginName(First));
            // Unknown (0009) has no entry, yet the base name is still found while its calibrator
            // name is null.
            Assert.Equal("Base", service.GetCalibratorPluginBaseName(Unknown));
            Assert.Null(service.GetCalibratorPluginName(Unknown));
            // A protocol with no section in the file yields null.
            Assert.Null(service.GetCaseToolPluginName(new CalibrationEntity(TypeCalibrationEntity.Device, "0001", "Jalmenex", "")));
        }

        [Fact]
        public async Task DeviceDataIsStoredAndItsMatchingNamesThePlugins()
        {
            var cases = new DeviceCaseManager();
            var maps = new DeviceMapManager();
            // The serializer writes into these two managers and a fresh matching service.
            var serializer = new GeneralCalibrationSerializer(cases, maps, new DeviceMatchingService());
            var lines = new[]
            {
                "scenario", "{\"Dev\":\"0001\",\"Description\":\"\",\"Name\":\"Zero\",\"ProtocolType\":\"Auto Detection Protocol\"}", "{\"Steps\":[\"Offset=0\"]}",
                "map", "{\"Description\":\"Input\",\"Dev\":\"0001\",\"ProtocolType\":\"Auto Detection Protocol\"}", "{\"Parameters\":[\"Offset\"]}",
                "matching", Matching
            };

            // DeserializeAsync stores the scenario and map blocks through the given managers and
            // returns the matching service filled from the matching block.
            var service = await serializer.DeserializeAsync(lines);

            Assert.Equal("Zero", cases.GetCasesForDevice(First).Single().Name);
            Assert.Equal("Input", maps.GetDeviceMappings().Single().Description);
            Assert.Equal(3, service.Items.Count);
            Assert.Equal("Calibrator", service.GetCalibratorPluginName(First));
            Assert.Equal("Tool", service.GetCaseToolPluginName(First));
            Assert.Equal("Base", service.GetCalibratorPluginBaseName(Unknown));
            // The first six lines hold only the scenario and map blocks, so the returned service
            // has no items.
            Assert.Empty((await serializer.DeserializeAsync(lines.Take(6))).Items);
        }
    }
}
