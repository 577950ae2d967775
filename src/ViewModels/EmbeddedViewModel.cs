using System;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using CalibrationUtilityTool.Localization.Properties;
using System.IO;
using CalibrationUtilityTool.Interaction;
using CalibrationUtilityTool.CommonTools.Serialization;
using CalibrationUtilityTool.Config;
using CalibrationUtilityTool.Config.Logging;
using CalibrationUtilityTool.CommonObject.Communication;
using CalibrationUtilityTool.Models;
using System.Linq;
using System.Net;
using System.Collections.Generic;
using CalibrationUtilityTool.CommonResources.ViewModel;

namespace CalibrationUtilityTool.ViewModels
{
    /// <summary>
    /// Модель представления окна режима встроенного вызова утилиты корректировки уставок.
    /// </summary>
    [POCOViewModel]
    public class EmbeddedViewModel: ISupportParentViewModel
    {
        public object ParentViewModel { get; set; }

        public EmbeddedViewModel(object parent) => ParentViewModel = parent;

        /// <summary>
        /// Запуск операции считывания уставок устройства по параметрам вызова утилиты.
        /// </summary>
        /// <param name="notification">Сервис оповещений.</param>
        /// <param name="config">Настройки утилиты корректировки уставок.</param>
        /// <param name="communications">Список поддерживаемых утилитой протоколов.</param>
        public void Start(INotificationService notification, 
            ApplicationModel config, 
            IEnumerable<ICommunication> communications)
        {
            try
            {
                if (File.Exists(Default.AdjustmentToolParameterFilePath))
                {                  
                    // Reads the whole parameter file as JSON. A malformed or incompatible file
                    // throws here, so it ends in the catch block below and shows the mismatch
                    // notification.
                    var paramsInfo = (AdjustmentParametersInfo)Serialization.DeserializeJson(File.ReadAllText(Default.AdjustmentToolParameterFilePath), typeof(AdjustmentParametersInfo), AdjustmentParametersInfo.KnownType);
                    // Matches on exact protocol name. If several protocols share the name, every
                    // one of them stays a candidate and they are tried in their original order.
                    var coms = communications.Where(e => e.ProtocolName == paramsInfo.ProtocolName).ToList();

                    if (!coms.Any())
                        throw new ArgumentException("Protocol not found: " + paramsInfo.ProtocolName, "ProtocolName");

                    // Item1 is the chosen protocol and Item2 its device settings. Both are null
                    // together when no candidate fits.
                    var settings = GetDeviceCommunication(paramsInfo, coms);

                    // Item2 is null when no candidate offers a suitable channel or when the stored
                    // settings are neither serial nor TCP.
                    if (settings.Item2 == null)
                        throw new ArgumentException("Channel of parameters, not found", "paramsInfo");

                    // The configuration is updated before the connection starts. If the parent is
                    // not a MainWindowViewModel, the configuration still changes but no connection
                    // is made. The connection call is not awaited, so Start returns before it
                    // completes.
                    config.Communication = settings.Item1;

                    (ParentViewModel as MainWindowViewModel)?.ConnectionToDevicesAsync(settings.Item2);
                }
                else
                {
                    // Shown when the parameter file is absent. This path logs nothing.
                    notification.CreateCustomNotification(new NotificationViewModel(Resources.NotificationConfigurationCallErrorTitle,
                        string.Format(Resources.NotificationConfigurationCallParamsNotFoundMessage, Brand.Properties.Resources.ConfigureAppName), false))
                       .ShowAsync();
                }
            }
            catch (Exception e)
            {
                // Any failure above ends here, including parse errors, an unknown protocol, an
                // unmatched channel and an invalid IP address. It is logged and then reported as a
                // parameter mismatch.
                JalmenexLogging.LogErrorException(GetType(), nameof(Start), "", e, "");
                notification.CreateCustomNotification(new NotificationViewModel(Resources.NotificationConfigurationCallErrorTitle, 
                    string.Format(Resources.NotificationConfigurationCallParamsMismatchMessage, Brand.Properties.Resources.ConfigureAppNameGenitive),  false))
               .ShowAsync();
            }
        }

        /// <summary>
        /// Walks the candidates in order and returns the first one whose channels suit the
        /// requested connection type, with settings built from the parameter file.
        /// </summary>
        private Tuple<ICommunication, IDeviceCommunicationSettings> GetDeviceCommunication(AdjustmentParametersInfo info, IEnumerable<ICommunication> coms)
        {
            IDeviceCommunicationSettings settings = null;
            ICommunication communication = null;

            foreach (var com in coms)
            {
                // Only serial and TCP settings are recognised. For any other type, every iteration
                // does nothing and both results stay null.
                if(info.Communication is SerialCommunicationSettings serialSettings)
                {
                    // A serial candidate qualifies only if one of its serial channels has a Title
                    // equal to the configured port name, for example "COM3".
                    if (com.Channels.OfType<SerialPortChannel>().Any(c => c.Title == serialSettings.Port))
                    {
                        settings = new SerialPortDeviceCommunicationSettings(serialSettings.Address,
                            serialSettings.BaudRate,
                            serialSettings.Parity, serialSettings.DataBits,
                            serialSettings.StopBits, serialSettings.Port);

                        communication = com;
                        break;
                    }
                }
                else if(info.Communication is TcpCommunicationSettings tcpSettings)
                {
                    // For TCP, any candidate that has at least one channel which is not a serial
                    // port qualifies.
                    if (com.Channels.Any(c => !(c is SerialPortChannel)))
                    {
                        // IPAddress.Parse throws FormatException on text that is not an IP
                        // address, and that exception reaches the catch in Start.
                        settings = new TcpPortDeviceCommunicationSettings(string.Empty, IPAddress.Parse(tcpSettings.IpAddress), 0);
                        communication = com;
                        break;
                    }
                }
            }

            return new Tuple<ICommunication, IDeviceCommunicationSettings>(communication, settings);
        }
    }
}
