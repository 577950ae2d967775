/*
 * The case store and the plug-in matching as the view models use them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Calibration.Configuration;
using CalibrationUtilityTool.CommonObject.CalibrationCases;
using CalibrationUtilityTool.CommonObject.Type;

namespace CalibrationUtilityTool.CommonObject.ConfigurationClasses
{
    public interface ICalibrationCaseManager
    {
        IEnumerable<IConfigurationCaseHeader> GetAllCases();

        IEnumerable<IConfigurationCaseHeader> GetCasesForDevice(CalibrationEntity entity);

        IConfigurationCaseHeader GetLastHopeCaseForDevice(CalibrationEntity entity);

        Task ImportCasesAsync(IEnumerable<string> names);

        Task ExportCasesAsync(string destPath, IEnumerable<IConfigurationCaseHeader> files);

        Task<IEnumerable<IConfigurationCaseHeader>> GetAllCasesAsync();

        Task<IEnumerable<IConfigurationCaseHeader>> GetCasesForDeviceAsync(CalibrationEntity[] entities);

        Task<ConfigurationCase> LoadCaseDataAsync(IConfigurationCaseHeader config);

        Task SaveCaseDataAsync(IConfigurationCaseHeader config, ConfigurationCase data);

        Task SaveCaseDataAsync(IEnumerable<string> dataStr);

        Task DeleteCaseDataAsync(IConfigurationCaseHeader config);

        Task RenameCaseAsync(IConfigurationCaseHeader config, string newName);

        string GetFilePath(string name);
    }

    public interface IDeviceMatchingService
    {
        string GetCalibratorPluginName(CalibrationEntity identity);

        string GetCalibratorPluginBaseName(CalibrationEntity identity);

        string GetCaseToolPluginName(CalibrationEntity identity);
    }
}
