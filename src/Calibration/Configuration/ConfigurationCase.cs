/*
 * A calibration case: its metadata and the steps a calibration plug-in runs. On disk and in a
 * device's data a case is one block of three lines: the marker "scenario", the metadata JSON and
 * the case JSON.
 */
using System.Collections.Generic;
using Calibration.Configuration.DataTypes;

namespace Calibration.Configuration.DataTypes
{
    public enum TypeScenario
    {
        Standart,
        Custom,
        CasTool,
        CalibrationCase
    }
}

namespace Calibration.Configuration
{
    public class ConfigurationCaseMetadata
    {
        public string Name { get; set; }

        public string Dev { get; set; }

        public string Description { get; set; }

        public string ProtocolType { get; set; }

        public TypeScenario Type { get; set; }

        public int Order { get; set; }

        public string Tooltip { get; set; }
    }

    public class ConfigurationCase : ConfigurationCaseMetadata
    {
        /// <summary>
        /// Steps as the case-tool plug-in writes them and the case plug-in reads them.
        /// </summary>
        public List<string> Steps { get; set; } = new List<string>();

        public static ConfigurationCase CreateCase() => new ConfigurationCase { Type = TypeScenario.Custom };
    }
}
