/*
 * The device map store, the headers it lists, and the plug-in matching entries a device carries.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Calibration.DeviceMap;
using CalibrationUtilityTool.CommonObject.DeviceMap;
using CalibrationUtilityTool.CommonObject.Type;

namespace CalibrationUtilityTool.CommonObject.ConfigurationClasses
{
    public interface IDeviceMapManager
    {
        IEnumerable<IDeviceMapHeader> GetDeviceMappings();

        Task<IConfigurationMap> LoadMapDataAsync(IDeviceMapHeader config);

        Task<IEnumerable<KeyValuePair<string, IConfigurationMap>>> SaveMapDataAsync(IEnumerable<string> dataStr);

        void DeleteCaseData(IDeviceMapHeader map);
    }
}

namespace CalibrationUtilityTool.CommonObject.DeviceMap
{
    public interface IDeviceMapHeader
    {
        int Id { get; }

        string Dev { get; }

        string Protocol { get; }

        string Description { get; }

        object Bundle { get; }
    }

    public class FileDeviceMapHeader : IDeviceMapHeader
    {
        public FileDeviceMapHeader(string dev, string protocol, string fileName, string description)
        {
            Id = FileHeaderIds.For(fileName);
            Dev = dev;
            Protocol = protocol;
            Bundle = fileName;
            Description = description;
        }

        public int Id { get; }

        public string Dev { get; }

        public string Protocol { get; }

        public string Description { get; }

        public object Bundle { get; }
    }
}

namespace CalibrationUtilityTool.CommonObject.DeviceMap.DeviceMatch
{
    public interface IDeviceMatchingPlugin
    {
        string Identity { get; }

        TypePlugin PluginType { get; }

        string PluginName { get; }
    }

    public interface ICreatorMatch
    {
        IEnumerable<IDeviceMatchingPlugin> GetMatchData(IEnumerable<string> data);
    }
}
