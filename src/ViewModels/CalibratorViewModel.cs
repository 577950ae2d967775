/*
 * Drives a device-calibration screen: it picks calibration plugins for the selected entity, runs
 * either a calibration case or a view/edit plugin, and backs up and restores the device's
 * coefficients in a per-device file. Plugin modules arrive as lazily created entries keyed by type
 * name, and each action asks a device-matching service for a name and then looks up that entry.
 * The current plugin is the one piece of shared state. Together with the LoadingPlugin flag it
 * decides which commands are available, the UIDisabled flag and which view is hosted. Starting a
 * case writes the backup first, and the restore command stays unavailable until that backup file
 * exists.
 */
#region using
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using System.Windows.Controls;
using CalibrationUtilityTool.Interaction.CalibrationUtils;
using Calibration.DeviceMap;
using CalibrationUtilityTool.ViewModels.CalibrationSelectionViewModels;
using CalibrationUtilityTool.CommonObject;
using CalibrationUtilityTool.CommonObject.CalibrationCases;
using CalibrationUtilityTool.CommonObject.ConfigurationClasses;
using CalibrationUtilityTool.CommonObject.DeviceMap;
using CalibrationUtilityTool.CommonObject.Services;
using CalibrationUtilityTool.CommonObject.Type;
using CalibrationUtilityTool.CommonResources.Extensions;
using CalibrationUtilityTool.CommonResources.ViewModel;
using CalibrationUtilityTool.Config;
using CalibrationUtilityTool.Localization.Properties;
using CalibrationUtilityTool.Common;
using CalibrationUtilityTool.Config.Logging;


#endregion using

namespace CalibrationUtilityTool.ViewModels
{
	/// <summary>
	/// Документация по полям и свойствам в данных ViewModel
	/// </summary>
	[POCOViewModel]
	public class CalibratorViewModel : ILoadCases
	{
		/// <summary>
		/// Калибруемый прибор
		/// </summary>
		private readonly Device _device;

		/// <summary>
		/// Служба для вывода уведомлений
		/// </summary>
		private readonly INotificationService _notificationService;

		/// <summary>
		/// Менеджер сценариев калибровки
		/// </summary>
		private readonly ICalibrationCaseManager _caseMngr;

		/// <summary>
		/// Сервис по работе с сопоставлениями
		/// </summary>
		private readonly IDeviceMatchingService _devMatchingService;

		/// <summary>
		/// Менеджер по работе с сопоставлениями 
		/// </summary>
		private readonly IDeviceMapManager _devMapMngr;

		/// <summary>
		/// Текущий сценарий калибровки (может быть тоько <see cref="ICalibrationCase"/> или <see cref="ICalibrationView"/>
		/// </summary>
		private ICalibrationPlg _currentCalibrationPlg;

		/// <summary>
		/// Плагины Сценариев калибровки 
		/// </summary>
		private readonly List<Lazy<ICalibrationCaseModule, IPluginMetadata>> _calibrationCases;

		/// <summary>
		/// Create an instance of the <see cref="CalibratorViewModel" /> type.
		/// </summary>
		public CalibratorViewModel(INotificationService notificationService, ICalibrationCaseManager caseMngr, Device device, IEnumerable<Lazy<ICalibrationCaseModule, IPluginMetadata>> calibrationCases, IDeviceMatchingService devMatchingService, IDeviceMapManager devMapMngr)
        {			
			// Only the case manager is checked for null; the other dependencies are stored as
			// given.
			_caseMngr = caseMngr ?? throw new ArgumentNullException(nameof(caseMngr));
			_devMatchingService = devMatchingService;
			_device = device;
	        _devMapMngr = devMapMngr;
			_notificationService = notificationService;

			// The plugin sequence is materialised once, so every later lookup by type name walks
			// the same list; each Lazy creates its module on the first read of Value and returns
			// that same module afterwards.
			_calibrationCases = calibrationCases.ToList();

			// Beginning and viewing need an online device, no plugin load and no running case,
			// while ending needs a running case. The null-conditional on _device makes a missing
			// device count as offline.
			BeginCalibrationCommand = new AsyncCommand(BeginCalibration,() => (_device?.IsDeviceOnline ?? false) && !LoadingPlugin && !CalibrationInProgress);
			EndCalibrationCommand = new DelegateCommand(EndCalibration, () => CalibrationInProgress && !LoadingPlugin);
			// Restore also checks the backup file on disk each time availability is re-queried, so
			// it becomes enabled only once a case start has written that file.
			RestoreCalibrationCommand = new AsyncCommand(RestoreCalibration, () => (_device?.IsDeviceOnline ?? false) && File.Exists(GetCalibrationBackupFileName()) && !CalibrationInProgress && !LoadingPlugin);
			ViewCalibrationCommand = new AsyncCommand(ViewCalibration, () => (_device?.IsDeviceOnline ?? false) && !LoadingPlugin && !CalibrationInProgress);

			// This instance is passed to the factory as the ILoadCases source for the selection
			// view model.
			CalibrationSelection = FactoryCalibrationSelectionViewModel.GetInstance(this, device);
			// The commands were just created, so a requery makes bound controls evaluate their
			// predicates right away.
			UiExtension.RaiseInvalidateRequerySuggested();
		}

		/// <summary>
		/// View-модель выбора калибруемого объекта (может быть <see cref="DeviceCalibrationSelectionViewModel"/> или <see cref="ContainerCalibrationSelectionViewModel"/>
		/// </summary>
		public virtual BaseCalibrationSelectionViewModel CalibrationSelection { get; set; }

		/// <summary>
		/// Информация об устройстве
		/// </summary>
		public string DeviceInfo => _device.DeviceName;

		/// <summary>
		/// Информация об адрессе устройства
		/// </summary>
		public string AddressInfo => string.Format(Resources.DeviceAddressInfoTxt, _device.DeviceCommunication.Address, _device.DeviceId);

		/// <summary>
		/// Получить список сценариев для <see cref="CalibrationEntity"/> 
		/// </summary>
		/// <param name="entity"></param>
		/// <returns></returns>
		public ReadOnlyCollection<IConfigurationCaseHeader> LoadCases(CalibrationEntity entity)
		{
			// The matching service registered on the device's communication object takes
			// precedence. When it is absent or its Items collection is empty, the injected service
			// is used instead, and the same fallback is repeated in each action below.
			IDeviceMatchingService devMatching = _device.DeviceCommunication.GetService<IDevMatchingService>();
			if (devMatching == null || (devMatching as IDevMatchingService)?.Items.Count == 0) devMatching = _devMatchingService;
			var pluginTypeName =  devMatching.GetCalibratorPluginName(entity);
			// Cases are offered only when a loaded plugin's metadata type name equals the name
			// matched for this entity; otherwise an empty list is returned.
			if (_calibrationCases.Any(e => e.Metadata.TypeName.Equals(pluginTypeName)))
            {
				var caseItems = _caseMngr.GetCasesForDevice(entity).ToList();
				// When the manager has no case for the entity, the single fallback case from
				// GetLastHopeCaseForDevice keeps the list from being empty.
				if (!caseItems.Any()) caseItems.Add(_caseMngr.GetLastHopeCaseForDevice(entity));
				// Sorted by Order ascending, so headers with Order 3, 1, 2 come out as 1, 2, 3.
				return caseItems.OrderBy(e => e.Order).ToList().AsReadOnly();
			}

			return new List<IConfigurationCaseHeader>().AsReadOnly();
		}

		/// <summary>
		/// Команда "Просмотр/Редакитрование калибровки"
		/// </summary>
		public IDelegateCommand ViewCalibrationCommand { get; }

		/// <summary>
		/// Команда "Начать калибровку"
		/// </summary>
		public IDelegateCommand BeginCalibrationCommand { get;}

		/// <summary>
		/// Команда "Закончить калибровку"
		/// </summary>
		public IDelegateCommand EndCalibrationCommand { get; }

		/// <summary>
		/// Команда "Восстановить коэффициенты из резервной копии"
		/// </summary>
		public IDelegateCommand RestoreCalibrationCommand { get; }

		/// <summary>
		/// Начата ли калибровка или нет
		/// </summary>
		private bool CalibrationInProgress => (_currentCalibrationPlg as ICalibrationCase)?.InProgress ?? false;

		/// <summary>
		/// Загружается плагин или нет
		/// </summary>
		public virtual bool LoadingPlugin { get; set; }

		/// <summary>
		/// Можно выбирать что-то еще или не нет
		/// </summary>
		public bool UIDisabled => CalibrationInProgress || LoadingPlugin;

		/// <summary>
		/// View текущего плагина калибровки (может отранться как <see cref="ICalibrationCase"/>, так и <see cref="ICalibrationView"/>
		/// </summary>
		public ContentControl PluginView
		{
			get
			{
				// A case plugin's view is exposed only while its calibration runs, and a view
				// plugin's view whenever it is current; anything else yields null, which empties
				// the hosted content.
				if (_currentCalibrationPlg is ICalibrationCase && CalibrationInProgress) return _currentCalibrationPlg?.View;
				if (_currentCalibrationPlg is ICalibrationView) return _currentCalibrationPlg?.View;
				return null;
			}
		}

		/// <summary>
		/// ViewModel текущего плагина калибровки (может отранться как <see cref="ICalibrationCase"/>, так и <see cref="ICalibrationView"/>
		/// </summary>
		public System.ComponentModel.INotifyPropertyChanged PluginViewModel
		{
			get
			{
				// Follows the same rule as PluginView, so the view and its view model always
				// switch together.
				if (_currentCalibrationPlg is ICalibrationCase && CalibrationInProgress) return _currentCalibrationPlg?.ViewModel;
				if (_currentCalibrationPlg is ICalibrationView) return _currentCalibrationPlg?.ViewModel;
				return null;
			}
		}

		/// <summary>
		/// Метод просмотра/редактирования калибровочных коэфициента
		/// </summary>
		/// <returns></returns>
		private async Task ViewCalibration()
		{
			// LoadingPlugin disables every command until the finally block clears it.
			LoadingPlugin = true;

			// No case can be running here because the command requires none in progress, so the
			// old plugin is simply dropped and the plugin area emptied before the new one is
			// built.
			_currentCalibrationPlg = null;

			this.RaisePropertyChanged(vm => vm.PluginView);
			this.RaisePropertyChanged(vm => vm.PluginViewModel);
			this.RaisePropertyChanged(e => e.UIDisabled);

			try
			{
				var entity = CalibrationSelection.CalibrationEntity;
				// The map comes from the first mapping whose device identity and protocol both
				// match the selected entity; with no match devMap stays null and the view plugin
				// receives null.
				var devMapItem = _devMapMngr.GetDeviceMappings().FirstOrDefault(dm => dm.Dev == entity.Identity && dm.Protocol == entity.Protocol);

				ConfigurationMap devMap = null;
				if(devMapItem != null) devMap = await _devMapMngr.LoadMapDataAsync(devMapItem) as ConfigurationMap;

				IDeviceMatchingService devMatching = _device.DeviceCommunication.GetService<IDevMatchingService>();
				if (devMatching == null || (devMatching as IDevMatchingService)?.Items.Count == 0) devMatching = _devMatchingService;
				// The plugin is chosen by the base name for the device's first calibration entity,
				// not by the selected entity.
				var pluginTypeBaseName = devMatching.GetCalibratorPluginBaseName(CalibrationEntityHelper.ToCalibrationEntity(_device).FirstOrDefault());
				// First throws when no module carries that type name, and the catch below then
				// clears the plugin and shows an error.
				var selectedPlugin = _calibrationCases.First(e => e.Metadata.TypeName.Equals(pluginTypeBaseName)).Value;
				var calibUtil = selectedPlugin.CreateCalibrationUtility(_device);
				// Reading Value again returns the module already created above, which builds the
				// view around the same calibration utility.
				_currentCalibrationPlg = _calibrationCases.First(e => e.Metadata.TypeName.Equals(pluginTypeBaseName)).Value.CreateView(this, _device, devMap, calibUtil);
				var calibView = _currentCalibrationPlg as ICalibrationView;
				// Parameters are loaded before the notifications below, so the bound view appears
				// with its data already read.
				await calibView.LoadCalibrationParameters();

				this.RaisePropertyChanged(vm => vm.PluginView);
				this.RaisePropertyChanged(vm => vm.PluginViewModel);
			}
			catch (Exception ex)
			{
				// On any failure the partly built plugin is discarded and the bindings are
				// refreshed, so no partial view remains.
				_currentCalibrationPlg = null;
				this.RaisePropertyChanged(vm => vm.PluginView);
				this.RaisePropertyChanged(vm => vm.PluginViewModel);
				this.RaisePropertyChanged(e => e.UIDisabled);

				JalmenexLogging.LogErrorException(GetType(), nameof(ViewCalibration), "", ex);
				_notificationService.CreateCustomNotification(new NotificationViewModel(Resources.NotificationCasePluginErrorTitle, Resources.NotificationViewPluginLoadMapExceptionMessage, false)).ShowAsync();
			}
			finally
			{
				// Runs after success or failure and re-enables the commands; UIDisabled is
				// computed, so its change has to be raised by hand.
				LoadingPlugin = false;
				this.RaisePropertyChanged(e => e.UIDisabled);
			}
		}

		/// <summary>
		/// Метод по запуску калибровки
		/// </summary>
		/// <returns></returns>
		private async Task BeginCalibration()
        {
			LoadingPlugin = true;
			try
			{
				(_currentCalibrationPlg as ICalibrationCase)?.EndCalibration();
				_currentCalibrationPlg = null;
				this.RaisePropertyChanged(vm => vm.PluginView);
				this.RaisePropertyChanged(vm => vm.PluginViewModel);
				this.RaisePropertyChanged(e => e.UIDisabled);
				// The selected header is looked up by id among the selection's case items; First
				// throws when nothing matches, which ends in the catch block.
				var header = CalibrationSelection.CaseItems.First(e => e.Id == CalibrationSelection.CaseSelected);
                var caseData = await _caseMngr.LoadCaseDataAsync(header);
				IDeviceMatchingService devMatching = _device.DeviceCommunication.GetService<IDevMatchingService>();
				if (devMatching == null || (devMatching as IDevMatchingService)?.Items.Count == 0) devMatching = _devMatchingService;
				// Unlike viewing and restoring, the case plugin is chosen by the full plugin name
				// for the selected entity.
				var pluginTypeName = devMatching.GetCalibratorPluginName(CalibrationSelection.CalibrationEntity);
				var calibUtil = _calibrationCases.First(e => e.Metadata.TypeName.Equals(pluginTypeName)).Value.CreateCalibrationUtility(_device);
				var plugin = _calibrationCases.First(e => e.Metadata.TypeName.Equals(pluginTypeName)).Value.CreateCase(this, _device, caseData, calibUtil);
				await SetCalibrationCase(plugin);
				// The case name is remembered only after the case has started without throwing, so
				// a failed start keeps the previously saved name.
				Properties.Settings.Default.LastSelectedCase = header.Name;
				Properties.Settings.Default.Save();
			}
			catch (Exception ex)
			{
				// Ends whatever case had already become current before the failure; clearing the
				// field afterwards makes CalibrationInProgress false.
				EndCalibration();
				_currentCalibrationPlg = null;
				JalmenexLogging.LogErrorException(GetType(), nameof(BeginCalibration), "", ex);
				// The message names the selected case, or uses an empty string when its header
				// cannot be found.
				_notificationService.CreateCustomNotification(new NotificationViewModel(Resources.NotificationCasePluginErrorTitle, string.Format(Resources.NotificationPluginLoadExceptionMessage, CalibrationSelection.CaseItems.FirstOrDefault(e => e.Id == CalibrationSelection.CaseSelected)?.Name ?? ""), false)).ShowAsync();
			}
			finally
			{
				LoadingPlugin = false;
				this.RaisePropertyChanged(e => e.UIDisabled);
			}
		}

		/// <summary>
		/// Метод для установки плагина в калибровочный модуль
		/// </summary>
		/// <param name="plugin"></param>
		/// <returns></returns>
		private async Task SetCalibrationCase(ICalibrationCase plugin)
		{
			// The plugin becomes current before saving because SaveCalibrationModule reads the
			// coefficients through the current plugin.
			_currentCalibrationPlg = plugin;
			// The backup is written before the case begins, so the file holds the coefficients as
			// they were before this calibration. Save errors are handled inside and do not stop
			// the start.
			await SaveCalibrationModule();
			await (_currentCalibrationPlg as ICalibrationCase)?.BeginCalibration();
			// Raised after BeginCalibration so that PluginView sees InProgress and exposes the
			// case view.
			this.RaisePropertyChanged(vm => vm.PluginView);
			this.RaisePropertyChanged(vm => vm.PluginViewModel);
		}

		/// <summary>
		/// Сохранить текущие коэффициенты настроек
		/// </summary>
		/// <returns></returns>
		private async Task SaveCalibrationModule()
		{
			// There is nothing to save when no plugin is current.
			if (_currentCalibrationPlg == null) return;
			try
			{
				var dir = Default.CalibrationDeviceBackupPath;
				// The backup folder is created on first use.
				if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
				var fn = GetCalibrationBackupFileName();
				// All parameters arrive as one byte array, which is written whole to the
				// per-device file, replacing any older backup.
				var data = await (_currentCalibrationPlg as ICalibrationCase)?.SaveAllCalibrationParameters();
				await Task.Run(() => File.WriteAllBytes(fn, data));
			}
			catch (Exception ex)
			{
				// Failures are logged and reported but not rethrown, so the caller carries on.
				JalmenexLogging.LogErrorException(GetType(), nameof(SaveCalibrationModule), "", ex);
				_notificationService.CreateCustomNotification(new NotificationViewModel(Resources.NotificationDeviceSaveCoefficientTitle,Resources.DeviceSaveCoefficientError, false)).ShowAsync();
			}
		}

		/// <summary>
		/// Метод для закрытия текущих работ с калибровочным устройством
		/// </summary>
		private void EndCalibration()
		{
			this.RaisePropertyChanged(e => e.UIDisabled);
			(_currentCalibrationPlg as ICalibrationCase)?.EndCalibration();
			// Refreshes the plugin area and the disabled flag after the case is ended; the case
			// view is hidden once its InProgress turns false.
			this.RaisePropertyChanged(vm => vm.PluginView);
			this.RaisePropertyChanged(vm => vm.PluginViewModel);
			this.RaisePropertyChanged(e => e.UIDisabled);
		}

		/// <summary>
		/// Возвращает путь к бэкапу, созданному из последней калибровки
		/// </summary>
		/// <returns></returns>
		private string GetCalibrationBackupFileName()
        {
            // For example, a device named "Meter" with id 7 gives "Meter_7.bkp" inside the backup
            // folder, so each device has one backup that every new case start replaces.
            return Path.Combine(Default.CalibrationDeviceBackupPath, _device.DeviceName + "_" + _device.DeviceId + ".bkp");
        }

		/// <summary>
		/// Метод по восстановлению коэффициентов из резервной копии
		/// </summary>
		/// <returns></returns>
		private async Task RestoreCalibration()
        {
	        var dir = Default.CalibrationDeviceBackupPath;
	        if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
	        var fn = GetCalibrationBackupFileName();
            try
			{
	            // The file is read off the UI thread; a missing file raises FileNotFoundException,
	            // which the first catch handles.
	            var data = await Task.Run(() => File.ReadAllBytes(fn));
				IDeviceMatchingService devMatching = _device.DeviceCommunication.GetService<IDevMatchingService>();
				if (devMatching == null || (devMatching as IDevMatchingService)?.Items.Count == 0) devMatching = _devMatchingService;
				// As in ViewCalibration, the base plugin for the device's first entity creates the
				// utility, which writes the whole byte array back to the device.
				var pluginTypeBaseName =  devMatching.GetCalibratorPluginBaseName(CalibrationEntityHelper.ToCalibrationEntity(_device).FirstOrDefault());
                await _calibrationCases.First(e => e.Metadata.TypeName.Equals(pluginTypeBaseName)).Value.CreateCalibrationUtility(_device)?.WriteAllCalibrationParameter(data);
				// Success is reported only after the write has completed.
				_notificationService.CreateCustomNotification(new NotificationViewModel(	Resources.NotificationDeviceRestoreCoefficientTitle, Resources.DeviceRestoreCoefficientSuccess, true)).ShowAsync();
			}
			catch(FileNotFoundException ex)
			{
				// A missing backup gets its own message; this more specific handler must stay
				// before the general one for that to happen.
				JalmenexLogging.LogErrorException(GetType(), nameof(RestoreCalibration), "", ex);
				_notificationService.CreateCustomNotification(new NotificationViewModel(Resources.NotificationDeviceRestoreCoefficientTitle, Resources.DeviceFileCoefficientNotFoundError, false)).ShowAsync();
			}
			catch (Exception ex)
			{
				// Any other failure, including a missing plugin or a write error, is logged and
				// reported as a general restore error.
				JalmenexLogging.LogErrorException(GetType(), nameof(RestoreCalibration), "", ex);
				_notificationService.CreateCustomNotification(new NotificationViewModel(Resources.NotificationDeviceRestoreCoefficientTitle, Resources.DeviceRestoreCoefficientError, false)).ShowAsync();
			}
        }
	}
}
