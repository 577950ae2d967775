/*
 * Main window view model for a calibration tool: it builds the ribbon toolbar, decides which view
 * model fills the main content region, and connects to a device. The constructor reads
 * command-line options and, in embedded mode, a JSON parameter file that can set the culture,
 * before it builds buttons whose titles come from localized resources. Button enable rules are
 * lambdas that are evaluated later, so they read the injected Model and the current main-region
 * content at query time, not at construction. ConnectionToDevicesAsync obtains a Device, checks
 * that it is online and switches to the calibrator view. A named wait handle is signalled when the
 * window loads in embedded mode and when it closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using CalibrationUtilityTool.Common;
using CalibrationUtilityTool.CommonObject;
using CalibrationUtilityTool.CommonObject.Communication;
using CalibrationUtilityTool.CommonObject.DeviceMap;
using CalibrationUtilityTool.CommonResources.CustomMessageBox;
using CalibrationUtilityTool.CommonResources.Extensions;
using CalibrationUtilityTool.CommonResources.ViewModel;
using CalibrationUtilityTool.CommonTools.Serialization;
using CalibrationUtilityTool.Config;
using CalibrationUtilityTool.Config.Logging;
using CalibrationUtilityTool.Interaction;
using CalibrationUtilityTool.Localization.Properties;
using CalibrationUtilityTool.Services;
using CalibrationUtilityTool.ViewModels.CommunicationViewModels;
using CalibrationUtilityTool.ViewModels.RibbonViewModels;
using CommandLine;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using UIThemes;

namespace CalibrationUtilityTool.ViewModels
{
    /// <summary>
    /// Exported for MEF composition and wrapped by DevExpress POCO; ISupportServices lets the view
    /// attach services that the service properties below resolve.
    /// </summary>
    [Export(typeof(MainWindowViewModel))]
    [POCOViewModel]
    public class MainWindowViewModel : ISupportServices
    {
        /// <summary>
        /// Named, auto-reset wait handle created unsignalled; because it is named, other processes
        /// can open the same operating-system object, and it is signalled from Loaded (embedded
        /// mode only) and from Closing.
        /// </summary>
        private EventWaitHandle hSync;
        /// <summary>
        /// Parsed command-line options; IsEmbedded and Password steer the constructor, the ribbon
        /// visibility and the connection path.
        /// </summary>
        private CommandLineOptions _options;
        /// <summary>
        /// Created in the constructor with this view model; Loaded starts it only in embedded mode.
        /// </summary>
        private EmbeddedViewModel _embeddedStartVm;
        private Models.ApplicationModel _model;
        private IServiceContainer _serviceContainer;
        private DelegateCommand _loadedCommand;
        private DelegateCommand<CancelEventArgs> _closingCommand;

        public virtual string WindowTitle
        {
            get { return CalibrationUtilityTool.Brand.Properties.Resources.ApplicationTitle; }
        }

        /// <summary>
        /// Created on first access and bound to this instance, so every service getter below shares
        /// one container.
        /// </summary>
        public IServiceContainer ServiceContainer
        {
            get { return _serviceContainer ?? (_serviceContainer = new ServiceContainer(this)); }
        }

        public DelegateCommand LoadedCommand
        {
            get { return _loadedCommand ?? new DelegateCommand(Loaded); }
        }

        /// <summary>
        /// Runs when the window has loaded: the services and the imported Model are only used here,
        /// after construction, so they are available.
        /// </summary>
        private void Loaded()
        {
            if (_options.IsEmbedded)
            {
                // Skipped quietly when the embedded view model is null; the wait handle is still
                // signalled.
                _embeddedStartVm?.Start(NotificationService, Model, Model.Communications);
                hSync.Set();
                Application.Current.MainWindow.Activate();
            }
        }

        public DelegateCommand<CancelEventArgs> ClosingCommand
        {
            get { return _closingCommand ?? new DelegateCommand<CancelEventArgs>(Closing); }
        }

        /// <summary>
        /// Cancelling through e.Cancel keeps the window open; otherwise the handle is signalled and
        /// disposed before any running calibration is ended.
        /// </summary>
        private void Closing(CancelEventArgs e)
        {
            if (!PossibleToClose())
            {
                e.Cancel = true;
                return;
            }

            hSync?.Set();
            hSync?.Dispose();
            // Does nothing unless the calibrator view is the current main-region content.
            CalibratorViewModel?.EndCalibrationCommand?.Execute(null);
        }

        /// <summary>
        /// Culture must be set before any Resources string is read below, otherwise button titles
        /// and tooltips would be built in the previous UI culture.
        /// </summary>
        public MainWindowViewModel()
        {
            hSync = new EventWaitHandle(false, EventResetMode.AutoReset, "Adjustment");

            _embeddedStartVm = new EmbeddedViewModel(this);
            var parser = new Parser();
            // Environment.GetCommandLineArgs includes the executable path as its first element.
            var parseResult = parser.ParseArguments<CommandLineOptions>(Environment.GetCommandLineArgs());
            _options = parseResult.Value;
            if (_options.IsEmbedded)
            {
                // Only in embedded mode, and only if the configured parameter file exists; an
                // empty or null Culture leaves the current culture unchanged.
                if (File.Exists(Config.Default.AdjustmentToolParameterFilePath))
                {
                    var parameters =
                        (AdjustmentParametersInfo)Serialization.DeserializeJson(
                            File.ReadAllText(Config.Default.AdjustmentToolParameterFilePath),
                            typeof(AdjustmentParametersInfo), AdjustmentParametersInfo.KnownType);

                    if (!string.IsNullOrEmpty(parameters.Culture))
                    {
                        // Setting both the current thread and the process-wide defaults means
                        // threads started later also use the requested culture, e.g. "de-DE".
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo(parameters.Culture);
                        Thread.CurrentThread.CurrentCulture = new CultureInfo(parameters.Culture);
                        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(parameters.Culture);
                        CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(parameters.Culture);
                    }
                }

            }

            // ViewModelSource.Create builds a DevExpress POCO proxy, so property changes on the
            // button raise notifications.
            HelpButton = ViewModelSource.Create(() => new MenuButtonViewModel()
            {
                Title = Resources.HelpTxt,
                EnabledTooltip =
                    string.Format("{0} ({1}) \n{2}", Resources.HelpTxt, "F1", Resources.HelpTooltip),
                Command = new DelegateCommand(ShowHelp),
                SmallImageBitmap = Icons16Pixel.Help,
                IsVisible = true,
                IsEnabled = true,
                KeyGesture = "F1"
            });

            ToolbarPageHeaderItems = new ObservableCollection<MenuButtonViewModel>()
            {
                HelpButton
            };

            // Connection setup is blocked while either sub-view reports its UI disabled, and
            // always in embedded mode, matching IsEnabled below.
            Func<bool> canConnectionSetup = () => !CalibratorInProgress && !CaseEditInProgress && !_options.IsEmbedded;
            CommunicationSetupButton = ViewModelSource.Create(() => new MenuButtonViewModel()
            {
                Command = new DelegateCommand(OpenCommunicationSetup, canConnectionSetup),
                Title = Resources.CommunicationSetupTxt,
                EnabledTooltip = string.Format("{0}\n{1}", Resources.CommunicationSetupTxt,
                    Resources.CommunicationSetupTooltip),
                SmallImageBitmap = Icons16Pixel.Renew,
                LargeImageBitmap = Icons32Pixel.Renew,
                IsVisible = true,
                IsEnabled = !_options.IsEmbedded
            });

            ToolbarConnectionItems = new ObservableCollection<MenuButtonViewModel>()
            {
                CommunicationSetupButton
            };

            // The script manager can open only for an online device, when it is not already shown
            // and no calibration is running; a null Device counts as offline.
            Func<bool> canScriptmanagerButton = () => Model.Device?.IsDeviceOnline == true &&
                                                      !(MainRegionContentControl is CaseManagerViewModel) &&
                                                      !CalibratorInProgress;

            ScriptmanagerButton = ViewModelSource.Create(() => new MenuButtonViewModel()
            {
                Command = new DelegateCommand(OpenScriptManager, canScriptmanagerButton),
                Title = Resources.GotoScriptmanagerTxt,
                EnabledTooltip =
                    string.Format("{0}\n{1}", Resources.GotoScriptmanagerTxt, Resources.GotoScriptmanagerTooltip),
                SmallImageBitmap = Icons16Pixel.Script,
                LargeImageBitmap = Icons32Pixel.Script,
                IsVisible = true,
                IsEnabled = true
            });
            ToolbarScriptmanagerItems = new ObservableCollection<MenuButtonViewModel>()
            {
                ScriptmanagerButton
            };

            // Mirror of the script manager rule: the calibrator cannot reopen itself and is
            // blocked while a case is being edited.
            Func<bool> canCalibratorButton =
                () => Model.Device?.IsDeviceOnline == true && !(MainRegionContentControl is CalibratorViewModel) &&
                      !CaseEditInProgress;

            CalibratorButton = ViewModelSource.Create(() => new MenuButtonViewModel()
            {
                Command = new DelegateCommand(OpenCalibrator, canCalibratorButton),
                Title = Resources.GotoCalibratorTxt,
                EnabledTooltip = string.Format("{0}\n{1}", Resources.GotoCalibratorTxt, Resources.GotoCalibratorTooltip),
                SmallImageBitmap = Icons16Pixel.Home,
                LargeImageBitmap = Icons32Pixel.Home,
                IsVisible = true,
                IsEnabled = true
            });
            ToolbarCalibratorItems = new ObservableCollection<MenuButtonViewModel>()
            {
                CalibratorButton
            };

            // View calibration is gated by the calibrator's BeginCalibrationCommand state, so it
            // is false whenever another view fills the main region.
            Func<bool> canViewCalibrationButton =
                () => (Model.Device?.IsDeviceOnline == true) && (CalibratorViewModel?.BeginCalibrationCommand?.CanExecute(null) == true);
            ViewCalibrationButton = ViewModelSource.Create(() => new MenuButtonViewModel()
            {
                Command = new DelegateCommand(ViewCalibration, canViewCalibrationButton),
                Title = Resources.ViewCalibrationTxt,
                EnabledTooltip = string.Format("{0}\n{1}", Resources.ViewCalibrationTxt, Resources.ViewCalibrationTooltip ),
                SmallImageBitmap = Icons16Pixel.Log,
                LargeImageBitmap = Icons32Pixel.Log,
                IsVisible = true,
                IsEnabled = true
            });
            // The begin, end and restore rules each forward to the matching calibrator command's
            // CanExecute, so these ribbon buttons follow the calibrator's own state.
            Func<bool> canBeginCalibrationButton = () => (Model.Device?.IsDeviceOnline == true) && (CalibratorViewModel?.BeginCalibrationCommand?.CanExecute(null) == true);

            BeginCalibrationButton = ViewModelSource.Create(() => new MenuButtonViewModel()
            {
                Command = new DelegateCommand(BeginCalibration, canBeginCalibrationButton),
                Title = Resources.BeginCalibrationTxt,
                EnabledTooltip = string.Format("{0}\n{1}", Resources.BeginCalibrationTxt, Resources.BeginCalibrationTooltip),
                SmallImageBitmap = Icons16Pixel.Start,
                LargeImageBitmap = Icons32Pixel.Play,
                IsVisible = true,
                IsEnabled = true
            });
            Func<bool> canEndCalibrationButton =
                () => (Model.Device?.IsDeviceOnline == true) && (CalibratorViewModel?.EndCalibrationCommand?.CanExecute(null) == true);
            EndCalibrationButton = ViewModelSource.Create(() => new MenuButtonViewModel()
            {
                Command = new DelegateCommand(EndCalibration, canEndCalibrationButton),
                Title = Resources.EndCalibrationTxt,
                EnabledTooltip = string.Format("{0}\n{1}", Resources.EndCalibrationTxt, Resources.EndCalibrationTooltip),
                SmallImageBitmap = Icons16Pixel.Stop,
                LargeImageBitmap = Icons32Pixel.Stop,
                IsVisible = true,
                IsEnabled = true
            });
            Func<bool> canRestoreCalibrationButton = () => (Model.Device?.IsDeviceOnline == true) && (CalibratorViewModel?.RestoreCalibrationCommand?.CanExecute(null) == true);
            RestoreCalibrationButton = ViewModelSource.Create(() => new MenuButtonViewModel()
            {
                Command = new DelegateCommand(RestoreCalibration, canRestoreCalibrationButton),
                Title = Resources.RestoreCalibrationParametersTxt,
                EnabledTooltip = string.Format("{0}\n{1}", Resources.RestoreCalibrationParametersTxt, Resources.RestoreCalibrationParametersTooltip),
                SmallImageBitmap = Icons16Pixel.Undo,
                LargeImageBitmap = Icons32Pixel.Undo,
                IsVisible = true,
                IsEnabled = true
            });


            // Order here is the order the four calibration buttons appear in their ribbon group.
            ToolbarCalibrationItems = new ObservableCollection<MenuButtonViewModel>()
            {
                ViewCalibrationButton,
                BeginCalibrationButton,
                EndCalibrationButton,
                RestoreCalibrationButton
            };

            // Ribbon hierarchy: button collections go into page groups, groups into pages, pages
            // into one category bound by ToolBarPages.
            ConnectionGroups = new ObservableCollection<PageGroupViewModel>()
            {
                new PageGroupViewModel(ToolbarConnectionItems, string.Empty)
            };
            CalibrationGroups = new ObservableCollection<PageGroupViewModel>()
            {
                new PageGroupViewModel(ToolbarCalibratorItems, string.Empty),
                new PageGroupViewModel(ToolbarCalibrationItems, string.Empty),
                new PageGroupViewModel(ToolbarScriptmanagerItems, string.Empty),
            };

            // The connection page is hidden in embedded mode, where the connection is set up
            // through the embedded path instead.
            ConnectionPage = new PageViewModel(ConnectionGroups, Resources.ConnectionPageTxt)
            {
                IsVisible = !_options.IsEmbedded
            };

            CalibrationPage = new PageViewModel(CalibrationGroups, Resources.CalibrationPageTxt)
            {
                IsVisible = true
            };

            ToolBarMainPages = new ObservableCollection<PageViewModel>
            {
                ConnectionPage,
                CalibrationPage
            };

            // A single unnamed category holds both main pages.
            ToolBarPages = new ObservableCollection<CategoryViewModel>()
            {
                new CategoryViewModel(ToolBarMainPages, string.Empty)
            };
        }

        /// <summary>
        /// The four calibration actions forward to the current calibrator; each is a no-op when
        /// another view is shown.
        /// </summary>
        private void RestoreCalibration()
        {
            CalibratorViewModel?.RestoreCalibrationCommand?.Execute(null);
        }

        private void EndCalibration()
        {
            CalibratorViewModel?.EndCalibrationCommand?.Execute(null);
        }

        private void ViewCalibration()
        {
            CalibratorViewModel?.ViewCalibrationCommand?.Execute(null);
        }

        private void BeginCalibration()
        {
            CalibratorViewModel?.BeginCalibrationCommand?.Execute(null);
        }

        public MenuButtonViewModel HelpButton { get; }

        /// <summary>
        /// Opens the help file for the UI language; any failure to start it is reported as a
        /// notification instead of being thrown.
        /// </summary>
        private void ShowHelp()
        {
            try
            {
                // The suffix is "." plus the two-letter language code, e.g. de-DE gives ".de";
                // Russian gives an empty suffix.
                var cul = ".";
                cul += Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                if (cul == ".ru")
                    cul = string.Empty;
                // HelpFileName is a format string whose {0} receives the suffix, and the result is
                // started with the shell's default handler.
                Process.Start(string.Format(Config.Default.HelpFileName, cul));
            }
            catch (Exception)
            {
                NotificationService.CreateCustomNotification(new NotificationViewModel(
                        Resources.HelpCantShowTitle, Resources.HelpCantShowTxt, false))
                    .ShowAsync();
            }
        }


        /// <summary>
        /// Set by MEF after the constructor has run, which is why the constructor only captures
        /// Model inside lambdas and never reads it directly.
        /// </summary>
        [Import]
        public Models.ApplicationModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
            }
        }

        /// <summary>
        /// Each service property resolves from the container on every access and can return null if
        /// the view did not register one.
        /// </summary>
        public INotificationService NotificationService
        {
            get { return ServiceContainer.GetService<INotificationService>(); }
        }

        public ICustomMessageBoxService MessageBoxService
        {
            get { return ServiceContainer.GetService<ICustomMessageBoxService>(); }
        }

        public IOpenFileDialogService OpenDialogService
        {
            get { return ServiceContainer.GetService<IOpenFileDialogService>(); }
        }

        public IFolderBrowserDialogService FolderDialogService
        {
            get { return ServiceContainer.GetService<IFolderBrowserDialogService>(); }
        }

        public IDispatcherService DispatcherService
        {
            get { return ServiceContainer.GetService<IDispatcherService>(); }
        }

        public IDialogService CommunicationDialogService
        {
            // Resolved by key, so the view must register its dialog service under this exact name.
            get { return ServiceContainer.GetService<IDialogService>("CommunicationDialogService"); }
        }

        /// <summary>
        /// The view model shown in the main region; assigning it replaces the current view, and the
        /// can-execute rules and the two helpers below inspect its type.
        /// </summary>
        public virtual INotifyPropertyChanged MainRegionContentControl { get; protected set; }

        public ObservableCollection<MenuButtonViewModel> ToolbarPageHeaderItems { get; }

        public ObservableCollection<CategoryViewModel> ToolBarPages { get; }

        public ObservableCollection<PageViewModel> ToolBarMainPages { get; }

        private ObservableCollection<PageGroupViewModel> CalibrationGroups { get; }

        private ObservableCollection<PageGroupViewModel> ConnectionGroups { get; }

        private PageViewModel ConnectionPage { get; }
        private PageViewModel CalibrationPage { get; }


        public MenuButtonViewModel CommunicationSetupButton { get; }


        public MenuButtonViewModel ConnectionButton { get; }
        public ObservableCollection<MenuButtonViewModel> ToolbarConnectionItems { get; }

        public MenuButtonViewModel ScriptmanagerButton { get; }
        public ObservableCollection<MenuButtonViewModel> ToolbarScriptmanagerItems { get; }

        public MenuButtonViewModel CalibratorButton { get; }
        public ObservableCollection<MenuButtonViewModel> ToolbarCalibratorItems { get; }

        public MenuButtonViewModel ViewCalibrationButton { get; }
        public MenuButtonViewModel BeginCalibrationButton { get; }
        public MenuButtonViewModel EndCalibrationButton { get; }
        public MenuButtonViewModel RestoreCalibrationButton { get; }
        public ObservableCollection<MenuButtonViewModel> ToolbarCalibrationItems { get; }


        private bool PossibleToClose()
        {
            return true;
        }

        /// <summary>
        /// Both flags are false when the matching view is not the current content.
        /// </summary>
        private bool CalibratorInProgress => CalibratorViewModel?.UIDisabled ?? false;

        private bool CaseEditInProgress => CaseManagerViewModel?.UIDisabled ?? false;

        /// <summary>
        /// Null unless the calibrator is the current main-region content; the case manager helper
        /// follows the same rule.
        /// </summary>
        private CalibratorViewModel CalibratorViewModel =>
            MainRegionContentControl as
                CalibratorViewModel;

        private CaseManagerViewModel CaseManagerViewModel =>
            MainRegionContentControl as
                CaseManagerViewModel;

        /// <summary>
        /// Each call builds a new case manager view model from the model's device, case and mapping
        /// services, replacing whatever was shown.
        /// </summary>
        private void OpenScriptManager()
        {
            MainRegionContentControl = ViewModelSource.Create(
                () => new CaseManagerViewModel(NotificationService, MessageBoxService, OpenDialogService,
                    FolderDialogService,
                    Model.Device, Model.CalibrationCaseManager, Model.CalibrationCasesTool, Model.Communications,
                    Model.DeviceMatchingService,
                    Model.DeviceMapManager)) as INotifyPropertyChanged;
        }

        /// <summary>
        /// Builds a fresh calibrator over the connected device; it is also reached through
        /// CalibratorButton after a successful connection.
        /// </summary>
        private void OpenCalibrator()
        {
            MainRegionContentControl = ViewModelSource.Create(
                () => new CalibratorViewModel(NotificationService, Model.CalibrationCaseManager, Model.Device,
                    Model.CalibrationCases, Model.DeviceMatchingService,
                    Model.DeviceMapManager)) as INotifyPropertyChanged;
        }

        /// <summary>
        /// Accepts either a CommunicationChannel or IDeviceCommunicationSettings; any other object
        /// leaves device null, so nothing changes except the cursor toggling.
        /// </summary>
        public async Task ConnectionToDevicesAsync(object settings)
        {
            try
            {
                // Cursor changes go through the dispatcher so they run on the UI thread even
                // though this method awaits device calls.
                DispatcherService?.BeginInvoke(() =>
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    Mouse.UpdateCursor();
                });
                Device device = null;
                // Only the auto-detection protocol uses the command-line password and an extension
                // carrying a calibration serializer; other protocols get an empty password and no
                // extension.
                if (_model.Communication.ProtocolName == "Auto Detection Protocol")
                {
                    DeviceCommunicationExtension ext = new DeviceCommunicationExtension();
                    ext.Serializer = new GeneralCalibrationSerializer(Model.CalibrationCaseManager,
                        Model.DeviceMapManager,
                        Model.DeviceMatchingService);
                    // Two separate type checks, so if settings implements both types the second
                    // call's result wins.
                    if (settings is CommunicationChannel)
                        device = await _model.Communication.GetDevice(
                            (CommunicationChannel)settings, _options.Password, ext);
                    if (settings is IDeviceCommunicationSettings)
                        device = await _model.Communication.GetDevice(
                            (IDeviceCommunicationSettings)settings, _options.Password, ext);
                }
                else
                {
                    if (settings is CommunicationChannel)
                        device = await _model.Communication.GetDevice(
                            (CommunicationChannel)settings, "", null);
                    if (settings is IDeviceCommunicationSettings)
                        device = await _model.Communication.GetDevice(
                            (IDeviceCommunicationSettings)settings, "", null);
                }

                // On success the device replaces the previous one, the connection page is selected
                // and the main region is cleared before requerying all command states.
                if (device != null)
                {
                    _model.Device = device;
                    ConnectionPage.Selected = true;
                    MainRegionContentControl = null;
                    UiExtension.RaiseInvalidateRequerySuggested();
                    // An offline device is still kept in the model but flagged offline, so the
                    // device-dependent buttons stay disabled.
                    if (await Model.Device.DeviceCommunication.CheckIsOnline())
                    {

                        Model.Device.IsDeviceOnline = true;

                        NotificationService.CreateCustomNotification(new NotificationViewModel(
                                Resources.NotificationDeviceInfoTitle,
                                string.Format(Resources.NotificationDeviceInfoMessage, Model.Device.DeviceName,
                                    Model.Device.DeviceVersion),
                                true))
                            .ShowAsync();
                        // Opens the calibrator through the button's command, then switches the
                        // ribbon to the calibration page.
                        CalibratorButton.Command.Execute(null);
                        CalibrationPage.Selected = true;
                    }
                    else
                    {
                        Model.Device.IsDeviceOnline = false;

                        NotificationService.CreateCustomNotification(new NotificationViewModel(
                                Resources.NotificationDeviceInfoErrorTitle, Resources.NotificationDeviceOfflineMessage,
                                false))
                            .ShowAsync();
                    }
                }
            }
            catch (CryptographicException)
            {
                // Cryptographic failures during connection are reported as a password error and
                // leave the device and main region as they were.
                NotificationService.CreateCustomNotification(new NotificationViewModel(
                        Resources.NotificationDevicePasswordErrorTitle,
                        Resources.NotificationDevicePasswordErrorMessage, false))
                    .ShowAsync();
            }
            catch (Exception ex)
            {
                // Any other failure marks an existing device offline and clears the main region so
                // no device-dependent view remains.
                if (Model.Device != null)
                    Model.Device.IsDeviceOnline = false;

                MainRegionContentControl = null;
                // Timeouts are shown as an offline device and are not logged; all other exceptions
                // are logged with this method's name first.
                if (ex is TimeoutException)
                    NotificationService.CreateCustomNotification(new NotificationViewModel(
                            Resources.NotificationDeviceInfoErrorTitle,
                            Resources.NotificationDeviceOfflineMessage,
                            false))
                        .ShowAsync();
                else
                {
                    JalmenexLogging.LogErrorException(typeof(MainWindowViewModel), nameof(ConnectionToDevicesAsync), "",
                        ex, "");
                    NotificationService.CreateCustomNotification(new NotificationViewModel(
                            Resources.NotificationDeviceInfoErrorTitle,
                            Resources.NotificationDeviceExceptionMessage,
                            false))
                        .ShowAsync();
                }
            }
            finally
            {
                // Runs on every path, including errors, so the wait cursor set at the start is
                // always cleared.
                DispatcherService?.BeginInvoke(() =>
                {
                    Mouse.OverrideCursor = null;
                    Mouse.UpdateCursor();
                });
            }
        }

        /// <summary>
        /// Shows the communication setup dialog over the model's communications, passing this view
        /// model to the dialog.
        /// </summary>
        private void OpenCommunicationSetup()
        {
            var dialog = ViewModelSource.Create(
                () => new CommunicationSetupViewModel(_model, _model.Communications, this));

            // An empty command list is passed, so the dialog service adds no standard buttons of
            // its own.
            CommunicationDialogService.ShowDialog(new List<UICommand>(), Resources.CommunicationSetupTxt,
                dialog);
        }

    }
}
