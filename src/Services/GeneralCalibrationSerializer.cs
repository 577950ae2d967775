/*
 * Stores what an "Auto Detection Protocol" device hands over on connect: its case and map blocks
 * go to the case and map stores, and its matching block becomes the DevMatchingService that the
 * device then offers to the calibrator.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalibrationUtilityTool.CommonObject.Communication;
using CalibrationUtilityTool.CommonObject.ConfigurationClasses;
using CalibrationUtilityTool.CommonObject.DeviceMap;
using CalibrationUtilityTool.CommonObject.DeviceMap.DeviceMatch;
using CalibrationUtilityTool.CommonObject.Services;

namespace CalibrationUtilityTool.Services
{
    public class GeneralCalibrationSerializer : ICalibrationSerializer
    {
        private readonly ICalibrationCaseManager _caseMngr;
        private readonly IDeviceMapManager _devMapMngr;
        private readonly IDeviceMatchingService _devMatchingService;

        public GeneralCalibrationSerializer(ICalibrationCaseManager caseMngr, IDeviceMapManager devMapMngr, IDeviceMatchingService devMatchingService)
        {
            _caseMngr = caseMngr;
            _devMapMngr = devMapMngr;
            _devMatchingService = devMatchingService;
        }

        public async Task<IDevMatchingService> DeserializeAsync(IEnumerable<string> data)
        {
            var lines = data.ToList();
            await _caseMngr.SaveCaseDataAsync(lines);
            await _devMapMngr.SaveMapDataAsync(lines);
            return new DevMatchingService((_devMatchingService as ICreatorMatch)?.GetMatchData(lines));
        }
    }
}
