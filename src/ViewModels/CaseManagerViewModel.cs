/*
 * Manages a list of calibration cases and an editor for the selected one. Case headers are loaded
 * from the case manager, either for the connected device or for all devices. The selected header's
 * full configuration is loaded into a CaseEditorViewModel in Viewing mode. The constructor builds
 * the toolbar commands for create, create-from, edit, delete, import and export, and each of these
 * six checks UIDisabled and IsCheckedColumnShow, so only one action runs at a time. Export has two
 * stages: ExportCase shows a check column, then ApplayAction exports the checked cases or
 * CancelAction drops the column. The public CommandSave and CommandCancel methods finish an editor
 * session and then reload the list or the selected case.
 */
using Calibration.Configuration;
using Calibration.Configuration.DataTypes;
using CalibrationUtilityTool.Common;
using CalibrationUtilityTool.CommonObject;
using CalibrationUtilityTool.CommonObject.CalibrationCases;
using CalibrationUtilityTool.CommonObject.Communication;
using CalibrationUtilityTool.CommonObject.ConfigurationClasses;
using CalibrationUtilityTool.CommonResources.CustomMessageBox;
using CalibrationUtilityTool.CommonResources.Extensions;
using CalibrationUtilityTool.CommonResources.ViewModel;
using CalibrationUtilityTool.Config.Logging;
using CalibrationUtilityTool.Localization.Properties;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using UIThemes;

namespace CalibrationUtilityTool.ViewModels
{
    /// <summary>
    /// Модель представления инструмента редактирования сценариев
    /// </summary>
    [POCOViewModel(ImplementINotifyPropertyChanging = true)]
    public class CaseManagerViewModel
    {
        #region Поля

        /// <summary>
        /// Notification, message box and file or folder dialog services. The notification service
        /// is also passed to every editor built here, and it reports each caught failure.
        /// </summary>
        private readonly INotificationService _notificationService;
        private readonly ICustomMessageBoxService _messageBoxService;
        private readonly IOpenFileDialogService _openFileDialogService;
        private readonly IFolderBrowserDialogService _folderBrowserDialogService;

        /// <summary>
        /// The connected device. It supplies DeviceInfo and AddressInfo, and RefreshCasesList uses
        /// it to filter the case list when ShowAllCases is false.
        /// </summary>
        private readonly Device _device;
        /// <summary>
        /// Case storage. Every load, save, rename, delete, import and export goes through this
        /// manager.
        /// </summary>
        private readonly ICalibrationCaseManager _caseMngr;
        private readonly IDeviceMatchingService _devMatchingService;
        private readonly IDeviceMapManager _devMapMngr;

        /// <summary>
        /// Plugin tool modules with their metadata, held lazily. They are passed unchanged,
        /// together with the communications, into each CaseEditorViewModel.
        /// </summary>
        private readonly IEnumerable<Lazy<ICalibrationCaseToolModule, IPluginMetadata>> _calibrationCasesTool;
        private readonly IEnumerable<ICommunication> _communications;

        #endregion

        #region Конструктор

        public CaseManagerViewModel(INotificationService notificationService, ICustomMessageBoxService messageBoxService, IOpenFileDialogService openDialogService, IFolderBrowserDialogService folderDialogService, Device device, ICalibrationCaseManager caseMngr, IEnumerable<Lazy<ICalibrationCaseToolModule, IPluginMetadata>> calibrationCasesTool, IEnumerable<ICommunication> communications, IDeviceMatchingService devMatchingService, IDeviceMapManager devMapMngr)
        {
            // Only the case manager is checked for null here, so a null manager throws at
            // construction time. The other dependencies are stored as given.
            _caseMngr = caseMngr ?? throw new ArgumentNullException(nameof(caseMngr));
            _communications = communications;
            _devMatchingService = devMatchingService;
            _calibrationCasesTool = calibrationCasesTool;

            _device = device;
            _devMapMngr = devMapMngr;
            _openFileDialogService = openDialogService;
            _folderBrowserDialogService = folderDialogService;

            _notificationService = notificationService;
            _messageBoxService = messageBoxService;

            // In DevExpress DelegateCommand the trailing true hands CanExecute to the WPF command
            // manager. The predicate is then requeried as UIDisabled or IsCheckedColumnShow
            // change, with no explicit command update.
            CreateButton = ViewModelSource.Create(() => new MenuButtonViewModel
            {
                Command = new DelegateCommand(CreateCase, () => !UIDisabled && !IsCheckedColumnShow, true),
                Title = Resources.CaseManagerCreateCaseTxt,
                EnabledTooltip = Resources.CaseManagerCreateCaseTooltip,
                SmallImageBitmap = Icons16Pixel.ScriptAdd,
                IsVisible = true,
                IsEnabled = true
            });

            // Create-from needs a loaded editor, because CreateCaseFrom switches that editor's
            // mode and keeps its loaded configuration as the starting point.
            CreateFromButton = ViewModelSource.Create(() => new MenuButtonViewModel
            {
                Command = new DelegateCommand(CreateCaseFrom, () => CaseSelected != null && EditorContentControl != null && !UIDisabled && !IsCheckedColumnShow, true),
                Title = Resources.CaseManagerCreateCaseFromTxt,
                EnabledTooltip = Resources.CaseManagerCreateCaseFromTooltip,
                SmallImageBitmap = Icons16Pixel.ScriptAddAs,
                IsVisible = true,
                IsEnabled = true
            });

            // Cases of type Standart cannot be edited here. Like create-from, editing needs a
            // loaded editor to switch into Editing mode.
            EditButton = ViewModelSource.Create(() => new MenuButtonViewModel
            {
                Command = new DelegateCommand(EditCase, () => CaseSelected != null && EditorContentControl != null && CaseSelected.Type != TypeScenario.Standart && !UIDisabled && !IsCheckedColumnShow, true),
                Title = Resources.CaseManagerEditCaseTxt,
                EnabledTooltip = Resources.CaseManagerEditCaseTooltip,
                SmallImageBitmap = Icons16Pixel.ScriptEdit,
                IsVisible = true,
                IsEnabled = true
            });

            // In the AsyncCommand arguments, false disallows multiple execution, so a second
            // delete cannot start while the first is still awaiting. Standart cases are excluded
            // here just as they are for editing.
            DeleteButton = ViewModelSource.Create(() => new MenuButtonViewModel
            {
                Command = new AsyncCommand(DeleteCase, () => CaseSelected != null && CaseSelected.Type != TypeScenario.Standart && !UIDisabled && !IsCheckedColumnShow, false, true),
                Title = Resources.CaseManagerDeleteCaseTxt,
                EnabledTooltip = Resources.CaseManagerDeleteCaseTooltip,
                SmallImageBitmap = Icons16Pixel.ScriptDel,
                IsVisible = true,
                IsEnabled = true
            });

            // Import is blocked only while an editor is editing or the check column is shown. It
            // needs no selection.
            ImportButton = ViewModelSource.Create(() => new MenuButtonViewModel
            {
                Command = new AsyncCommand(ImportCase, () => !UIDisabled && !IsCheckedColumnShow, false, true),
                Title = Resources.CaseManagerImportCaseTxt,
                EnabledTooltip = Resources.CaseManagerImportCaseTooltip,
                SmallImageBitmap = Icons16Pixel.Import,
                IsVisible = true,
                IsEnabled = true
            });

            // Export needs at least one listed case, since its stage works by checking rows in
            // CaseItems.
            ExportButton = ViewModelSource.Create(() => new MenuButtonViewModel
            {
                Command = new DelegateCommand(ExportCase, () => CaseItems != null && CaseItems.Any() && !UIDisabled && !IsCheckedColumnShow, true),
                Title = Resources.CaseManagerExportCaseTxt,
                EnabledTooltip = Resources.CaseManagerExportCaseTooltip,
                SmallImageBitmap = Icons16Pixel.Export,
                IsVisible = true,
                IsEnabled = true
            });

            // Apply is enabled only through CanApplayAction, that is, in export mode with at least
            // one checked case.
            ApplayActionButton = ViewModelSource.Create(() => new MenuButtonViewModel
            {
                Command = new AsyncCommand(ApplayAction, CanApplayAction, false, true),
                Title = Resources.CaseManagerApplayActionTxt,
                IsVisible = true,
                IsEnabled = true
            });

            // Cancel is always enabled, so the check-column stage can always be left.
            CancelActionButton = ViewModelSource.Create(() => new MenuButtonViewModel
            {
                Command = new DelegateCommand(CancelAction, () => true, true),
                Title = Resources.CaseManagerCancelActionTxt,
                IsVisible = true,
                IsEnabled = true
            });

            //Добвление кнопок на панель инструментов
            ToolbarButtonsAddition = new ObservableCollection<MenuButtonViewModel>
            {
                ApplayActionButton,
                CancelActionButton
            };

            // Main toolbar. Every command in it is disabled while IsCheckedColumnShow is true,
            // which leaves only Apply and Cancel usable during export.
            ToolbarButtons = new ObservableCollection<MenuButtonViewModel>
            {
                CreateButton,
                CreateFromButton,
                EditButton,
                DeleteButton,
                ImportButton,
                ExportButton
            };

            // The constructor cannot await, so the first load runs without awaiting. The
            // continuation runs only when the task faults and logs that fault.
            RefreshCasesList().ContinueWith(t => JalmenexLogging.LogErrorException(GetType(), nameof(RefreshCasesList), "", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        #endregion

        #region Свойства

        /// <summary>
        /// IsExporting marks the check-column stage as an export; IsCheckedColumnShow is the flag
        /// that blocks the main toolbar. Both are virtual so that the POCO view model raises change
        /// notifications.
        /// </summary>
        public virtual bool IsExporting { get; set; }
        public virtual bool IsCheckedColumnShow { get; set; }

        /// <summary>
        /// Toggling this runs OnShowAllCasesChanged, which reloads the list from the other source
        /// and keeps the selection by Id if it is still present.
        /// </summary>
        public virtual bool ShowAllCases { get; set; }

        /// <summary>
        /// Описание подключенного устройства
        /// </summary>
        public string DeviceInfo => _device.DeviceName;

        /// <summary>
        /// Описание подключения
        /// </summary>
        public string AddressInfo => string.Format(Resources.DeviceAddressInfoTxt, _device.DeviceCommunication.Address, _device.DeviceId);

        /// <summary>
        /// Событие реакции отображения сценариев всех запросов
        /// </summary>
        protected async void OnShowAllCasesChanged()
        {
            // RefreshCasesList reads ShowAllCases itself to choose between all cases and the
            // device's cases.
            await RefreshCasesList();
        }

        /// <summary>
        /// Отображаемый контент редактора
        /// </summary>
        public virtual CaseEditorViewModel EditorContentControl { get; protected set; }

        /// <summary>
        /// Событие переключения контента редактора
        /// </summary>
        /// <param name="newValue">Новый контент</param>
        protected void OnEditorContentControlChanging(CaseEditorViewModel newValue)
        {
            // This POCO changing hook runs before the property is assigned, so
            // EditorContentControl still holds the old editor. Unsubscribing it and subscribing
            // the new one means only the shown editor's changes reach this view model.
            if (EditorContentControl != newValue)
            {
                if (EditorContentControl is INotifyPropertyChanged oldContent)
                    oldContent.PropertyChanged -= EccOnPropertyChanged;
                if (newValue is INotifyPropertyChanged newContent)
                    newContent.PropertyChanged += EccOnPropertyChanged;
            }
        }

        /// <summary>
        /// Событие реакции на изменения свойств the editor model content.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="propertyChangedEventArgs">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void EccOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // UIDisabled is computed from the editor's Editing flag and has no setter. Its
            // notification must therefore be raised by hand whenever the editor reports that
            // Editing changed.
            if (propertyChangedEventArgs.PropertyName == "Editing")
            {
                this.RaisePropertyChanged(e => e.UIDisabled);
            }
        }

        /// <summary>
        /// Кнопка подтверждения действий
        /// </summary>
        public MenuButtonViewModel ApplayActionButton { get; }

        /// <summary>
        /// Кнопка отмены действия
        /// </summary>
        public MenuButtonViewModel CancelActionButton { get; }

        /// <summary>
        /// Кнопка создания нового сценария
        /// </summary>
        public MenuButtonViewModel CreateButton { get; }

        /// <summary>
        /// Кнопка создания нового сценария на основе существующего
        /// </summary>
        public MenuButtonViewModel CreateFromButton { get; }

        /// <summary>
        /// Кнопка редактирования выделенного сценария
        /// </summary>
        public MenuButtonViewModel EditButton { get; }

        /// <summary>
        /// Кнопка удаления выделенного сценария
        /// </summary>
        public MenuButtonViewModel DeleteButton { get; }

        /// <summary>
        /// Кнопка импорта сценариев
        /// </summary>
        public MenuButtonViewModel ImportButton { get; }

        /// <summary>
        /// Кнопка экспорта сценариев
        /// </summary>
        public MenuButtonViewModel ExportButton { get; }

        /// <summary>
        /// Коллекция кнопок управления
        /// </summary>
        public ObservableCollection<MenuButtonViewModel> ToolbarButtons { get; }

        /// <summary>
        /// Коллекция кнопок перехода в действия
        /// </summary>
        public ObservableCollection<MenuButtonViewModel> ToolbarButtonsAddition { get; }

        /// <summary>
        /// Список сценариев
        /// </summary>
        public virtual ObservableCollection<IConfigurationCaseHeader> CaseItems { get; set; }

        /// <summary>
        /// Выделенный сценарий
        /// </summary>
        public virtual IConfigurationCaseHeader CaseSelected { get; set; }

        /// <summary>
        /// Событие переключения выделения сценария
        /// </summary>
        protected async void OnCaseSelectedChanged()
        {
            // A null selection, as after a delete or a reload that finds no match, empties the
            // editor and re-enables the toolbar.
            if (CaseSelected == null)
            {
                EditorContentControl = null;
                this.RaisePropertyChanged(e => e.UIDisabled);
                return;
            }

            // The selection is captured before the await. For example, if case A is selected and
            // then case B before A finishes loading, A's continuation sees CaseSelected equal to B
            // and returns, and B's own load fills the editor.
            var caseSelected = CaseSelected;
            ConfigurationCase caseConfig;
            try
            {
                caseConfig = await _caseMngr.LoadCaseDataAsync(caseSelected);
                // A case selected while this one loaded has its own load, which alone may fill the editor.
                if (caseSelected != CaseSelected)
                    return;

                // Builds a viewer from the header's name, device and protocol plus the loaded
                // configuration. ParentViewModel points back here for the editor's use.
                EditorContentControl = CaseSelected == null ? null : ViewModelSource.Create(() => new CaseEditorViewModel(_devMapMngr, CaseSelected.Name, CaseSelected.Dev, CaseSelected.ProtocolName, _calibrationCasesTool, _communications, _notificationService, _devMatchingService, caseConfig)
                {
                    ParentViewModel = this,
                    Mode = CaseEditMode.Viewing
                });
            }
            catch (Exception exception)
            {
                // The failure is always logged. Only a load that is still current clears the
                // editor and shows a notification naming the case that failed.
                JalmenexLogging.LogErrorException(GetType(), nameof(OnCaseSelectedChanged), "", exception);

                if (caseSelected != CaseSelected)
                    return;
                EditorContentControl = null;
                _notificationService.CreateCustomNotification(new NotificationViewModel(Resources.NotificationCaseLoadErrorTitle, string.Format(Resources.NotificationCaseLoadExceptionMessage, caseSelected.Name))).ShowAsync();
            }

            // Raised after the editor is replaced or cleared, because the new editor's Editing
            // state drives UIDisabled.
            this.RaisePropertyChanged(e => e.UIDisabled);
        }

        /// <summary>
        /// Флаг блокирования запуска других команд
        /// </summary>
        public bool UIDisabled => EditorContentControl?.Editing ?? false;

        #endregion

        #region Обработчики команд

        /// <summary>
        /// Обработчик команды создания nового кейса
        /// </summary>
        private void CreateCase()
        {
            // Starts from a fresh configuration with empty name, device and protocol. It replaces
            // the viewer without changing CaseSelected, so cancelling returns to the selected
            // case.
            var config = ConfigurationCase.CreateCase();
            EditorContentControl = ViewModelSource.Create(() => new CaseEditorViewModel(_devMapMngr, "", "", "", _calibrationCasesTool, _communications, _notificationService, _devMatchingService, config)
            {
                ParentViewModel = this,
                Mode = CaseEditMode.Creating
            });

            this.RaisePropertyChanged(e => e.UIDisabled);
        }

        /// <summary>
        /// Обработчик команды создания нового кейса на основе выделенного
        /// </summary>
        private void CreateCaseFrom()
        {
            // Keeps the current editor and its loaded configuration as the template. Clearing the
            // name means the copy gets its own name before CommandSaveForCreateFrom stores it.
            EditorContentControl.Mode = CaseEditMode.CreatingFrom;
            EditorContentControl.CaseName = ""; //обнулить имя кейса
            this.RaisePropertyChanged(e => e.UIDisabled);
        }

        /// <summary>
        /// Обработчик команды редактирования кейса
        /// </summary>
        private void EditCase()
        {
            // No UIDisabled notification is raised here. That flag reaches the view only when
            // EccOnPropertyChanged sees the editor report Editing.
            EditorContentControl.Mode = CaseEditMode.Editing;
        }

        /// <summary>
        /// Обработчик команды удаления кейса
        /// </summary>
        private async Task DeleteCase()
        {
            // The default button is Yes, and any answer other than Yes leaves everything
            // unchanged.
            var result = _messageBoxService.Show(String.Format(Resources.CaseManagerDeleteCaseTxtMsg, CaseSelected.Name),
                Resources.CaseManagerDeleteCaseTitleMsg, MessageButton.YesNo, MessageIcon.Question, MessageResult.Yes, Icons32Pixel.Help.ToImageSource());
            if (result == MessageResult.Yes)
            {
                // The header is captured so the success and error notifications can still name the
                // case after CaseSelected is set to null.
                var caseToDelete = CaseSelected;
                try
                {
                    // If the delete throws, the selection and list are left as they were and only
                    // the error notification is shown.
                    await _caseMngr.DeleteCaseDataAsync(caseToDelete);
                    // The selection is cleared before the refresh, so RefreshCasesList has no
                    // previous case to match and leaves nothing selected. The null selection also
                    // empties the editor.
                    CaseSelected = null;
                    await RefreshCasesList();
                    _notificationService.CreateCustomNotification(new NotificationViewModel(Resources.NotificationCaseDeleteSuccessTitle, string.Format(Resources.NotificationCaseDeleteSuccessTxt, caseToDelete.Name))).ShowAsync();
                }
                catch (Exception ex)
                {
                    JalmenexLogging.LogErrorException(GetType(), nameof(DeleteCase), "", ex);

                    _notificationService.CreateCustomNotification(new NotificationViewModel(Resources.NotificationCaseDeleteErrorTitle, string.Format(Resources.NotificationCaseDeleteErrorTxt, caseToDelete.Name))).ShowAsync();
                }
            }
        }

        /// <summary>
        /// Обработчик команды импорта сценариев
        /// </summary>
        private async Task ImportCase()
        {
            // FilterIndex 1 selects the first entry of the filter string.
            _openFileDialogService.Title = Resources.ImportDialogTitle;
            _openFileDialogService.Filter = Resources.ImportDialogFilter;
            _openFileDialogService.FilterIndex = 1;

            if (_openFileDialogService.ShowDialog())
            {
                try
                {
                    // Turns the picked files into full paths. The query is deferred and is
                    // enumerated by ImportCasesAsync.
                    var res = _openFileDialogService.Files.Select(e => e.GetFullName());

                    await _caseMngr.ImportCasesAsync(res);

                    // Passing the current selection keeps it selected after the reload when its Id
                    // is still listed.
                    await RefreshCasesList(CaseSelected);
                }
                catch (Exception exception)
                {
                    JalmenexLogging.LogErrorException(GetType(), nameof(ImportCase), "", exception);

                    _notificationService.CreateCustomNotification(new NotificationViewModel(Resources.NotificationCaseImportErrorTitle, Resources.NotificationCaseImportErrorTxt)).ShowAsync();
                }
            }
        }

        /// <summary>
        /// Обработчик команды экспорта сценариев
        /// </summary>
        private void ExportCase()
        {
            // Clears earlier checks so each export starts with none. IsCheckedColumnShow then
            // blocks the main toolbar until Apply or Cancel.
            CaseItems.ForEach(e => e.Checked = false);
            IsExporting = true;
            IsCheckedColumnShow = true;
        }

        /// <summary>
        /// Обработчик команды экспорта выбранных сценариев
        /// </summary>
        private async Task ExportedCases()
        {
            // Closing the folder dialog without a result exports nothing and leaves the checks as
            // they are; ApplayAction still leaves export mode afterwards.
            if (_folderBrowserDialogService.ShowDialog())
            {
                try
                {
                    string path = _folderBrowserDialogService.ResultPath;
                    // This is a deferred query over CaseItems, evaluated when ExportCasesAsync
                    // enumerates it.
                    var cases = CaseItems.Where(e => e.Checked);

                    await _caseMngr.ExportCasesAsync(path, cases);

                    // Checks are cleared only after a successful export. On failure they stay so
                    // the user can retry.
                    CaseItems.ForEach(e => e.Checked = false);
                }
                catch (Exception exception)
                {
                    JalmenexLogging.LogErrorException(GetType(), nameof(ExportedCases), "", exception);

                    _notificationService.CreateCustomNotification(new NotificationViewModel(Resources.NotificationCaseExportErrorTitle, Resources.NotificationCaseExportErrorTxt)).ShowAsync();
                }
            }
        }

        /// <summary>
        /// Обновление таблицы
        /// </summary>
        /// <param name="curCase">Кейс, который надо выделить</param>
        private async Task RefreshCasesList(IConfigurationCaseHeader curCase = null)
        {
            // An explicit case wins over the current selection. For example, after creating a case
            // with Id 7, the reload selects the listed header with Id 7, or nothing if Id 7 is not
            // in the list.
            var prevCase = curCase ?? CaseSelected;

            // ShowAllCases chooses between every stored case and only the cases that match the
            // connected device.
            if (ShowAllCases)
            {
                var configurationCases = await _caseMngr.GetAllCasesAsync();
                // The whole collection is replaced rather than edited, so bindings to CaseItems
                // see a new list.
                CaseItems = new ObservableCollection<IConfigurationCaseHeader>(configurationCases);
            }
            else
            {
                var cases = await _caseMngr.GetCasesForDeviceAsync(_device.ToCalibrationEntity());
                CaseItems = new ObservableCollection<IConfigurationCaseHeader>(cases);
            }

            // Matches by Id rather than by reference, because the reload returns new header
            // objects. The assignment goes through the POCO setter, so a changed selection reloads
            // the editor.
            CaseSelected = CaseItems.FirstOrDefault(e => prevCase != null && e.Id == prevCase.Id);
        }

        /// <summary>
        /// Обработчик команды отмены действий
        /// </summary>
        private void CancelAction()
        {
            // Cancelling leaves the checks set; ExportCase clears them when the next export
            // starts.
            if (IsExporting)
            {
                IsExporting = false;
            }
            IsCheckedColumnShow = false;


        }

        /// <summary>
        /// Обработчик команды подтверждения действий
        /// </summary>
        private async Task ApplayAction()
        {
            // Both flags are reset after ExportedCases returns, whether or not it exported,
            // because ExportedCases catches and reports its own failures.
            if (IsExporting)
            {
                await ExportedCases();
                IsExporting = false;
            }
            IsCheckedColumnShow = false;
        }

        /// <summary>
        /// Обработчик проверки доступности команды подтверждения действия
        /// </summary>
        private bool CanApplayAction()
        {
            // Apply exists only for the export stage, so outside it the command stays disabled.
            if (IsExporting)
            {
                return CaseItems.Any(e => e.Checked);
            }
            return false;
        }

        /// <summary>
        /// Обработчик команды редактирования кейса. Подтверждение
        /// </summary>
        /// <param name="config">Конечная конфигурация</param>
        public async Task CommandSaveForEdit(ConfigurationCase config)
        {
            // Saves under the existing header first, then renames if the editor's name differs.
            // For example, renaming a case from Gain to Gain2 runs save, rename and reload, and
            // the case is reselected by Id.
            await _caseMngr.SaveCaseDataAsync(CaseSelected, config);

            if (CaseSelected.Name != EditorContentControl.CaseName)
            {
                await _caseMngr.RenameCaseAsync(CaseSelected, EditorContentControl.CaseName);
                await RefreshCasesList();
            }
            else
            {
                // With an unchanged name, the stored case is reloaded into a fresh viewer. The
                // handler is async void and is not awaited, so this method returns before that
                // load finishes.
                OnCaseSelectedChanged();
            }
        }

        /// <summary>
        /// Обработчик команды создания нового кейса. Подтверждение
        /// </summary>
        /// <param name="config">Конечная конфигурация</param>
        public async Task CommandSaveForCreate(ConfigurationCase config)
        {
            // Builds a Custom header for the new case, so it can later be edited and deleted. A
            // new Guid makes its file path distinct even when two cases share a name.
            var caseMetadate = new FileConfigurationCaseHeader(config.Name, 0, "", "", config.Dev, config.Description, _caseMngr.GetFilePath(Guid.NewGuid().ToString()),
                CalibrationEntityHelper.CalibrationEntityToString(CalibrationEntityHelper.CreateCalibrationEntity(config.Dev, config.ProtocolType, config.Description)), TypeScenario.Custom);
            await _caseMngr.SaveCaseDataAsync(caseMetadate, config);
            // Selects the new case if the reloaded list contains it, matching by the header's Id.
            await RefreshCasesList(caseMetadate);

            // When the new case is not listed, the selection ends null. If it was already null,
            // the setter may report no change, so the handler is called directly to replace the
            // creating editor.
            if (CaseSelected == null)
            {
                OnCaseSelectedChanged();
            }
        }

        /// <summary>
        /// Обработчик команды создания нового кейса на основе. Подтверждение
        /// </summary>
        /// <param name="config">Конечная конфигурация</param>
        public async Task CommandSaveForCreateFrom(ConfigurationCase config)
        {
            // Builds the header the same way as CommandSaveForCreate, so the copy is a Custom case
            // in its own Guid-named file.
            var caseMetadate = new FileConfigurationCaseHeader(config.Name, 0, "", "", config.Dev, config.Description,
                                    _caseMngr.GetFilePath(Guid.NewGuid().ToString()), CalibrationEntityHelper.CalibrationEntityToString(CalibrationEntityHelper.CreateCalibrationEntity(config.Dev, config.ProtocolType, config.Description)), TypeScenario.Custom);
            await _caseMngr.SaveCaseDataAsync(caseMetadate, config);
            await RefreshCasesList(caseMetadate);
        }

        /// <summary>
        ///Обработчик команды редактирования кейса. Отмена
        /// </summary>
        public void CommandCancel()
        {
            // Cancelling discards the editor's changes by reloading the selected case in Viewing
            // mode, or clears the editor when nothing is selected.
            OnCaseSelectedChanged();
        }

        #endregion
    }
}
