/*
 * Lets the user pick calibration cases for a whole device and chooses which selection view model a
 * device gets. The device variant builds its entity from the device name and the normalized
 * protocol name and loads cases at once in its constructor. The factory asks
 * CalibrationEntityHelper for the device's entity type and creates the matching POCO view model.
 */
using CalibrationUtilityTool.Common;
using CalibrationUtilityTool.CommonObject;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using CalibrationUtilityTool.CommonObject.Type;

namespace CalibrationUtilityTool.ViewModels.CalibrationSelectionViewModels
{
    [POCOViewModel]
    public class DeviceCalibrationSelectionViewModel : BaseCalibrationSelectionViewModel
    {
        public DeviceCalibrationSelectionViewModel(ILoadCases loader, Device device) : base(loader)
        {
            // The protocol name is normalized before it becomes part of the entity that cases are
            // looked up by.
            string protocol = CalibrationEntityHelper.NormalizeProtocolName(device.DeviceCommunication.ProtocolName);

            CalibrationEntity calibrationEntity = new CalibrationEntity(TypeCalibrationEntity.Device,
                device.DeviceName, protocol, string.Empty);
            // Loads during construction, so the cases are ready as soon as the factory returns.
            LoadCases(calibrationEntity);
        }
    }

    public static class FactoryCalibrationSelectionViewModel
    {

        public static BaseCalibrationSelectionViewModel GetInstance(ILoadCases loader , Device device)
        {
            TypeCalibrationEntity type = CalibrationEntityHelper.ToTypeCalibrationEntity(device);

            // Stays null for any entity type other than Device or Container.
            BaseCalibrationSelectionViewModel instance = null;

            switch (type)
            {
                case TypeCalibrationEntity.Device:
                    // ViewModelSource.Create builds the POCO proxy, whose virtual properties raise
                    // change notices and call OnXChanged methods.
                    instance = ViewModelSource.Create(() => new DeviceCalibrationSelectionViewModel(loader, device ));
                    break;
                case TypeCalibrationEntity.Container:
                    instance = ViewModelSource.Create(() => new ContainerCalibrationSelectionViewModel(loader, device));
                    break;
            }

            return instance;
        }
    }
}
