/*
 * Exported through MEF, this model gathers every discovered communication channel and both kinds
 * of calibration module plug-in into lists fixed at construction. The constructor logs one warning
 * naming any import list that arrived empty, then copies the imports and creates its own case
 * manager, matching service and device map manager. The settable Device and Communication
 * properties hold the device and channel currently in use. Property change notification goes
 * through OnPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using CalibrationUtilityTool.Annotations;
using CalibrationUtilityTool.CommonObject;
using CalibrationUtilityTool.CommonObject.CalibrationCases;
using CalibrationUtilityTool.CommonObject.Communication;
using CalibrationUtilityTool.CommonObject.ConfigurationClasses;
using CalibrationUtilityTool.Config.Logging;
using CalibrationUtilityTool.Interaction;
using CalibrationUtilityTool.Localization.Properties;
using CalibrationUtilityTool.Services;
using CommandLine;

namespace CalibrationUtilityTool.Models {
    [Export]
    public class ApplicationModel : IHost, INotifyPropertyChanged {
        private readonly List<ICommunication> _communications;
        /// <summary>
        /// Held as Lazy so a module is only created when Value is first read, while its
        /// IPluginMetadata can be inspected without instantiating it.
        /// </summary>
        private readonly List<Lazy<ICalibrationCaseModule, IPluginMetadata>> _calibrations;
        private readonly List<Lazy<ICalibrationCaseToolModule, IPluginMetadata>> _calibrationsTool;

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            // The null-conditional call skips raising the event when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public IEnumerable<ICommunication> Communications => _communications;

        public IEnumerable<Lazy<ICalibrationCaseToolModule, IPluginMetadata>> CalibrationCasesTool => _calibrationsTool;

        public IEnumerable<Lazy<ICalibrationCaseModule, IPluginMetadata>> CalibrationCases => _calibrations;

        public ICalibrationCaseManager CalibrationCaseManager { get; }

        public IDeviceMapManager DeviceMapManager { get; }

        public IDeviceMatchingService DeviceMatchingService { get; }

        public Device Device { get; set; }

        public ICommunication Communication { get; set; }

        /// <summary>
        /// MEF calls this constructor and supplies every matching export; an ImportMany list can be
        /// empty when no plug-in is found.
        /// </summary>
        [ImportingConstructor]
        public ApplicationModel(
            [ImportMany] IEnumerable<ICommunication> communications,
            [ImportMany(typeof(ICalibrationCaseModule))] IEnumerable<Lazy<ICalibrationCaseModule, IPluginMetadata>> calibrations,
            [ImportMany(typeof(ICalibrationCaseToolModule))] IEnumerable<Lazy<ICalibrationCaseToolModule, IPluginMetadata>> calibrationsTool) {
            // Collects the names of empty import lists so that one warning can name them all, e.g.
            // "communications,calibrationsTool".
            var arr = new List<string>();
            if (communications == null || !communications.Any()) {
                arr.Add("communications");
            }

            if (calibrations == null || !calibrations.Any()) {
                arr.Add("calibrations");
            }

            if (calibrationsTool == null || !calibrationsTool.Any()) {
                arr.Add("calibrationsTool");
            }

            // Empty lists only produce a warning; construction continues.
            if (arr.Any()) {
                JalmenexLogging.LogWarnMessage(GetType(), nameof(ApplicationModel), String.Join(",", arr),
                     "importing lists is empty", "");
            }

            // Each sequence is materialised once, so the properties above return the same items on
            // every enumeration.
            _communications = communications.ToList();
            _calibrations = calibrations.ToList();
            _calibrationsTool = calibrationsTool.ToList();

            // These instances are created here rather than imported, so each model gets its own.
            CalibrationCaseManager = new DeviceCaseManager();
            DeviceMatchingService = new DeviceMatchingService();
            DeviceMapManager = new DeviceMapManager();
        }
    }
}
