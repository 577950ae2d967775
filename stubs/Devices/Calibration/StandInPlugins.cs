// Stand-in for the maker's calibration plug-ins, which can't be had here: a calibrator that runs a
// case's "Name=Value" steps on a simulated device and shows its coefficients, and a case tool that
// edits those steps. Views are built in code.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Calibration.Configuration;
using Calibration.DeviceMap;
using CalibrationUtilityTool.CommonObject;
using CalibrationUtilityTool.CommonObject.CalibrationCases;
using CalibrationUtilityTool.Interaction.CalibrationUtils;
using StandIn.Devices;

namespace StandIn.Calibration
{
    [Export(typeof(ICalibrationCaseModule))]
    [ExportMetadata("TypeName", SimDevice.CalibratorName)]
    public class StandInCalibrator : ICalibrationCaseModule
    {
        public ICalibrationUtility CreateCalibrationUtility(Device device) =>
            new SimUtility(SimDevice.Find(device?.DeviceName) ?? throw new InvalidOperationException("Not a stand-in device: " + device?.DeviceName));

        public ICalibrationCase CreateCase(object host, Device device, ConfigurationCase caseData, ICalibrationUtility calibrationUtility) =>
            new SimCase(Util(device, calibrationUtility), caseData);

        public ICalibrationView CreateView(object host, Device device, ConfigurationMap deviceMap, ICalibrationUtility calibrationUtility) =>
            new SimView(Util(device, calibrationUtility), deviceMap);

        private SimUtility Util(Device device, ICalibrationUtility given) => given as SimUtility ?? (SimUtility)CreateCalibrationUtility(device);
    }

    [Export(typeof(ICalibrationCaseToolModule))]
    [ExportMetadata("TypeName", SimDevice.CaseToolName)]
    public class StandInCaseToolModule : ICalibrationCaseToolModule
    {
        public ICalibrationCaseTool CreateCaseTool(object host, ConfigurationCase caseData, IConfigurationMap deviceMap) => new SimCaseTool(caseData, deviceMap);
    }

    public class SimUtility : ICalibrationUtility
    {
        public SimUtility(SimDevice device) => Device = device;
        public SimDevice Device { get; }
        public Task<byte[]> ReadAllCalibrationParameter() => Task.FromResult(Device.ReadAll());
        public Task WriteAllCalibrationParameter(byte[] data) { Device.WriteAll(data); return Task.CompletedTask; }
    }

    public abstract class Notifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null) { field = value; Raise(name); }
        protected void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public class Command : ICommand
    {
        private readonly Action _action;
        public Command(Action action) => _action = action;
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => _action();
    }

    // A case: its steps run on BeginCalibration; the log is its view model's content.
    public class SimCase : Notifier, ICalibrationCase
    {
        private readonly SimUtility _util;
        private readonly ConfigurationCase _data;
        private bool _inProgress;
        private ContentControl _view;

        public SimCase(SimUtility util, ConfigurationCase data) { _util = util; _data = data; }

        public ObservableCollection<string> Log { get; } = new ObservableCollection<string>();
        public bool InProgress { get => _inProgress; private set => Set(ref _inProgress, value); }
        public ContentControl View => _view ?? (_view = Views.Case(this));
        public INotifyPropertyChanged ViewModel => this;

        public Task BeginCalibration()
        {
            InProgress = true;
            Log.Add("Начало: " + (_data?.Name ?? "без сценария") + ", " + _util.Device.Name);
            foreach (var step in _data?.Steps ?? new List<string>())
            {
                if (string.IsNullOrWhiteSpace(step)) continue;
                if (!SimDevice.TryParseStep(step, out var name, out var value))
                {
                    Log.Add("Ошибка шага: " + step);
                    throw new FormatException("Bad step: " + step);
                }
                _util.Device[name] = value;
                Log.Add(name + " = " + value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            Log.Add("Шаги выполнены");
            return Task.CompletedTask;
        }

        public void EndCalibration()
        {
            if (InProgress) Log.Add("Конец");
            InProgress = false;
        }

        public Task<byte[]> SaveAllCalibrationParameters() => _util.ReadAllCalibrationParameter();
    }

    public class Coefficient : Notifier
    {
        private double _value;
        public Coefficient(string name, double value) { Name = name; _value = value; }
        public string Name { get; }
        public double Value { get => _value; set => Set(ref _value, value); }
    }

    // The coefficients named by the map (all when there is no map), editable and written back by WriteCommand.
    public class SimView : Notifier, ICalibrationView
    {
        private readonly SimUtility _util;
        private readonly ConfigurationMap _map;
        private ObservableCollection<Coefficient> _items = new ObservableCollection<Coefficient>();
        private string _status = "";
        private ContentControl _view;

        public SimView(SimUtility util, ConfigurationMap map)
        {
            _util = util;
            _map = map;
            WriteCommand = new Command(Write);
        }

        public ObservableCollection<Coefficient> Items { get => _items; private set => Set(ref _items, value); }
        public string Status { get => _status; private set => Set(ref _status, value); }
        public ICommand WriteCommand { get; }
        public ContentControl View => _view ?? (_view = Views.Coefficients(this));
        public INotifyPropertyChanged ViewModel => this;

        public Task LoadCalibrationParameters()
        {
            var all = _util.Device.Coefficients;
            var names = _map?.Parameters ?? all.Keys.ToList();
            Items = new ObservableCollection<Coefficient>(names.Where(all.ContainsKey).Select(n => new Coefficient(n, all[n])));
            Status = _util.Device.Name + ": " + Items.Count;
            return Task.CompletedTask;
        }

        public void Write()
        {
            foreach (var c in Items)
                _util.Device[c.Name] = c.Value;
            Status = "Записано: " + Items.Count;
        }
    }

    // Edits a case's steps as text, one "Name=Value" per line.
    public class SimCaseTool : Notifier, ICalibrationCaseTool
    {
        private readonly ConfigurationCase _data;
        private readonly List<string> _parameters;
        private string _stepsText;
        private bool _editing;
        private ContentControl _view;

        public SimCaseTool(ConfigurationCase data, IConfigurationMap map)
        {
            _data = data ?? ConfigurationCase.CreateCase();
            _parameters = map?.Parameters?.Count > 0 ? map.Parameters : null;
            _stepsText = string.Join(Environment.NewLine, _data.Steps ?? new List<string>());
        }

        public string StepsText
        {
            get => _stepsText;
            set { Set(ref _stepsText, value); Raise(nameof(IsValid)); }
        }

        public bool Editing { get => _editing; private set => Set(ref _editing, value); }
        public string Parameters => _parameters == null ? "" : string.Join(", ", _parameters);
        public ContentControl View => _view ?? (_view = Views.CaseTool(this));
        public INotifyPropertyChanged ViewModel => this;

        public bool IsValid => Lines().All(l => SimDevice.TryParseStep(l, out var n, out _) && (_parameters == null || _parameters.Contains(n)));

        public void SetEditing(bool editing) => Editing = editing;

        public ConfigurationCase GetConfiguration() => new ConfigurationCase
        {
            Name = _data.Name, Dev = _data.Dev, Description = _data.Description, ProtocolType = _data.ProtocolType,
            Type = _data.Type, Order = _data.Order, Tooltip = _data.Tooltip, Steps = Lines().ToList()
        };

        private IEnumerable<string> Lines() =>
            (StepsText ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).Where(l => l.Length > 0);
    }
}
