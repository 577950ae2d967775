/*
 * Start-up options bound by CommandLine Parser: an -e/--embedded switch that defaults to false,
 * plus -p/--password and -l/--localization strings.
 */
using CommandLine;

namespace CalibrationUtilityTool.Common {
    public class CommandLineOptions {
        [Option('e', "embedded", Default = false)]
        public bool IsEmbedded { get; set; }

        [Option('p', "password")]
        public string Password { get; set; }

        [Option('l', "localization")]
        public string Localization { get; set; }
    }
}
