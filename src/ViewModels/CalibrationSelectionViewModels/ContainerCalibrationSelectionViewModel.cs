/*
 * Lets the user pick a calibration container on a device and loads the cases for it. The
 * constructor fills Identities from the device's container service, or with one placeholder
 * container when the service reports none. It then sets IdentitySelected, and each change of that
 * property builds a container CalibrationEntity and hands it to the base LoadCases.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using CalibrationUtilityTool.CommonObject;
using CalibrationUtilityTool.CommonObject.Services;
using CalibrationUtilityTool.CommonObject.Type;
using CalibrationUtilityTool.Localization.Properties;

namespace CalibrationUtilityTool.ViewModels.CalibrationSelectionViewModels
{
    [POCOViewModel]
    public class ContainerCalibrationSelectionViewModel : BaseCalibrationSelectionViewModel
    {
        private Device _device;

        public ContainerCalibrationSelectionViewModel(ILoadCases loader, Device device)
            : base(loader)
        {
            _device = device;

            Identities =
                device.DeviceCommunication.GetService<ICalibrationContainerService>()
                    .Containers.Select(e => e.Value).ToList()
                    .AsReadOnly();

            if (!Identities.Any())
            {
                // Placeholder with id 0 and a localized unknown-container caption, so the list is
                // never empty.
                Identities =
                    new ReadOnlyCollection<CalibrationContainer>(new[]
                    {
                        new CalibrationContainer(0, Resources.CaseManagerUnknownСontainerNameTxt)
                    });
            }

            // Identities is non-empty here, so this assigns a non-null id, which fires
            // OnIdentitySelectedChanged and loads the first container's cases.
            IdentitySelected = Identities.FirstOrDefault()?.Id;
        }

        public virtual int? IdentitySelected { get; set; }

        /// <summary>
        /// Called by the POCO proxy after IdentitySelected changes. A null selection still builds
        /// an entity from id 0 with an empty caption.
        /// </summary>
        protected void OnIdentitySelectedChanged()
        {
            var calibrationEntity = new CalibrationEntity(TypeCalibrationEntity.Container,
                IdentitySelected.GetValueOrDefault().ContainerIdToString(),
                _device.DeviceCommunication.ProtocolName,
                IdentitySelected.HasValue ? Identities.FirstOrDefault(i => i.Id == IdentitySelected.Value)?.Caption : string.Empty);

            LoadCases(calibrationEntity);
        }

        public virtual ReadOnlyCollection<CalibrationContainer> Identities { get; set; }
    }
}
