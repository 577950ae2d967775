/*
 * The header of a case as the lists show it. Bundle is the case file's path, or null for the
 * fallback case that has no file. Id is the same for the same file on every listing.
 */
using System.ComponentModel;
using Calibration.Configuration.DataTypes;

namespace CalibrationUtilityTool.CommonObject.CalibrationCases
{
    public interface IConfigurationCaseHeader
    {
        int Id { get; }

        string Name { get; }

        int Order { get; }

        string Tooltip { get; }

        string ProtocolName { get; }

        string Dev { get; }

        string Description { get; }

        string CalibrationEntityName { get; }

        TypeScenario Type { get; }

        object Bundle { get; }

        bool Checked { get; set; }
    }

    public class FileConfigurationCaseHeader : IConfigurationCaseHeader, INotifyPropertyChanged
    {
        public FileConfigurationCaseHeader(int order, string protocol, string dev, string description, string name, string calibrationEntityName, TypeScenario type)
            : this(name, order, string.Empty, protocol, dev, description, null, calibrationEntityName, type)
        {
        }

        public FileConfigurationCaseHeader(string name, int order, string tooltip, string protocol, string dev, string description, string fileName, string calibrationEntityName, TypeScenario type)
        {
            Id = FileHeaderIds.For(fileName);
            Name = name;
            Order = order;
            Tooltip = tooltip;
            ProtocolName = protocol;
            Dev = dev;
            Description = description;
            Bundle = fileName;
            CalibrationEntityName = calibrationEntityName;
            Type = type;
        }

        public int Id { get; }

        public string Name { get; }

        public int Order { get; }

        public string Tooltip { get; }

        public string ProtocolName { get; }

        public string Dev { get; }

        public string Description { get; }

        public string CalibrationEntityName { get; }

        public TypeScenario Type { get; }

        public object Bundle { get; }

        public bool Checked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Checked)));
            }
        }

        private bool isChecked;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
