/*
 * The contracts of the calibration plug-ins. A case module runs cases on a device and shows its
 * coefficients; a case-tool module edits cases. Both are exported to MEF with a TypeName that the
 * device-matching file names.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Controls;
using Calibration.Configuration;
using Calibration.DeviceMap;
using CalibrationUtilityTool.Interaction.CalibrationUtils;

namespace CalibrationUtilityTool.CommonObject.CalibrationCases
{
    public interface IPluginMetadata
    {
        string TypeName { get; }
    }

    public interface ICalibrationCaseModule
    {
        ICalibrationUtility CreateCalibrationUtility(Device device);

        ICalibrationCase CreateCase(object host, Device device, ConfigurationCase caseData, ICalibrationUtility calibrationUtility);

        ICalibrationView CreateView(object host, Device device, ConfigurationMap deviceMap, ICalibrationUtility calibrationUtility);
    }

    public interface ICalibrationCaseToolModule
    {
        ICalibrationCaseTool CreateCaseTool(object host, ConfigurationCase caseData, IConfigurationMap deviceMap);
    }

    public interface ICalibrationPlg
    {
        ContentControl View { get; }

        INotifyPropertyChanged ViewModel { get; }
    }

    public interface ICalibrationCase : ICalibrationPlg
    {
        bool InProgress { get; }

        Task BeginCalibration();

        void EndCalibration();

        /// <summary>
        /// The device's coefficients as they are, for the backup that RestoreCalibration writes back.
        /// </summary>
        Task<byte[]> SaveAllCalibrationParameters();
    }

    public interface ICalibrationView : ICalibrationPlg
    {
        Task LoadCalibrationParameters();
    }

    public interface ICalibrationCaseTool : ICalibrationPlg
    {
        bool IsValid { get; }

        void SetEditing(bool editing);

        ConfigurationCase GetConfiguration();
    }
}
