// Stand-in for DevExpress (not served by NuGet): DevExpress.Mvvm service container, ViewModelBase, service interfaces and enums.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace DevExpress.Mvvm
{
    public interface ISupportServices
    {
        IServiceContainer ServiceContainer { get; }
    }

    public interface ISupportParentViewModel
    {
        object ParentViewModel { get; set; }
    }

    public interface IServiceContainer
    {
        void RegisterService(string key, object service);
        void UnregisterService(object service);
        T GetService<T>(string key = null) where T : class;
    }

    public class ServiceContainer : IServiceContainer
    {
        private readonly object _owner;
        private readonly List<KeyValuePair<string, object>> _services = new List<KeyValuePair<string, object>>();

        public ServiceContainer(object owner)
        {
            _owner = owner;
        }

        public void RegisterService(string key, object service)
        {
            _services.RemoveAll(s => s.Value == service || (key != null && s.Key == key));
            _services.Add(new KeyValuePair<string, object>(key, service));
        }

        public void UnregisterService(object service) => _services.RemoveAll(s => s.Value == service);

        public T GetService<T>(string key = null) where T : class
        {
            var service = _services.LastOrDefault(s => s.Value is T && (key == null || s.Key == key)).Value as T;
            var parent = (_owner as ISupportParentViewModel)?.ParentViewModel as ISupportServices;
            return service ?? (parent == null || parent == _owner ? null : parent.ServiceContainer.GetService<T>(key));
        }
    }

    /// <summary>
    /// This ViewModelBase has no ServiceContainer or ParentViewModel, unlike DevExpress, whose
    /// ViewModelBase implements ISupportServices and ISupportParentViewModel; here, services and
    /// GetService calls work only with POCO view models.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// An empty class in this stub; DevExpress's UICommand carries Id, Caption, Command, IsDefault
    /// and IsCancel for dialog buttons.
    /// </summary>
    public class UICommand
    {
    }

    public enum NotificationResult { Activated, Dropped, TimedOut, ApplicationHidden }

    public enum MessageButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }

    public enum MessageIcon { None = 0, Error = 16, Question = 32, Warning = 48, Information = 64 }

    public enum MessageResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public interface IDialogService
    {
        UICommand ShowDialog(IEnumerable<UICommand> dialogCommands, string title, object viewModel);
    }

    public interface INotification
    {
        Task<NotificationResult> ShowAsync();
    }

    public interface INotificationService
    {
        INotification CreateCustomNotification(object viewModel);
    }

    public interface IFileInfo
    {
        string GetFullName();
    }

    public interface IOpenFileDialogService
    {
        string Title { get; set; }
        string Filter { get; set; }
        int FilterIndex { get; set; }
        IEnumerable<IFileInfo> Files { get; }
        bool ShowDialog();
    }

    public interface IFolderBrowserDialogService
    {
        string ResultPath { get; }
        bool ShowDialog();
    }

    public interface IDispatcherService
    {
        Task BeginInvoke(Action action);
    }

    public interface ICurrentWindowService
    {
        void Close();
    }
}
