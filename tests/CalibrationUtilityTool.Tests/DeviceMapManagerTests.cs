/*
 * Tests DeviceMapManager on raw map blocks. A later block for the same device replaces that
 * device's earlier map, and headers list the description, device and protocol. A block whose
 * description leads out of the folder writes nothing.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalibrationUtilityTool.Services;
using Xunit;

namespace CalibrationUtilityTool.Tests
{
    public class DeviceMapManagerTests : WorkingFolder
    {
        /// <summary>
        /// Three lines per block: the tag "map", the header JSON and the parameter list. Values are
        /// spliced in unescaped, so they must hold no quotes.
        /// </summary>
        private static string[] MapBlock(string dev, string description, params string[] parameters) => new[]
        {
            "map",
            "{\"Description\":\"" + description + "\",\"Dev\":\"" + dev + "\",\"ProtocolType\":\"Auto Detection Protocol\"}",
            "{\"Parameters\":[" + string.Join(",", parameters.Select(p => "\"" + p + "\"")) + "]}"
        };

        [Fact]
        public async Task DeviceMapBlocksReplaceTheDevicesOlderMapAndListAndLoad()
        {
            var manager = new DeviceMapManager();
            await manager.SaveMapDataAsync(MapBlock("0001", "Old", "Gain").Concat(MapBlock("0002", "Second", "Gain")));

            // The return value holds one pair per saved block, keyed by device.
            var saved = await manager.SaveMapDataAsync(MapBlock("0001", "New", "Gain", "Offset"));

            Assert.Equal("0001", saved.Single().Key);
            var headers = manager.GetDeviceMappings().OrderBy(h => h.Dev).ToList();
            // Ordered by device, 0001 now shows New and Old is gone, while 0002 keeps Second.
            Assert.Equal(new[] { "New", "Second" }, headers.Select(h => h.Description));
            Assert.Equal("Auto Detection Protocol", headers[0].Protocol);
            Assert.Equal(new[] { "Gain", "Offset" }, (await manager.LoadMapDataAsync(headers[0])).Parameters);
        }

        [Fact]
        public async Task MapBlockLeavingTheFolderIsSkipped()
        {
            var manager = new DeviceMapManager();

            // With its only block skipped, the save returns null, lists nothing and leaves no file
            // in the folder.
            Assert.Null(await manager.SaveMapDataAsync(MapBlock("0001", "../outside", "Gain")));
            Assert.Empty(manager.GetDeviceMappings());
            Assert.Empty(Directory.GetFiles(Folder, "*", SearchOption.AllDirectories));
        }
    }
}
