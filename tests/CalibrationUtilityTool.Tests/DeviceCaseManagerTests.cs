/*
 * Tests DeviceCaseManager against real files in the per-test folder. Cases saved through a header
 * and a ConfigurationCase are listed, matched to an entity by device and loaded back, and a
 * non-case file in the Cases folder is passed over. The fallback header for a device has no file
 * and no data. Import, export, rename and delete are checked by the files they leave behind. Raw
 * scenario blocks are written only for names that stay inside the folder.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Calibration.Configuration;
using Calibration.Configuration.DataTypes;
using CalibrationUtilityTool.CommonObject.CalibrationCases;
using CalibrationUtilityTool.CommonObject.Type;
using CalibrationUtilityTool.Services;
using Xunit;

namespace CalibrationUtilityTool.Tests
{
    public class DeviceCaseManagerTests : WorkingFolder
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own manager and,
        /// through WorkingFolder, its own empty current directory.
        /// </summary>
        private readonly DeviceCaseManager _manager = new DeviceCaseManager();
        private static readonly CalibrationEntity Sim = new CalibrationEntity(TypeCalibrationEntity.Device, "SIM-100", "Modbus", "");

        /// <summary>
        /// Saves a case the way the create screen does and returns the header as the manager lists
        /// it afterwards, so its Id and Bundle are the stored ones. Single throws if two cases
        /// share the name.
        /// </summary>
        private async Task<IConfigurationCaseHeader> CreateAsync(string name, string dev, params string[] steps)
        {
            // As CaseManagerViewModel.CommandSaveForCreate does.
            var config = new ConfigurationCase { Name = name, Dev = dev, ProtocolType = "Modbus", Type = TypeScenario.CasTool, Steps = steps.ToList() };
            // The header says Custom while the data says CasTool; the first test expects the
            // listed type to be CasTool, so the listed type comes from the saved data.
            var header = new FileConfigurationCaseHeader(name, 0, "", "", dev, "", _manager.GetFilePath(System.Guid.NewGuid().ToString()), "", TypeScenario.Custom);
            await _manager.SaveCaseDataAsync(header, config);
            return (await _manager.GetAllCasesAsync()).Single(c => c.Name == name);
        }

        [Fact]
        public async Task SavedCaseIsListedForItsEntityAndLoadsBackTheSame()
        {
            var saved = await CreateAsync("Gain", "SIM-100", "Gain=1.5", "Offset=-2");
            await CreateAsync("Other", "SIM-200");
            // A file in Cases that is not a case; the listing below still holds only the two saved
            // cases.
            File.WriteAllText(Path.Combine("Cases", "broken.json"), "not a case");

            Assert.Equal(new[] { "Gain", "Other" }, _manager.GetAllCases().Select(c => c.Name).OrderBy(n => n));
            // Each stored case gets its own Id.
            Assert.Equal(2, _manager.GetAllCases().Select(c => c.Id).Distinct().Count());
            // Only the SIM-100 case matches Sim; the SIM-200 case is left out.
            var forSim = _manager.GetCasesForDevice(Sim).Single();
            Assert.Equal(saved.Id, forSim.Id);
            Assert.Equal(TypeScenario.CasTool, forSim.Type);
            var loaded = await _manager.LoadCaseDataAsync(forSim);
            Assert.Equal(new[] { "Gain=1.5", "Offset=-2" }, loaded.Steps);
            Assert.Equal("SIM-100", loaded.Dev);
        }

        [Fact]
        public async Task FallbackCaseHasNoFileAndNoData()
        {
            var fallback = _manager.GetLastHopeCaseForDevice(Sim);

            Assert.Null(fallback.Bundle);
            Assert.Equal(TypeScenario.CalibrationCase, fallback.Type);
            // With no file behind it, loading the fallback yields null, and an empty folder lists
            // no case for Sim, not even the fallback.
            Assert.Null(await _manager.LoadCaseDataAsync(fallback));
            Assert.Empty(await _manager.GetCasesForDeviceAsync(new[] { Sim }));
        }

        [Fact]
        public async Task ImportExportRenameAndDelete()
        {
            var source = await CreateAsync("Gain", "SIM-100", "Gain=2");
            // Importing the case's own file adds a second case, so there are now two headers named
            // Gain.
            await _manager.ImportCasesAsync(new[] { source.Bundle.ToString() });
            var cases = _manager.GetAllCases().ToList();
            Assert.Equal(2, cases.Count);

            await _manager.ExportCasesAsync("out", cases);
            // Export names files by case name and gives the second Gain the suffix " (2)".
            Assert.Equal(new[] { "Gain (2).json", "Gain.json" }, Directory.GetFiles("out").Select(Path.GetFileName).OrderBy(n => n));
            // The exported file has the stored file's text unchanged.
            Assert.Equal(File.ReadAllText(source.Bundle.ToString()), File.ReadAllText(Path.Combine("out", "Gain.json")));

            await _manager.RenameCaseAsync(source, "Renamed");
            Assert.True(File.Exists(Path.Combine("Cases", "Renamed.json")));
            Assert.False(File.Exists(source.Bundle.ToString()));
            // Renaming moves the file to Cases/Renamed.json and keeps the case's Id.
            Assert.Equal(source.Id, _manager.GetAllCases().Single(c => c.Bundle.ToString().EndsWith("Renamed.json")).Id);

            // The headers in cases were read before the rename, so the imported copy is the one
            // whose Bundle is not the source's old path. After it is deleted, only Renamed.json is
            // left.
            await _manager.DeleteCaseDataAsync(cases.Single(c => c.Bundle.ToString() != source.Bundle.ToString()));
            Assert.Equal(new[] { "Renamed.json" }, Directory.GetFiles("Cases").Select(Path.GetFileName));
        }

        [Fact]
        public async Task DeviceScenarioBlocksBecomeCaseFilesInsideTheFolderOnly()
        {
            // Builds the header line of a scenario block for device 0001 with Type 0; the name is
            // spliced in unescaped.
            string Meta(string name) => "{\"Dev\":\"0001\",\"Description\":\"Вход 1\",\"Name\":\"" + name + "\",\"Order\":1,\"ProtocolType\":\"Auto Detection Protocol\",\"Tooltip\":\"\",\"Type\":0}";
            // Two blocks of three lines each: the tag, the header, then the case data. The second
            // name points one level up.
            var lines = new[]
            {
                "scenario", Meta("Zero"), "{\"Steps\":[\"Offset=0\"]}",
                "scenario", Meta("../escape"), "{\"Steps\":[]}"
            };

            await _manager.SaveCaseDataAsync(lines);

            // The entity carries the block's device, protocol and description.
            var entity = new CalibrationEntity(TypeCalibrationEntity.Container, "0001", "Auto Detection Protocol", "Вход 1");
            var header = _manager.GetCasesForDevice(entity).Single();
            Assert.Equal("Zero", header.Name);
            // Type 0 in the block comes back as Standart.
            Assert.Equal(TypeScenario.Standart, header.Type);
            Assert.Equal(new[] { "Offset=0" }, (await _manager.LoadCaseDataAsync(header)).Steps);
            // There is exactly one file under the test folder, the Zero case, so the ../escape
            // block wrote nothing anywhere under it.
            Assert.Single(Directory.GetFiles(Folder, "*", SearchOption.AllDirectories));
        }
    }
}
