// Stand-in for DevExpress (not served by NuGet): the dialog, notification, file, folder, dispatcher and window services.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;

namespace DevExpress.Xpf.Core
{
    // Shows the view model in a modal window; the view comes from ViewTemplate or a DataTemplate for its type.
    public class DialogService : ServiceBase, IDialogService
    {
        public DataTemplate ViewTemplate { get; set; }

        /// <summary>
        /// This stub ignores dialogCommands, shows no buttons and always returns null once the
        /// window closes, unlike DevExpress, which shows the commands as buttons and returns the
        /// one chosen.
        /// </summary>
        public UICommand ShowDialog(IEnumerable<UICommand> dialogCommands, string title, object viewModel)
        {
            if (viewModel is ISupportParentViewModel child && AssociatedObject?.DataContext != viewModel)
                child.ParentViewModel = AssociatedObject?.DataContext;
            var window = new Window
            {
                Title = title, Content = new ContentPresenter { Content = viewModel, ContentTemplate = ViewTemplate }, DataContext = viewModel,
                SizeToContent = SizeToContent.WidthAndHeight, ShowInTaskbar = false,
                Owner = AssociatedObject == null ? null : Window.GetWindow(AssociatedObject), WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            window.ShowDialog();
            return null;
        }
    }
}

namespace DevExpress.Mvvm.UI
{
    public class CurrentWindowService : ServiceBase, ICurrentWindowService
    {
        public void Close() => (AssociatedObject as Window ?? Window.GetWindow(AssociatedObject))?.Close();
    }

    public class DispatcherService : ServiceBase, IDispatcherService
    {
        public Task BeginInvoke(Action action) => Dispatcher.BeginInvoke(action).Task;
    }

    // Shows each notification in a small topmost window at the bottom right of the work area.
    public class NotificationService : ServiceBase, INotificationService
    {
        public DataTemplate CustomNotificationTemplate { get; set; }

        public INotification CreateCustomNotification(object viewModel) => new Notification(this, viewModel);

        private class Notification : INotification
        {
            private readonly NotificationService _service;
            private readonly object _viewModel;

            public Notification(NotificationService service, object viewModel)
            {
                _service = service;
                _viewModel = viewModel;
            }

            public Task<NotificationResult> ShowAsync()
            {
                var result = new TaskCompletionSource<NotificationResult>();
                var area = SystemParameters.WorkArea;
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(6) };
                var window = new Window
                {
                    Content = _viewModel, ContentTemplate = _service.CustomNotificationTemplate, WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.WidthAndHeight, Topmost = true, ShowActivated = false, ShowInTaskbar = false
                };
                Action<NotificationResult> close = r =>
                {
                    result.TrySetResult(r);
                    window.Close();
                };
                window.SizeChanged += (s, e) =>
                {
                    window.Left = area.Right - window.ActualWidth;
                    window.Top = area.Bottom - window.ActualHeight;
                };
                window.MouseLeftButtonUp += (s, e) => close(NotificationResult.Activated);
                window.Closed += (s, e) =>
                {
                    timer.Stop();
                    result.TrySetResult(NotificationResult.Dropped);
                };
                timer.Tick += (s, e) => close(NotificationResult.TimedOut);
                window.Show();
                timer.Start();
                return result.Task;
            }
        }
    }

    public class OpenFileDialogService : ServiceBase, IOpenFileDialogService
    {
        public string Title { get; set; }

        public string Filter { get; set; }

        public int FilterIndex { get; set; } = 1;

        public bool Multiselect { get; set; }

        public IEnumerable<IFileInfo> Files { get; private set; } = new IFileInfo[0];

        public bool ShowDialog()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Title = Title, Filter = Filter, FilterIndex = FilterIndex, Multiselect = Multiselect };
            if (dialog.ShowDialog() != true)
                return false;
            FilterIndex = dialog.FilterIndex;
            Files = dialog.FileNames.Select(f => (IFileInfo)new FileName(f)).ToList();
            return true;
        }

        private class FileName : IFileInfo
        {
            private readonly string _path;

            public FileName(string path)
            {
                _path = path;
            }

            public string GetFullName() => _path;
        }
    }

    public class FolderBrowserDialogService : ServiceBase, IFolderBrowserDialogService
    {
        public string ResultPath { get; private set; }

        public bool ShowDialog()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = ResultPath ?? string.Empty })
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return false;
                ResultPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
