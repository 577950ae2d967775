/*
 * What a calibration is run on: a whole device, or one container of a device, named by its
 * identity (device name or container id) and protocol.
 */
namespace CalibrationUtilityTool.CommonObject.Type
{
    public enum TypeCalibrationEntity
    {
        Device,
        Container
    }

    public enum TypePlugin
    {
        Calibrator,
        CaseTool
    }

    public class CalibrationEntity
    {
        public CalibrationEntity(TypeCalibrationEntity type, string identity, string protocol, string title)
        {
            Type = type;
            Identity = identity;
            Protocol = protocol;
            Title = title;
        }

        public TypeCalibrationEntity Type { get; }

        public string Identity { get; }

        public string Protocol { get; }

        public string Title { get; }
    }
}
