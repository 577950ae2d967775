/*
 * Builds ApplicationModel through MEF from the program's plug-in and communication folders in the
 * build output, then drives the simulated Modbus and Auto Detection devices through it. The tests
 * check that the plug-ins named by the matching file are among the composed ones. They check that
 * connecting to the auto-detection device tests its password and stores its cases, maps and
 * matching. An embedded start must read the parameter file to pick a protocol and channel, or else
 * show a notification in the UI culture's language. The constructor composes a new model for every
 * test after WorkingFolder has moved into a fresh folder.
 */
using System.ComponentModel.Composition.Hosting;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using CalibrationUtilityTool.Common;
using CalibrationUtilityTool.CommonObject;
using CalibrationUtilityTool.CommonObject.Communication;
using CalibrationUtilityTool.CommonObject.Services;
using CalibrationUtilityTool.CommonObject.Type;
using CalibrationUtilityTool.CommonResources.ViewModel;
using CalibrationUtilityTool.Localization.Properties;
using CalibrationUtilityTool.Models;
using CalibrationUtilityTool.Services;
using CalibrationUtilityTool.ViewModels;
using DevExpress.Mvvm;
using StandIn.Devices;
using Xunit;

namespace CalibrationUtilityTool.Tests
{
    public partial class PluginTests : WorkingFolder
    {
        // The program's output folder, where the stand-ins are built into its plug-in folders.
        private static readonly string ProgramFolder = Path.GetFullPath(Path.Combine(BinFolder, "..", "..", "..", "..", "..", "src", "bin",
            new DirectoryInfo(BinFolder).Parent.Name, "net48"));

        /// <summary>
        /// Composed anew for each test, so what one test sets on it does not reach the next.
        /// </summary>
        private readonly ApplicationModel _model;

        public PluginTests()
        {
            // As Bootstrapper.ConfigureAggregateCatalog builds it, with the model's type in place of the whole exe.
            var catalog = new AggregateCatalog(new TypeCatalog(typeof(ApplicationModel)));
            // The folder settings are combined with the build output folder, so the plug-ins load
            // from there while the test runs in its temporary folder.
            foreach (var folder in new[] { Config.Default.PluginFolderPath, Config.Default.CommunicationFolderPath })
                catalog.Catalogs.Add(new DirectoryCatalog(Path.Combine(ProgramFolder, folder)));
            // Resolving ApplicationModel fills its imports from the directory catalogs.
            _model = new CompositionContainer(catalog).GetExportedValue<ApplicationModel>();
            // The base constructor has already made the temporary folder current, so the relative
            // destination puts the matching file there, under the relative name the program reads.
            File.Copy(Path.Combine(ProgramFolder, Config.Default.CalibrationDeviceMatchingFile), Config.Default.CalibrationDeviceMatchingFile);
        }

        /// <summary>
        /// Picks by name prefix, so "Modbus" finds Modbus RTU; Single throws if no protocol or more
        /// than one matches.
        /// </summary>
        private ICommunication Protocol(string name) => _model.Communications.Single(c => c.ProtocolName.StartsWith(name));

        [Fact]
        public async Task ModelFindsThePluginsThatTheMatchingFileNames()
        {
            var modbus = await Protocol("Modbus").GetDevice(new SerialPortChannel("COM1"), "", null);
            // The Modbus device gives exactly one entity.
            var entity = modbus.ToCalibrationEntity().Single();

            // Only the two protocols of the communication folder are composed.
            Assert.Equal(2, _model.Communications.Count());
            Assert.Contains(_model.CalibrationCases, p => p.Metadata.TypeName == _model.DeviceMatchingService.GetCalibratorPluginName(entity));
            Assert.Contains(_model.CalibrationCases, p => p.Metadata.TypeName == _model.DeviceMatchingService.GetCalibratorPluginBaseName(entity));
            Assert.Contains(_model.CalibrationCasesTool, p => p.Metadata.TypeName == _model.DeviceMatchingService.GetCaseToolPluginName(entity));
        }

        [Fact]
        public async Task ConnectingToTheAutoDetectionDeviceStoresItsDataAndNamesItsPlugins()
        {
            var auto = Protocol("Auto Detection Protocol");
            // The serializer writes into the model's own managers, so the asserts read what the
            // connection stored.
            var extension = new DeviceCommunicationExtension
            {
                Serializer = new GeneralCalibrationSerializer(_model.CalibrationCaseManager, _model.DeviceMapManager, _model.DeviceMatchingService)
            };
            // The password is shared static state, which is why finally resets it; tests in this
            // assembly run one at a time.
            SimDevice.Auto.Password = "secret";
            try
            {
                // A wrong password makes the connection throw CryptographicException before the
                // right one is tried.
                await Assert.ThrowsAsync<CryptographicException>(() => auto.GetDevice(auto.Channels.First(), "wrong", extension));
                var device = await auto.GetDevice(auto.Channels.First(), "secret", extension);

                var entities = device.ToCalibrationEntity();
                // The matching comes from the device's communication services, not from the
                // model's service.
                var matching = device.DeviceCommunication.GetService<IDevMatchingService>();
                Assert.Equal(2, entities.Length);
                // Each of the two entities gets exactly one case from the device.
                Assert.All(entities, e => Assert.Single(_model.CalibrationCaseManager.GetCasesForDevice(e)));
                Assert.Equal(2, _model.DeviceMapManager.GetDeviceMappings().Count(m => m.Protocol == auto.ProtocolName));
                Assert.Contains(_model.CalibrationCases, p => p.Metadata.TypeName == matching.GetCalibratorPluginName(entities[0]));
                Assert.Contains(_model.CalibrationCasesTool, p => p.Metadata.TypeName == matching.GetCaseToolPluginName(entities[1]));
            }
            finally
            {
                SimDevice.Auto.Password = "";
            }
        }

        /// <summary>
        /// Records the view model of each notification and serves as its own notification.
        /// ShowAsync completes at once with the default result, so nothing waits on a user.
        /// </summary>
        private class Notifications : INotificationService, INotification
        {
            public readonly List<NotificationViewModel> Shown = new List<NotificationViewModel>();

            public INotification CreateCustomNotification(object viewModel)
            {
                // Any view model other than NotificationViewModel throws InvalidCastException
                // here.
                Shown.Add((NotificationViewModel)viewModel);
                return this;
            }

            public Task<NotificationResult> ShowAsync() => Task.FromResult(default(NotificationResult));
        }

        /// <summary>
        /// Writes the parameter file only when text is given, so null starts with no file in the
        /// fresh folder. Returns the single notification shown, or null if none was shown.
        /// </summary>
        private NotificationViewModel StartEmbedded(string parameters)
        {
            if (parameters != null)
                File.WriteAllText(Config.Default.AdjustmentToolParameterFilePath, parameters);
            var notifications = new Notifications();
            new EmbeddedViewModel(null).Start(notifications, _model, _model.Communications);
            // SingleOrDefault throws if more than one notification was shown.
            return notifications.Shown.SingleOrDefault();
        }

        [Fact]
        public void EmbeddedStartPicksTheProtocolAndChannelOfTheParameterFile()
        {
            // A serial channel on Modbus RTU starts without a notification and makes Modbus the
            // model's protocol.
            Assert.Null(StartEmbedded("{\"ProtocolName\":\"Modbus RTU\",\"Communication\":{\"__type\":\"SerialCommunicationSettings:#CalibrationUtilityTool.Interaction\",\"Port\":\"COM1\",\"Address\":1}}"));
            Assert.Same(Protocol("Modbus"), _model.Communication);

            // A TCP channel on Auto Detection Protocol switches the model to that protocol.
            Assert.Null(StartEmbedded("{\"ProtocolName\":\"Auto Detection Protocol\",\"Communication\":{\"__type\":\"TcpCommunicationSettings:#CalibrationUtilityTool.Interaction\",\"IpAddress\":\"127.0.0.1\"}}"));
            Assert.Same(Protocol("Auto Detection Protocol"), _model.Communication);
        }

        [Fact]
        public void EmbeddedStartNotifiesAMissingFileOrProtocol()
        {
            // With no file, the message is formatted with the app name from the brand resources.
            Assert.Equal(string.Format(Resources.NotificationConfigurationCallParamsNotFoundMessage, Brand.Properties.Resources.ConfigureAppName), StartEmbedded(null).Message);

            var mismatch = StartEmbedded("{\"ProtocolName\":\"Profibus\",\"Communication\":{\"__type\":\"TcpCommunicationSettings:#CalibrationUtilityTool.Interaction\",\"IpAddress\":\"127.0.0.1\"}}");
            // Profibus is not among the composed protocols, so the mismatch message is shown and
            // no protocol is chosen.
            Assert.Equal(string.Format(Resources.NotificationConfigurationCallParamsMismatchMessage, Brand.Properties.Resources.ConfigureAppNameGenitive), mismatch.Message);
            Assert.Null(_model.Communication);
        }

        [Fact]
        public void EmbeddedStartNotifiesInTheLanguageOfTheUICulture()
        {
            // The UI culture belongs to the thread and outlives the test, so finally restores it.
            var culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                Assert.Equal("The call parameter file was not found. Start the calibration from “Configurator”", StartEmbedded(null).Message);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru-RU");
                Assert.Equal("Не найден файл параметров вызова. Запустите калибровку из программы «Конфигуратор»", StartEmbedded(null).Message);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }
    }
}
