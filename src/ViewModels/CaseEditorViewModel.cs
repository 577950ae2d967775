/*
 * Drives the case editor. It lists protocols from the communication modules, narrows the device
 * maps to the chosen protocol, and loads the case-tool plug-in for the chosen map, whose view and
 * view model the screen hosts. Under DevExpress POCO conventions the generated setters call the
 * On…Changed and On…Changing methods, so choosing a protocol refills DeviceMaps and choosing a map
 * reloads the plug-in. Saving stamps the plug-in's configuration with the map, name and protocol
 * and hands it to the parent CaseManagerViewModel according to Mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CalibrationUtilityTool.CommonObject.CalibrationCases;
using CalibrationUtilityTool.CommonObject.Communication;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Controls;
using CalibrationUtilityTool.Common;
using CalibrationUtilityTool.CommonObject.ConfigurationClasses;
using CalibrationUtilityTool.CommonObject.DeviceMap;
using CalibrationUtilityTool.CommonObject.Type;
using CalibrationUtilityTool.CommonResources.ViewModel;
using CalibrationUtilityTool.Localization.Properties;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Calibration.Configuration;
using Calibration.Configuration.DataTypes;
using PluginModelView = System.Lazy<CalibrationUtilityTool.CommonObject.CalibrationCases.ICalibrationCaseToolModule, CalibrationUtilityTool.CommonObject.CalibrationCases.IPluginMetadata>;
using CalibrationUtilityTool.Config.Logging;

namespace CalibrationUtilityTool.ViewModels
{
    [POCOViewModel(ImplementINotifyPropertyChanging = true)]
    public class CaseEditorViewModel : ISupportParentViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Only names in this list are checked by GetValidationError, and any other name yields no
        /// error.
        /// </summary>
        protected string[] ValidatedProperties = { "CaseName", "DeviceProtocolSelected", "DeviceMapSelected"};

        /// <summary>
        /// Computed from the current plug-in and null when none is loaded, so LoadPlugin raises its
        /// change notification by hand.
        /// </summary>
        public ContentControl PluginView
        {
            get { return this._currentEditorPlg?.View; }
        }

        public INotifyPropertyChanged PluginViewModel
        {
            get { return this._currentEditorPlg?.ViewModel; }
        }
        
        /// <summary>
        /// Case tool built by the plug-in for the selected map. It stays null until a load
        /// succeeds, after a failed load and when the map selection is cleared.
        /// </summary>
        private ICalibrationCaseTool _currentEditorPlg;
        /// <summary>
        /// Counts the plug-in loads and the cleared selections, so that a load which a later
        /// selection has overtaken neither sets its tool nor ends LoadingPlugin.
        /// </summary>
        private int _pluginLoad;
        private readonly INotificationService _notificationService;
        private readonly IDeviceMapManager _devMapMngr;
        private readonly IDeviceMatchingService _devMatchingService;
        private readonly string _initIdentity;
        /// <summary>
        /// Configuration passed to each created case tool. Its Dev is overwritten with the selected
        /// map's device before every load.
        /// </summary>
        private ConfigurationCase _caseConfig;

        /// <summary>
        /// Lazy plug-in exports with metadata. A plug-in is instantiated only when LoadPlugin reads
        /// Value.
        /// </summary>
        private readonly List<PluginModelView> _plgList;

        public CaseEditorViewModel(IDeviceMapManager devMapMngr,
                                   string caseName,
                                   string identity,
                                   string protocol,
                                   IEnumerable<PluginModelView> plgList,
                                   IEnumerable<ICommunication> communication, 
                                   INotificationService notificationService, 
                                   IDeviceMatchingService devMatchingService, 
                                   ConfigurationCase caseConfig)
        {
            this._initIdentity = identity;
            this._devMapMngr = devMapMngr;
            this._notificationService = notificationService;
            this._devMatchingService = devMatchingService;
            this._plgList = plgList.ToList();

            this.CaseName = caseName;
            this._caseConfig = caseConfig;

            this.DeviceMaps = new ObservableCollection<IDeviceMapHeader>();
            // Each entry maps the normalized protocol name to a display text: the normalized name
            // when the title contains Modbus, otherwise the module title. Distinct compares key
            // and text together, so two modules with the same protocol and title give one entry.
            // The same protocol under two different non-Modbus titles gives two entries.
            this.DeviceProtocols =
                new ObservableCollection<KeyValuePair<string, string>>(communication
                    .Select(e => new KeyValuePair<string, string>(CalibrationEntityHelper.NormalizeProtocolName(e.ProtocolName),
                        e.Title.Contains("Modbus") ? CalibrationEntityHelper.NormalizeProtocolName(e.ProtocolName) : e.Title))
                    .Distinct());
            // With no match, FirstOrDefault returns a default pair whose Key is null, which leaves
            // no protocol selected.
            this.DeviceProtocolSelected = this.DeviceProtocols.FirstOrDefault(e => (e.Key == protocol)).Key;
            this.DeviceMapSelected = null;
            // Picks the map whose device equals the given identity. With no match the selection
            // stays null.
            this.DeviceMapSelected = this.DeviceMaps.FirstOrDefault(e => e.Dev.Equals(identity))?.Id;
            this.OnDeviceMapSelectedChanging(this.DeviceMapSelected);

            // Save is enabled only while IsValid holds, which also requires a loaded plug-in that
            // is valid.
            Func<bool> canSaveCase = () => this.IsValid;
            this.SaveCommand = new AsyncCommand(SaveCase, canSaveCase);
            this.CancelCommand = new DelegateCommand(() => (this.ParentViewModel as CaseManagerViewModel)?.CommandCancel());
        }

        #region Properties

        public object ParentViewModel { get; set; }

        public virtual ObservableCollection<KeyValuePair<string, string>> DeviceProtocols { get; set; }

        public virtual string DeviceProtocolSelected { get; set; }

        /// <summary>
        /// Replaces DeviceMaps with the headers of the chosen protocol and clears the map, whose
        /// plug-in belongs to the previous protocol. It raises IdentityTxt and
        /// IsSelectedProtocol because both are computed from the protocol.
        /// </summary>
        protected void OnDeviceProtocolSelectedChanged()
        {
            DeviceMaps = new ObservableCollection<IDeviceMapHeader>(_devMapMngr.GetDeviceMappings().Where(h => h.Protocol == DeviceProtocolSelected));
            DeviceMapSelected = null;
            this.RaisePropertyChanged(e => e.IdentityTxt);
            this.RaisePropertyChanged(e => e.IsSelectedProtocol);
        }

        public virtual ObservableCollection<IDeviceMapHeader> DeviceMaps { get; set; }

        public virtual int? DeviceMapSelected { get; set; }

        /// <summary>
        /// Runs before the new value is stored, so DeviceMapSelected still holds the old one. An
        /// unchanged value skips a reload, null drops the plug-in and any load still running, and
        /// any other id loads the plug-in for the matching header. LoadPlugin is not awaited, so
        /// the setter returns while the load continues.
        /// </summary>
        protected void OnDeviceMapSelectedChanging(int? newValue)
        {
            if (DeviceMapSelected.Equals(newValue))
                return;

            if (newValue != null)
            {
                var selectedDevice = DeviceMaps.FirstOrDefault(e => e.Id == newValue);
                this.LoadPlugin(selectedDevice);
            }
            else
            {
                this._pluginLoad++;
                this._currentEditorPlg = null;
                this.LoadingPlugin = false;
                this.RaisePropertyChanged(vm => vm.PluginView);
                this.RaisePropertyChanged(vm => vm.PluginViewModel);
            }
        }

        public bool IsSelectedProtocol { get { return !String.IsNullOrEmpty(this.DeviceProtocolSelected); } }

        public string IdentityTxt
        {
            get
            {
                // An entity with an empty device and description is built only to ask whether the
                // protocol denotes a container. Any other result, including a null entity, shows
                // the device label.
                CalibrationEntity calibrationEntity = CalibrationEntityHelper.CreateCalibrationEntity("", this.DeviceProtocolSelected, string.Empty);

                if ((calibrationEntity != null) && (calibrationEntity.Type == TypeCalibrationEntity.Container))
                    return Resources.CaseManagerContainerTxt;

                return Resources.CaseManagerDeviceTxt;
            }
        }

        /// <summary>
        /// Gets the plug-in type name from the matching service, using an entity built from the map
        /// header, then picks the plug-in whose metadata TypeName equals it. LoadingPlugin stays
        /// true across the asynchronous map-data load and tool creation, and the latest load resets
        /// it even on failure. A load that a later selection has overtaken is dropped.
        /// </summary>
        private async Task LoadPlugin(IDeviceMapHeader devHeader)
        {
            var typeName = this._devMatchingService.GetCaseToolPluginName(CalibrationEntityHelper.CreateCalibrationEntity(devHeader.Dev, devHeader.Protocol, devHeader.Description));
            var plgModule = this._plgList.FirstOrDefault(e => e.Metadata.TypeName.Equals(typeName));
            var load = ++this._pluginLoad;

            this.LoadingPlugin = true;
            try
            {
                var typeMappingConfig = await this._devMapMngr.LoadMapDataAsync(devHeader);
                if (load != this._pluginLoad)
                    return;

                // Dev is set before CreateCaseTool so that the tool receives the configuration of
                // the device being loaded.
                this._caseConfig.Dev = devHeader.Dev;
                var newCasePlg = plgModule.Value.CreateCaseTool(this,
                    this._caseConfig, typeMappingConfig);
                this._currentEditorPlg = newCasePlg;
                // The new tool starts in the current editing state, and OnModeChanged keeps it in
                // step afterwards.
                this._currentEditorPlg.SetEditing(this.Editing);
                this.RaisePropertyChanged(vm => vm.PluginView);
                this.RaisePropertyChanged(vm => vm.PluginViewModel);
            }
            catch (Exception ex) when (load == this._pluginLoad)
            {
                // A failure leaves no plug-in, so IsValid becomes false and saving stays disabled.
                // The error is logged and a notification is shown.
                this._currentEditorPlg = null;
                this.RaisePropertyChanged(vm => vm.PluginView);
                this.RaisePropertyChanged(vm => vm.PluginViewModel);
                JalmenexLogging.LogErrorException(this.GetType(), "LoadPlugin", "", ex);

                this._notificationService.CreateCustomNotification(new NotificationViewModel(Resources.NotificationCaseLoadErrorTitle, Resources.NotificationCaseLoadExceptionMessage)).ShowAsync();
            }
            finally
            {
                if (load == this._pluginLoad)
                    this.LoadingPlugin = false;
            }
        }

        public virtual CaseEditMode Mode { get; set; }

        /// <summary>
        /// Editing is computed from Mode, so its change is raised here and passed on to the current
        /// tool.
        /// </summary>
        protected void OnModeChanged()
        {
            this.RaisePropertyChanged(e => e.Editing);
            this.RaisePropertyChanged(e => e.Creating);
            this._currentEditorPlg?.SetEditing(this.Editing);
        }

        public bool Editing
        {
            get { return this.Mode != CaseEditMode.Viewing; }
        }

        public bool Creating
        {
            get { return this.Mode == CaseEditMode.Creating; }
        }

        public virtual bool LoadingPlugin { get; set; }

        public virtual string CaseName { get; set; }

        #endregion //Properties

        #region Commands
        public DevExpress.Mvvm.Native.IDelegateCommand LoadedCommand
        {
            get;
        }

        public DevExpress.Mvvm.Native.IDelegateCommand SaveCommand { get; }

        public DevExpress.Mvvm.Native.IDelegateCommand CancelCommand { get; }

        /// <summary>
        /// Takes the plug-in's configuration and overwrites Dev and Description from the selected
        /// map header, then Name, ProtocolType and Type. It passes the result to the parent's save
        /// method for the current Mode, and in Viewing mode nothing is sent. Exceptions are logged and
        /// reported by notification, not rethrown.
        /// </summary>
        private async Task SaveCase()
        {
            try
            {
                var caseConfig = this._currentEditorPlg?.GetConfiguration();
                caseConfig.Dev = this.DeviceMaps.FirstOrDefault(e => this.DeviceMapSelected.HasValue && e.Id == this.DeviceMapSelected.Value)?.Dev;
                caseConfig.Description = DeviceMaps.FirstOrDefault(e => this.DeviceMapSelected != null && e.Id == this.DeviceMapSelected.Value)?.Description;
                caseConfig.Name = this.CaseName;
                caseConfig.ProtocolType = this.DeviceProtocolSelected;
                caseConfig.Type = TypeScenario.CasTool;

                switch (this.Mode)
                {
                    case CaseEditMode.Editing:
                        await (this.ParentViewModel as CaseManagerViewModel)?.CommandSaveForEdit(caseConfig);
                        break;
                    case CaseEditMode.Creating:
                        await (this.ParentViewModel as CaseManagerViewModel)?.CommandSaveForCreate(caseConfig);
                        break;
                    case CaseEditMode.CreatingFrom:
                        await (this.ParentViewModel as CaseManagerViewModel)?.CommandSaveForCreateFrom(caseConfig);
                        break;
                }
            }
            catch(Exception ex)
            {
                JalmenexLogging.LogErrorException(this.GetType(), "SaveCase", "", ex);

                this._notificationService.CreateCustomNotification(new NotificationViewModel(Resources.NotificationCaseSaveErrorTitle, Resources.NotificationCaseSaveExceptionMessage)).ShowAsync();
            }
        }

        #endregion //Commands

        #region IDataErrorInfo
        /// <summary>
        /// Returns null for a valid or unchecked property, and a message otherwise.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                return this.GetValidationError(columnName);
            }
        }

        /// <summary>
        /// An empty string means no object-level error, so errors are reported only per property.
        /// </summary>
        public string Error
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// True only when no listed property has an error and a loaded plug-in reports itself
        /// valid. With no plug-in the null-coalescing yields false. Example: a named case with map
        /// 3 selected whose plug-in failed to load is invalid.
        /// </summary>
        public virtual bool IsValid {
            get {
                bool result = ValidatedProperties?.All(property => GetValidationError(property) == null) ?? false;

                result &= this._currentEditorPlg?.IsValid ?? false;
                return result;
            }
        }

        [SuppressMessage("ReSharper", "SwitchStatementMissingSomeCases")]
        private string GetValidationError(string propertyName)
        {
            if (ValidatedProperties == null || Array.IndexOf(ValidatedProperties, propertyName) < 0)
                return null;

            string result = null;
            switch (propertyName)
            {
                case "CaseName":
                    if (string.IsNullOrEmpty(this.CaseName))
                        result = Resources.ApplicationUnknownError;
                    break;
                case "DeviceProtocolSelected":
                    if (string.IsNullOrEmpty(this.DeviceProtocolSelected))
                        result = Resources.ApplicationUnknownError;
                    break;
                case "DeviceMapSelected":
                    if (!this.DeviceMapSelected.HasValue)
                        result = Resources.ApplicationUnknownError;
                    break;
            }
            return result;
        }

        #endregion
    }
}
