/*
 * Contract that takes a calibration entity and returns its case headers wrapped in a
 * ReadOnlyCollection, so callers cannot add or remove items.
 */
using System.Collections.ObjectModel;
using CalibrationUtilityTool.CommonObject.CalibrationCases;
using CalibrationUtilityTool.CommonObject.Type;

namespace CalibrationUtilityTool.ViewModels.CalibrationSelectionViewModels
{
    public interface ILoadCases
    {
        ReadOnlyCollection<IConfigurationCaseHeader> LoadCases(CalibrationEntity entity);
    }
}
