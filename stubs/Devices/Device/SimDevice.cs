// Stand-in for a measuring device, which can't be had here: a simulated device that keeps its
// coefficients in memory (one instance per device for the whole process, so a reconnect sees them).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Calibration.Configuration;
using Calibration.DeviceMap;
using Calibration.DeviceMatching.Models;
using CalibrationUtilityTool.CommonObject.Services;
using CalibrationUtilityTool.CommonObject.Type;
using CalibrationUtilityTool.Config;
using Json = CalibrationUtilityTool.CommonTools.Serialization.Serialization;

namespace StandIn.Devices
{
    public class SimDevice
    {
        public const string CalibratorName = "StandInCalibrator", CaseToolName = "StandInCaseTool";
        public const string AutoProtocol = "Auto Detection Protocol", ModbusProtocol = "Modbus RTU";

        private static readonly Dictionary<string, SimDevice> Registry = new Dictionary<string, SimDevice>(StringComparer.OrdinalIgnoreCase);

        // The "Auto Detection Protocol" device: containers 1 and 2, coefficients K1, B1 (container 1) and K2, B2 (container 2).
        public static readonly SimDevice Auto = new SimDevice("SIM-AUTO", AutoProtocol, "K1=1\nB1=0\nK2=1\nB2=0",
            new Dictionary<int, string> { { 1, "Датчик 1" }, { 2, "Датчик 2" } });

        // The Modbus device, without containers.
        public static readonly SimDevice Modbus = new SimDevice("SIM-100", ModbusProtocol, "Gain=1\nOffset=0", null);

        private readonly Dictionary<string, double> _coefs = new Dictionary<string, double>(StringComparer.Ordinal);

        private SimDevice(string name, string protocol, string coefs, IReadOnlyDictionary<int, string> containers)
        {
            Name = name;
            Protocol = protocol;
            Containers = containers;
            WriteAll(Encoding.UTF8.GetBytes(coefs));
            Registry[name] = this;
        }

        public static SimDevice Find(string name) => name != null && Registry.TryGetValue(name, out var d) ? d : null;

        public string Name { get; }
        public string Protocol { get; }
        public string Version => "1.0";
        public string Id => "1";

        // Empty: no password. Otherwise a connection must give exactly this one.
        public string Password { get; set; } = "";

        public bool IsOnline { get; set; } = true;

        // Container id -> caption; null for a device without containers.
        public IReadOnlyDictionary<int, string> Containers { get; }

        public void CheckPassword(string given)
        {
            if (!string.IsNullOrEmpty(Password) && given != Password)
                throw new CryptographicException("Wrong device password.");
        }

        public Dictionary<string, double> Coefficients { get { lock (_coefs) return new Dictionary<string, double>(_coefs); } }

        public double this[string name]
        {
            get { lock (_coefs) return _coefs[name]; }
            set { lock (_coefs) _coefs[name] = value; }
        }

        public bool TryGet(string name, out double value) { lock (_coefs) return _coefs.TryGetValue(name, out value); }

        // All coefficients as UTF-8 "name=value" lines (invariant culture).
        public byte[] ReadAll()
        {
            lock (_coefs)
                return Encoding.UTF8.GetBytes(string.Join("\n", _coefs.Select(c => c.Key + "=" + c.Value.ToString("R", CultureInfo.InvariantCulture))));
        }

        public void WriteAll(byte[] data)
        {
            var lines = Encoding.UTF8.GetString(data).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                if (!TryParseStep(line, out var n, out var v))
                    throw new FormatException("Bad coefficient line: " + line);
                this[n] = v;
            }
        }

        // "Name=Value" with an invariant-culture number.
        public static bool TryParseStep(string line, out string name, out double value)
        {
            var i = (line ?? "").IndexOf('=');
            name = i > 0 ? line.Substring(0, i).Trim() : null;
            value = 0;
            return !string.IsNullOrEmpty(name) && double.TryParse(line.Substring(i + 1).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        // What the device hands over on connect: per container a case block and a map block, then the matching block.
        public List<string> DataLines()
        {
            var lines = new List<string>();
            var match = new ContainerProtocolMatching();
            match.Items.Add(Match("0000", TypePlugin.Calibrator, CalibratorName));
            foreach (var c in Containers ?? new Dictionary<int, string>())
            {
                var id = c.Key.ContainerIdToString();
                string k = "K" + c.Key, b = "B" + c.Key, name = "StandIn " + id;
                var meta = new ConfigurationCaseMetadata { Name = name, Dev = id, Description = c.Value, ProtocolType = Protocol, Order = 1, Tooltip = k + ", " + b };
                var data = new ConfigurationCase { Name = name, Dev = id, Description = c.Value, ProtocolType = Protocol, Order = 1, Tooltip = meta.Tooltip, Steps = { k + "=1.5", b + "=0.25" } };
                lines.AddRange(new[] { ConfigurationCaseProviderJSON.CaseId, Ser(meta), Ser(data) });
                var mapMeta = new ConfigurationMapMetadata { Dev = id, ProtocolType = Protocol, Description = c.Value };
                lines.AddRange(new[] { Default.CalibConfig.MapId, Ser(mapMeta), Ser(new ConfigurationMap { Parameters = { k, b } }) });
                match.Items.Add(Match(id, TypePlugin.Calibrator, CalibratorName));
                match.Items.Add(Match(id, TypePlugin.CaseTool, CaseToolName));
            }
            lines.AddRange(new[] { Default.CalibConfig.MatchId, Ser(match) });
            return lines;
        }

        private static DeviceMatchingItem Match(string id, TypePlugin type, string name) => new DeviceMatchingItem { Identity = id, PluginType = type, PluginName = name };

        private static string Ser<T>(T value) => Json.SerializeJson(value, typeof(T));
    }
}
