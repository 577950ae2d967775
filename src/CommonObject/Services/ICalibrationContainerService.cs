/*
 * Services a device's communication may offer through GetService. A device with containers offers
 * ICalibrationContainerService; an "Auto Detection Protocol" device offers the plug-in matching it
 * carries as IDevMatchingService.
 */
using System.Collections.Generic;
using CalibrationUtilityTool.CommonObject.ConfigurationClasses;
using CalibrationUtilityTool.CommonObject.DeviceMap.DeviceMatch;

namespace CalibrationUtilityTool.CommonObject.Services
{
    public interface IDeviceService
    {
        string Name { get; }
    }

    public interface ICalibrationContainerService : IDeviceService
    {
        IReadOnlyDictionary<int, CalibrationContainer> Containers { get; }
    }

    public interface IDevMatchingService : IDeviceService, IDeviceMatchingService
    {
        IReadOnlyList<KeyValuePair<int, IDeviceMatchingPlugin>> Items { get; }
    }

    public class CalibrationContainer
    {
        public CalibrationContainer(int id, string caption)
        {
            Id = id;
            Caption = caption;
        }

        public int Id { get; }

        public string Caption { get; }
    }

    /// <summary>
    /// A container id as text has four digits: 0 is "0000", 12 is "0012".
    /// </summary>
    public static class ExtensionContainer
    {
        public static string ContainerIdToString(this int id) => id.ToString("D4");

        public static int ContainerIdToInt(this string id) => int.Parse(id);
    }
}
