/*
 * A device map names the calibration parameters of one device. On disk and in a device's data a
 * map is one block of three lines: the marker CalibConfig.MapId, the metadata JSON and the map
 * JSON; files and blocks are read by the same code.
 */
using System.Collections.Generic;
using System.IO;
using CalibrationUtilityTool.CommonTools.Serialization;
using CalibrationUtilityTool.Config;

namespace Calibration.DeviceMap
{
    public interface IConfigurationMap
    {
        List<string> Parameters { get; }
    }

    public class ConfigurationMapMetadata
    {
        public string Dev { get; set; }

        public string ProtocolType { get; set; }

        public string Description { get; set; }
    }

    public class ConfigurationMap : IConfigurationMap
    {
        public List<string> Parameters { get; set; } = new List<string>();
    }

    public interface IConfigurationMapProvider
    {
        ConfigurationMapMetadata ReadMetaData(string fileName);

        ConfigurationMapMetadata ReadMetaData(IEnumerable<string> block);

        ConfigurationMap ReadConfiguration(string fileName);

        ConfigurationMap ReadConfiguration(IEnumerable<string> block);

        void SaveConfiguration(string fileName, ConfigurationMapMetadata meta, ConfigurationMap map);
    }

    public class ConfigurationMapProviderJSON : IConfigurationMapProvider
    {
        public ConfigurationMapMetadata ReadMetaData(string fileName) => ReadMetaData(File.ReadLines(fileName));

        public ConfigurationMapMetadata ReadMetaData(IEnumerable<string> block) => Serialization.ReadBlockLine<ConfigurationMapMetadata>(block, 1);

        public ConfigurationMap ReadConfiguration(string fileName) => ReadConfiguration(File.ReadLines(fileName));

        public ConfigurationMap ReadConfiguration(IEnumerable<string> block) => Serialization.ReadBlockLine<ConfigurationMap>(block, 2);

        public void SaveConfiguration(string fileName, ConfigurationMapMetadata meta, ConfigurationMap map) =>
            Serialization.WriteBlock(fileName, Default.CalibConfig.MapId, meta, map);
    }
}
