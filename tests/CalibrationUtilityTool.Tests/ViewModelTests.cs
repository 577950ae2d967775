// The calibrator, case manager and case editor view models as the main window builds them; the case and map loads end when a test says.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Calibration.Configuration;
using Calibration.Configuration.DataTypes;
using Calibration.DeviceMap;
using CalibrationUtilityTool.Common;
using CalibrationUtilityTool.CommonObject.CalibrationCases;
using CalibrationUtilityTool.CommonObject.Communication;
using CalibrationUtilityTool.CommonObject.ConfigurationClasses;
using CalibrationUtilityTool.CommonObject.DeviceMap;
using CalibrationUtilityTool.CommonObject.Type;
using CalibrationUtilityTool.ViewModels;
using DevExpress.Mvvm.POCO;
using Xunit;

namespace CalibrationUtilityTool.Tests
{
    public partial class PluginTests
    {
        /// <summary>
        /// Holds pending loads by key. Start puts a new TaskCompletionSource under the key,
        /// replacing any earlier one, and returns its task. The test thus decides when and in what
        /// order each load ends, with SetResult or SetException.
        /// </summary>
        private class Loads<TKey, TResult> : Dictionary<TKey, TaskCompletionSource<TResult>>
        {
            public Task<TResult> Start(TKey key) => (this[key] = new TaskCompletionSource<TResult>()).Task;
        }

        /// <summary>
        /// One object acts as map manager, matching service, case tool module and its metadata.
        /// Every plug-in name lookup returns "tool", its own TypeName, so the view models choose
        /// this module. Map loads are keyed by header Id and stay pending until the test ends them.
        /// </summary>
        private class Maps : IDeviceMapManager, IDeviceMatchingService, ICalibrationCaseToolModule, IPluginMetadata
        {
            public readonly List<IDeviceMapHeader> Headers = new List<IDeviceMapHeader>();
            public readonly Loads<int, IConfigurationMap> Loads = new Loads<int, IConfigurationMap>();

            public IEnumerable<IDeviceMapHeader> GetDeviceMappings() => Headers;
            public Task<IConfigurationMap> LoadMapDataAsync(IDeviceMapHeader config) => Loads.Start(config.Id);
            /// <summary>
            /// Saving and deleting throw, so a test fails if the view model calls them.
            /// </summary>
            public Task<IEnumerable<KeyValuePair<string, IConfigurationMap>>> SaveMapDataAsync(IEnumerable<string> dataStr) => throw new NotSupportedException();
            public void DeleteCaseData(IDeviceMapHeader map) => throw new NotSupportedException();
            public string GetCalibratorPluginName(CalibrationEntity identity) => TypeName;
            public string GetCalibratorPluginBaseName(CalibrationEntity identity) => TypeName;
            public string GetCaseToolPluginName(CalibrationEntity identity) => TypeName;
            public string TypeName => "tool";
            /// <summary>
            /// The tool keeps the map it was made with, so a test can tell which map's load
            /// produced the tool shown.
            /// </summary>
            public ICalibrationCaseTool CreateCaseTool(object host, ConfigurationCase caseData, IConfigurationMap deviceMap) => new Tool { Map = deviceMap };
        }

        /// <summary>
        /// A case tool with no view that is always valid. Its ViewModel is itself, so
        /// PluginViewModel can be cast back to Tool.
        /// </summary>
        private class Tool : ICalibrationCaseTool, INotifyPropertyChanged
        {
            public IConfigurationMap Map;
            /// <summary>
            /// Subscriptions are ignored, as the tool raises no changes.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            public ContentControl View => null;
            public INotifyPropertyChanged ViewModel => this;
            public bool IsValid => true;
            public void SetEditing(bool editing) { }
            public ConfigurationCase GetConfiguration() => throw new NotSupportedException();
        }

        /// <summary>
        /// Lists three fixed headers, case 1 to case 3, for any entities, and keeps each case load
        /// pending until the test ends it. Every other member throws NotSupportedException, so a
        /// test fails if the view model calls one.
        /// </summary>
        private class Cases : ICalibrationCaseManager
        {
            public readonly IConfigurationCaseHeader[] Headers = Enumerable.Range(1, 3)
                .Select(i => new FileConfigurationCaseHeader("case " + i, i, "", "", "", "", "case" + i, "", TypeScenario.Custom)).ToArray();
            public readonly Loads<IConfigurationCaseHeader, ConfigurationCase> Loads = new Loads<IConfigurationCaseHeader, ConfigurationCase>();

            public Task<IEnumerable<IConfigurationCaseHeader>> GetCasesForDeviceAsync(CalibrationEntity[] entities) => Task.FromResult<IEnumerable<IConfigurationCaseHeader>>(Headers);
            /// <summary>
            /// Loads are keyed by the header object itself, so a test ends a load by passing the
            /// same header.
            /// </summary>
            public Task<ConfigurationCase> LoadCaseDataAsync(IConfigurationCaseHeader config) => Loads.Start(config);
            public IEnumerable<IConfigurationCaseHeader> GetAllCases() => throw new NotSupportedException();
            public IEnumerable<IConfigurationCaseHeader> GetCasesForDevice(CalibrationEntity entity) => throw new NotSupportedException();
            public IConfigurationCaseHeader GetLastHopeCaseForDevice(CalibrationEntity entity) => throw new NotSupportedException();
            public Task ImportCasesAsync(IEnumerable<string> names) => throw new NotSupportedException();
            public Task ExportCasesAsync(string destPath, IEnumerable<IConfigurationCaseHeader> files) => throw new NotSupportedException();
            public Task<IEnumerable<IConfigurationCaseHeader>> GetAllCasesAsync() => throw new NotSupportedException();
            public Task SaveCaseDataAsync(IConfigurationCaseHeader config, ConfigurationCase data) => throw new NotSupportedException();
            public Task SaveCaseDataAsync(IEnumerable<string> dataStr) => throw new NotSupportedException();
            public Task DeleteCaseDataAsync(IConfigurationCaseHeader config) => throw new NotSupportedException();
            public Task RenameCaseAsync(IConfigurationCaseHeader config, string newName) => throw new NotSupportedException();
            public string GetFilePath(string name) => throw new NotSupportedException();
        }

        [Fact]
        public async Task BeginningACaseThatIsNotListedNotifies()
        {
            var notifications = new Notifications();
            // The device comes from the composed Modbus protocol and is marked online before the
            // calibrator is built.
            var device = await Protocol("Modbus").GetDevice(new SerialPortChannel("COM1"), "", null);
            device.IsDeviceOnline = true;
            var calibrator = ViewModelSource.Create(() => new CalibratorViewModel(notifications, _model.CalibrationCaseManager, device,
                _model.CalibrationCases, _model.DeviceMatchingService, _model.DeviceMapManager));

            // -1 selects none of the listed cases.
            calibrator.CalibrationSelection.CaseSelected = -1;
            calibrator.BeginCalibrationCommand.Execute(null);

            // Beginning without a listed case shows exactly one notification.
            Assert.Single(notifications.Shown);
        }

        [Fact]
        public async Task CaseManagerShowsTheCaseSelectedLastAndEditsNoOtherCase()
        {
            var cases = new Cases();
            var maps = new Maps();
            var device = await Protocol("Modbus").GetDevice(new SerialPortChannel("COM1"), "", null);
            // The view model gets maps as both the map manager and the matching service, and as
            // the one case tool module.
            var manager = ViewModelSource.Create(() => new CaseManagerViewModel(new Notifications(), null, null, null, device, cases, new[] { Lazy(maps) }, _model.Communications, maps, maps));

            manager.CaseSelected = cases.Headers[0];
            // Two selections in a row leave two loads pending, one for case 1 and one for case 2.
            manager.CaseSelected = cases.Headers[1];
            // Case 2's load ends first and gives the editor.
            cases.Loads[cases.Headers[1]].SetResult(ConfigurationCase.CreateCase());
            var editor = manager.EditorContentControl;
            // Case 1's load ends late, yet the editor stays the one for case 2, the case selected
            // last.
            cases.Loads[cases.Headers[0]].SetResult(ConfigurationCase.CreateCase());
            Assert.Same(editor, manager.EditorContentControl);
            Assert.Equal("case 2", editor.CaseName);

            // A case that fails to load leaves no editor of another case to edit or copy.
            manager.CaseSelected = cases.Headers[2];
            cases.Loads[cases.Headers[2]].SetException(new IOException());
            // After the failed load, both edit and create-from are disabled.
            Assert.False(manager.EditButton.Command.CanExecute(null));
            Assert.False(manager.CreateFromButton.Command.CanExecute(null));
        }

        /// <summary>
        /// Wraps maps as both value and metadata, in the Lazy shape that MEF imports take.
        /// </summary>
        private static Lazy<ICalibrationCaseToolModule, IPluginMetadata> Lazy(Maps maps) => new Lazy<ICalibrationCaseToolModule, IPluginMetadata>(() => maps, maps);

        [Fact]
        public void CaseEditorHoldsTheToolOfTheMapSelectedLastAndOfItsProtocol()
        {
            var maps = new Maps();
            // Normalized names of the two composed protocols, the form in which the editor takes a
            // protocol.
            var protocols = _model.Communications.Select(c => CalibrationEntityHelper.NormalizeProtocolName(c.ProtocolName)).ToArray();
            // Two maps, a and b, both for the first protocol.
            maps.Headers.AddRange(new[] { "a", "b" }.Select(name => new FileDeviceMapHeader(name, protocols[0], name, "")));
            var editor = ViewModelSource.Create(() => new CaseEditorViewModel(maps, "", "", protocols[0], new[] { Lazy(maps) },
                _model.Communications, new Notifications(), maps, ConfigurationCase.CreateCase()));
            var raised = new List<string>();
            ((INotifyPropertyChanged)editor).PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            editor.DeviceMapSelected = maps.Headers[0].Id;
            editor.DeviceMapSelected = maps.Headers[1].Id;
            // Map a's load ends first, but b was selected last, so no tool appears and the editor
            // is still loading.
            maps.Loads[maps.Headers[0].Id].SetResult(new ConfigurationMap());
            Assert.Null(editor.PluginViewModel);
            Assert.True(editor.LoadingPlugin);
            var map = new ConfigurationMap();
            // b's load gives the tool, built with b's map, and loading ends.
            maps.Loads[maps.Headers[1].Id].SetResult(map);
            Assert.Same(map, ((Tool)editor.PluginViewModel).Map);
            Assert.False(editor.LoadingPlugin);

            raised.Clear();
            // Switching protocol clears the map selection and the tool, announces the change and
            // leaves the editor invalid.
            editor.DeviceProtocolSelected = protocols[1];
            Assert.Null(editor.DeviceMapSelected);
            Assert.Null(editor.PluginViewModel);
            Assert.Contains(nameof(editor.PluginViewModel), raised);
            Assert.False(editor.IsValid);

            // A failed load drops the tool that the screen shows.
            editor.DeviceProtocolSelected = protocols[0];
            editor.DeviceMapSelected = maps.Headers[0].Id;
            // Map a's load gives a tool again before b is selected.
            maps.Loads[maps.Headers[0].Id].SetResult(map);
            editor.DeviceMapSelected = maps.Headers[1].Id;
            raised.Clear();
            // b's load fails, so the tool from a is dropped and the change is announced.
            maps.Loads[maps.Headers[1].Id].SetException(new IOException());
            Assert.Null(editor.PluginViewModel);
            Assert.Contains(nameof(editor.PluginViewModel), raised);
        }
    }
}
