/*
 * Static settings read by every service. Paths are relative: App makes the executable's folder the
 * current directory before anything reads them.
 */
using System.IO;

namespace CalibrationUtilityTool.Config
{
    public static class Default
    {
        public static string CalibrationCaseConfigurationPath => "Cases";

        public static string CalibrationCaseConfigurationExt => ".json";

        public static string CalibrationDeviceMapPath => "DeviceMaps";

        public static string CalibrationDeviceMapExt => ".json";

        public static string CalibrationDeviceBackupPath => "Backups";

        public static string CalibrationDeviceMatchingFile => "DeviceMatching.json";

        public static string AdjustmentToolParameterFilePath => "AdjustmentToolParameters.json";

        /// <summary>
        /// {0} takes the culture suffix: empty for Russian, ".en" for English.
        /// </summary>
        public static string HelpFileName => Path.Combine("Help", "CalibrationUtilityTool{0}.html");

        public static string PluginFolderPath => "Plugins";

        public static string CommunicationFolderPath => "Communications";

        public static string LoggingPath => "Logs";

        /// <summary>
        /// Markers that open the device map and plug-in matching blocks in a device's data.
        /// </summary>
        public static class CalibConfig
        {
            public const string MapId = "map";

            public const string MatchId = "matching";
        }
    }
}
