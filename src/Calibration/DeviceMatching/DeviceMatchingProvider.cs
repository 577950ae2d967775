/*
 * Reads which calibration and case-tool plug-ins serve which device: from the device-matching
 * file (per protocol), or from a device's matching block (the marker CalibConfig.MatchId, then
 * the matching JSON).
 */
using System.Collections.Generic;
using System.IO;
using Calibration.DeviceMatching.Models;
using CalibrationUtilityTool.CommonObject.DeviceMap.DeviceMatch;
using CalibrationUtilityTool.CommonObject.Type;
using CalibrationUtilityTool.CommonTools.Serialization;

namespace Calibration.DeviceMatching.Models
{
    public class DeviceMatchingItem : IDeviceMatchingPlugin
    {
        public string Identity { get; set; }

        public TypePlugin PluginType { get; set; }

        public string PluginName { get; set; }
    }

    public class ProtocolMatching
    {
        public string Name { get; set; }

        public List<DeviceMatchingItem> Devices { get; set; } = new List<DeviceMatchingItem>();
    }

    public class DeviceMatchingConfiguration
    {
        public List<ProtocolMatching> Protocols { get; set; } = new List<ProtocolMatching>();
    }

    public class ContainerProtocolMatching
    {
        public List<DeviceMatchingItem> Items { get; set; } = new List<DeviceMatchingItem>();
    }
}

namespace Calibration.DeviceMatching
{
    public static class DeviceMatchingProvider
    {
        public static DeviceMatchingConfiguration ReadDeviceMachingConfiguration(string fileName) =>
            (DeviceMatchingConfiguration)Serialization.DeserializeJson(File.ReadAllText(fileName), typeof(DeviceMatchingConfiguration));

        public static ContainerProtocolMatching ReadContainerProtocolMatching(IEnumerable<string> block) =>
            Serialization.ReadBlockLine<ContainerProtocolMatching>(block, 1);
    }
}
