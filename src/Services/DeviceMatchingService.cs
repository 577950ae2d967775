/*
 * Looks up plugin names for a calibration entity by reading the device matching file from its
 * configured path on every call, with no caching. Each lookup finds the protocol whose name equals
 * the entity's Protocol and then a device within it. The class also extracts matching plugin
 * entries from a flat string sequence.
 */
using CalibrationUtilityTool.CommonObject.ConfigurationClasses;
using CalibrationUtilityTool.CommonObject.Type;
using CalibrationUtilityTool.CommonObject.DeviceMap.DeviceMatch;
using Calibration.DeviceMatching;
using CalibrationUtilityTool.Config;
using System.Collections.Generic;
using System.Linq;
using Calibration.DeviceMatching.Models;

namespace CalibrationUtilityTool.Services
{
    public class DeviceMatchingService : IDeviceMatchingService, ICreatorMatch
    {
        public DeviceMatchingService()
        {
        }

        #region Implementation of IDeviceMatching

        public string GetCalibratorPluginName(CalibrationEntity identity)
        {
            var config = DeviceMatchingProvider.ReadDeviceMachingConfiguration(Default.CalibrationDeviceMatchingFile);

            var startProtocol = config.Protocols.FirstOrDefault(p => p.Name == identity.Protocol);

            return startProtocol?.Devices.FirstOrDefault(d => d.Identity == identity.Identity && d.PluginType == TypePlugin.Calibrator)?.PluginName;
        }

        public string GetCalibratorPluginBaseName(CalibrationEntity identity)
        {
            var config = DeviceMatchingProvider.ReadDeviceMachingConfiguration(Default.CalibrationDeviceMatchingFile);

            var startProtocol = config.Protocols.FirstOrDefault(p => p.Name == identity.Protocol);

            // Unlike the other lookups, this one ignores the entity's identity and the plugin type
            // and returns the device registered under identity "0000" in that protocol.
            return startProtocol?.Devices.FirstOrDefault(d => d.Identity == "0000")?.PluginName;
        }

        public string GetCaseToolPluginName(CalibrationEntity identity)
        {
            var config = DeviceMatchingProvider.ReadDeviceMachingConfiguration(Default.CalibrationDeviceMatchingFile);

            var startProtocol = config.Protocols.FirstOrDefault(p => p.Name == identity.Protocol);

            return startProtocol?.Devices.FirstOrDefault(d => d.Identity == identity.Identity && d.PluginType == TypePlugin.CaseTool)?.PluginName;
        }

        /// <summary>
        /// Only the first MatchId marker is used: it and the one string after it go to the
        /// provider. Returns null when no marker is present.
        /// </summary>
        public IEnumerable<IDeviceMatchingPlugin> GetMatchData(IEnumerable<string> data)
        {
            var str = data.ToList();
            for (int i = 0; i < str.Count; i++)
            {
                if (str[i] == Default.CalibConfig.MatchId)
                {
                    return DeviceMatchingProvider.ReadContainerProtocolMatching(str.Skip(i).Take(2)).Items;
                }
            }
            return null;
        }
        #endregion
    }
}
