/*
 * Configures MEF composition under Prism. The catalog gets this assembly plus each plug-in and
 * communication folder that exists, and the container exports itself. The shell is the
 * MainWindowView taken from that container and shown as the main window. Prism calls
 * ConfigureAggregateCatalog, then ConfigureContainer, then CreateShell and InitializeShell.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Windows;
using CalibrationUtilityTool.Views;
using Microsoft.Practices.Prism.MefExtensions;

namespace CalibrationUtilityTool
{
    internal sealed class Bootstrapper : MefBootstrapper
    {
        protected override DependencyObject CreateShell()
        {
            return this.Container.GetExportedValue<MainWindowView>();
        }

        protected override void ConfigureAggregateCatalog()
        {
            base.ConfigureAggregateCatalog();

            var catalogs = this.AggregateCatalog.Catalogs;
            // Adds this assembly so that the Export on MainWindowView is found by CreateShell.
            catalogs.Add(new AssemblyCatalog(typeof(Bootstrapper).Assembly));

            // Missing folders are filtered out, because a DirectoryCatalog on a path that does not
            // exist throws.
            foreach (string pluginDirectory in GetPluginDirectories().Where(Directory.Exists))
            {
                catalogs.Add(new DirectoryCatalog(pluginDirectory));
            }
        }

        protected override void ConfigureContainer()
        {
            base.ConfigureContainer();
            // Registers the container as its own export so that MainWindowView's importing
            // constructor can receive the CompositionContainer.
            this.Container.ComposeExportedValue(this.Container);
        }

        protected override void InitializeShell()
        {
            var shell = (Window) this.Shell;
            Application.Current.MainWindow = shell;
            shell.Show();
        }

        private static IEnumerable<string> GetPluginDirectories()
        {
            // GetFullPath resolves relative settings against the current directory, which
            // App.OnStartup sets to the executable's folder before running the bootstrapper.
            yield return Path.GetFullPath(Config.Default.PluginFolderPath);
            yield return Path.GetFullPath(Config.Default.CommunicationFolderPath);
        }
    }
}
