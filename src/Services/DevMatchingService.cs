/*
 * Answers plugin-name lookups from a fixed in-memory list of matching plugins passed in at
 * construction, with no configuration read. The constructor pairs each plugin with an integer key
 * converted from its Identity. Each lookup then searches that list in order and returns the first
 * hit's PluginName, or null when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using CalibrationUtilityTool.CommonObject;
using CalibrationUtilityTool.CommonObject.Communication;
using CalibrationUtilityTool.CommonObject.ConfigurationClasses;
using CalibrationUtilityTool.CommonObject.DeviceMap.DeviceMatch;
using CalibrationUtilityTool.CommonObject.Services;
using CalibrationUtilityTool.CommonObject.Type;
namespace CalibrationUtilityTool.Services
{
    public class DevMatchingService : IDevMatchingService
    {
        public DevMatchingService(IEnumerable<IDeviceMatchingPlugin> items)
        {
            // A null plugin sequence yields an empty read-only list, so the lookups return null
            // instead of throwing. Input order is kept, and that order decides which duplicate a
            // lookup finds first.
            Items = items?.Select(e => new KeyValuePair<int, IDeviceMatchingPlugin>(ExtensionContainer.ContainerIdToInt(e.Identity), e)).ToList().AsReadOnly() ?? new List<KeyValuePair<int, IDeviceMatchingPlugin>>().AsReadOnly();
        }

        #region Implementation of IDeviceService

        public string Name => "DevMatchingService";

        #endregion

        #region Implementation of IDevMatchingService

        public string GetCalibratorPluginName(CalibrationEntity identity)
        {
            // When no item matches, FirstOrDefault yields a default pair whose Value is null, and
            // the ?. turns that into a null name.
            return this.Items.FirstOrDefault(d => d.Value.Identity == identity.Identity && d.Value.PluginType == TypePlugin.Calibrator).Value?.PluginName;
        }

        public string GetCalibratorPluginBaseName(CalibrationEntity identity)
        {
            // Selects by the converted key alone, taking the first item whose key is 0 whatever
            // the identity argument holds.
            return this.Items.FirstOrDefault(d => d.Key == 0).Value?.PluginName;
        }

        public string GetCaseToolPluginName(CalibrationEntity identity)
        {
            return this.Items.FirstOrDefault(d => d.Value.Identity == identity.Identity && d.Value.PluginType == TypePlugin.CaseTool).Value?.PluginName;
        }
        #endregion

        public IReadOnlyList<KeyValuePair<int, IDeviceMatchingPlugin>> Items { get; }
    }
}
