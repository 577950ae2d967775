/*
 * Starts the application. A splash window runs on its own STA thread with its own dispatcher.
 * Meanwhile the main thread configures logging, hooks the unhandled-exception handler, points the
 * current directory at the executable's folder and runs the Bootstrapper, which composes and shows
 * the main window. The splash closes once Run returns. A startup exception or a later unhandled
 * dispatcher exception is shown in a message box and ends the process with exit code 1.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using CalibrationUtilityTool.Config;
using CalibrationUtilityTool.Config.Logging;
using CalibrationUtilityTool.Localization.Properties;
using CalibrationUtilityTool.Views;

namespace CalibrationUtilityTool
{
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            try
            {
                Window splash = null;
                var splashShown = new ManualResetEventSlim();
                // The splash gets a separate thread and Dispatcher.Run so it keeps rendering while
                // composition blocks the UI thread, and WPF windows need an STA thread.
                Thread splashThread = new Thread(() =>
                                                 {
                                                     splash = new SplashRing();
                                                     splash.Show();
                                                     splashShown.Set();
                                                     Dispatcher.Run();
                                                 });
                // As a background thread it cannot keep the process alive if its dispatcher is
                // never shut down.
                splashThread.IsBackground = true;
                splashThread.SetApartmentState(ApartmentState.STA);
                splashThread.Start();

                JalmenexLogging.ReconfigLoggers(Config.Default.LoggingPath);
                JalmenexLogging.LogInfoMessage(GetType(), "OnStartup", "CALIBRATIONTOOL STARTING", "CALIBRATIONTOOL STARTING");
                Dispatcher.UnhandledException += OnDispatcherUnhandledException;
                base.OnStartup(e);
                // Bootstrapper turns its folder settings into full paths using the current
                // directory, so this must run before Bootstrapper.Run.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
                new Bootstrapper().Run();
                splashShown.Wait();
                CloseWindowSafe(splash, splashThread);
            }
            catch (Exception exception)
            {
                MessageBox.Show($"{exception.Source} \n {exception.StackTrace} \n {exception.InnerException} \n {exception.Message}",
                                Localization.Properties.Resources.ApplicationUnknownError, 
                                MessageBoxButton.OK, 
                                MessageBoxImage.Exclamation);
                this.Shutdown(1);
                return;
            } 
        }

        /// <summary>
        /// The window belongs to the splash thread, so Close is marshalled through that thread's
        /// dispatcher. Shutting that dispatcher down then makes Dispatcher.Run return and lets the
        /// thread end.
        /// </summary>
        private void CloseWindowSafe(Window w, Thread splashThread)
        {
            if (w.Dispatcher.CheckAccess())
                w.Close();
            else
                w.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(w.Close));
            Dispatcher.FromThread(splashThread).InvokeShutdown();
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show($"{e.Exception.Source} \n {e.Exception.StackTrace} \n {e.Exception.InnerException} \n {e.Exception.Message}",
                            Localization.Properties.Resources.ApplicationUnknownError,
                            MessageBoxButton.OK,
                            MessageBoxImage.Exclamation);
            JalmenexLogging.LogErrorException(GetType(), "OnDispatcherUnhandledException", "",
                                          e.Exception);
            this.Shutdown(1);
        }
    }
}
