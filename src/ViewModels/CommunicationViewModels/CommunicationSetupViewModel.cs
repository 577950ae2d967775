/*
 * Drives the communication setup window: choose a channel, then a protocol that serves it, then
 * apply. The constructor gathers the channels of all communications, drops duplicates, orders them
 * by Priority and restores the last channel and protocol saved in application settings. Picking a
 * channel rebuilds the protocol list, and picking a protocol swaps in its settings view, with each
 * choice saved to settings at once. Applying stores the protocol in the ApplicationModel, closes
 * the window and asks a MainWindowViewModel parent to connect over the chosen channel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System.Windows.Input;
using DevExpress.Mvvm.POCO;
using CalibrationUtilityTool.CommonObject.Communication;
using CalibrationUtilityTool.Models;
using CalibrationUtilityTool.Config.Logging;
using CalibrationUtilityTool.Localization.Properties;

namespace CalibrationUtilityTool.ViewModels.CommunicationViewModels
{
    [POCOViewModel]
    public class CommunicationSetupViewModel : ISupportParentViewModel
    {
        /// <summary>
        /// Protocols whose Channels contain the selected channel.
        /// </summary>
        private List<ICommunication> _protocols;
        private ICommunication _selectedProtocol;
        private CommunicationChannel _selectedChannel;
        private ContentControl _currentProtocolView;

        public bool AllowClose => true;

        public object ParentViewModel { get; set; }

        public ApplicationModel Config { get; }

        /// <summary>
        /// Resolved through the parent's services, so ParentViewModel must be set first.
        /// </summary>
        public INotificationService NotificationService => ParentViewModel.GetService<INotificationService>();

        public IEnumerable<ICommunication> Communications { get; private set; }

        public virtual IEnumerable<CommunicationChannel> Channels { get; set; }

        public List<ICommunication> Protocols
        {
            get { return _protocols; }
            // Assigning a list also selects its first entry, which swaps the protocol view and
            // saves that protocol's title.
            private set
            {
                _protocols = value;
                SelectedProtocol = value.First();
                // The protocol chooser is shown only when more than one protocol serves the
                // channel.
                IsProtocolVisible = _protocols.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
                this.RaisePropertyChanged(vm => vm.Protocols);
            }
        }

        public ICommunication SelectedProtocol
        {
            get { return _selectedProtocol; }
            // Each assignment writes the protocol's Title to settings and saves them, so the
            // choice survives a restart.
            set
            {
                _selectedProtocol = value;
                CurrentProtocolView = SelectedProtocol.CommonProtocolView;
                this.RaisePropertyChanged(vm => vm.SelectedProtocol);

                Properties.Settings.Default.LastSelectedProtocol = _selectedProtocol.Title;
                Properties.Settings.Default.Save();
            }
        }

        public virtual Visibility IsProtocolVisible { get; set; }

        public CommunicationChannel SelectedChannel
        {
            get { return _selectedChannel; }
            // Rebuilding Protocols resets the protocol to the first one serving this channel. Here
            // the list keeps Communications order.
            set
            {
                _selectedChannel = value;

                Protocols = Communications.Where(com => com.Channels.Contains(value)).ToList();
                this.RaisePropertyChanged(vm => vm.SelectedChannel);

                Properties.Settings.Default.LastSelectedChannel = _selectedChannel.Title;
                Properties.Settings.Default.Save();
            }
        }

        public ContentControl CurrentProtocolView
        {
            get { return _currentProtocolView; }
            set
            {
                _currentProtocolView = value;
                this.RaisePropertyChanged(vm => vm.CurrentProtocolView);
            }
        }

        public ICommand ApplayCommand { get; }

        public CommunicationSetupViewModel(ApplicationModel config, IEnumerable<ICommunication> communications, object parent)
        {
            Config = config;

            ParentViewModel = parent;

            List<CommunicationChannel> channels = new List<CommunicationChannel>();

            // Reuses the sequence as a list when it already is one, so it is enumerated only once.
            var protocols = communications as IList<ICommunication> ?? communications.ToList();

            foreach (var protocol in protocols)
            {
                // A protocol that throws while reporting channels is logged and skipped, so the
                // other channels still appear.
                try
                {
                    channels.AddRange(protocol.Channels);
                }
                catch (Exception e)
                {
                    JalmenexLogging.LogErrorException(GetType(), nameof(CommunicationSetupViewModel), "",
                        "Protocol " + protocol.Title + ", error of get channels.", e, "");
                }
            }

            // Channels shared by several protocols appear once, as decided by CommunicationChannel
            // equality, and low Priority values come first.
            Channels = channels.Distinct().OrderBy(ch => ch.Priority).ToList();

            if (!Channels.Any())
            {
                JalmenexLogging.LogWarnMessage(GetType(), nameof(CommunicationSetupViewModel), "",
                    "Channels list is null or empty", "");
            }

            Communications = protocols;

            var channelsList = Channels as IList<CommunicationChannel> ?? Channels.ToList();

            if (channelsList.Any())
            {
                var lastUsed =
                    channelsList.FirstOrDefault(
                        ch => ch.Title == Properties.Settings.Default.LastSelectedChannel);

                // Restores by writing the backing fields instead of using the SelectedChannel
                // setter. That setter would select the first protocol and save its title over
                // LastSelectedProtocol before the saved value is read below.
                if (lastUsed != null)
                {
                    _selectedChannel = lastUsed;

                    // The restored protocol list is ordered by Title.
                    _protocols = Communications.Where(com => com.Channels.Contains(_selectedChannel))
                        .OrderBy(prot => prot.Title).ToList();

                    var lastUsedProtocol =
                        _protocols.FirstOrDefault(pr => pr.Title == Properties.Settings.Default.LastSelectedProtocol);

                    IsProtocolVisible = _protocols.Count > 1 ? Visibility.Visible : Visibility.Collapsed;

                    // Falls back to the first protocol for the channel when the saved title is not
                    // among them.
                    SelectedProtocol = lastUsedProtocol ?? Protocols.FirstOrDefault();
                }
                else
                {
                    // With no saved channel found, the setter chain picks the first channel and
                    // its first protocol and saves both.
                    SelectedChannel = channelsList.FirstOrDefault();
                }
            }

            // The command manager re-queries CanApplaySettingsToConfiguration, so the button
            // follows the current selections.
            ApplayCommand = new DelegateCommand(ApplaySettingsToConfiguration, CanApplaySettingsToConfiguration, true);
        }

        /// <summary>
        /// Sets the config, then closes the window, then starts connecting. Only a
        /// MainWindowViewModel parent starts a connection.
        /// </summary>
        private void ApplaySettingsToConfiguration()
        {
            Config.Communication = SelectedProtocol;
            this.GetService<ICurrentWindowService>().Close();

            (ParentViewModel as MainWindowViewModel)?.ConnectionToDevicesAsync(SelectedChannel);
        }

        private bool CanApplaySettingsToConfiguration()
        {
            // Apply stays disabled until both a channel and a protocol are chosen.
            return SelectedChannel != null && SelectedProtocol != null;
        }

        public string ButtonText
        {
            get
            {
                return Resources.ApplayTxt;
            }
        }

        /// <summary>
        /// The only label settable from outside; the other labels read localized resources on each
        /// get.
        /// </summary>
        public string TabHeaderTxt { get; set; }

        public string ChannelTxt
        {
            get
            {
                return Resources.ChannelTxt;
            }
        }

        public string ProtocolTxt
        {
            get
            {
                return Resources.ProtocolTxt;
            }
        }

        public string ProtocolSettingsTxt
        {
            get
            {
                return Resources.ProtocolSettingsTxt;
            }
        }

        public string NetworkSettingsTxt
        {
            get
            {
                return Resources.NetworkSettingsTxt;
            }
        }
    }
}
