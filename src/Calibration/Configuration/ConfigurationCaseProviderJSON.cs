/*
 * Reads and writes case blocks. A file holds the block's lines, so a file and a block of a
 * device's data are read by the same code.
 */
using System.Collections.Generic;
using System.IO;
using CalibrationUtilityTool.CommonTools.Serialization;

namespace Calibration.Configuration
{
    public interface IConfigurationCaseProvider
    {
        ConfigurationCaseMetadata ReadMetaData(string fileName);

        ConfigurationCaseMetadata ReadMetaData(IEnumerable<string> block);

        ConfigurationCase ReadConfiguration(string fileName);

        ConfigurationCase ReadConfiguration(IEnumerable<string> block);

        void WriteConfiguration(string fileName, ConfigurationCaseMetadata meta, ConfigurationCase data);
    }

    public class ConfigurationCaseProviderJSON : IConfigurationCaseProvider
    {
        public const string CaseId = "scenario";

        public ConfigurationCaseMetadata ReadMetaData(string fileName) => ReadMetaData(File.ReadLines(fileName));

        public ConfigurationCaseMetadata ReadMetaData(IEnumerable<string> block) => Serialization.ReadBlockLine<ConfigurationCaseMetadata>(block, 1);

        public ConfigurationCase ReadConfiguration(string fileName) => ReadConfiguration(File.ReadLines(fileName));

        public ConfigurationCase ReadConfiguration(IEnumerable<string> block) => Serialization.ReadBlockLine<ConfigurationCase>(block, 2);

        public void WriteConfiguration(string fileName, ConfigurationCaseMetadata meta, ConfigurationCase data) =>
            Serialization.WriteBlock(fileName, CaseId, meta, data);
    }
}
