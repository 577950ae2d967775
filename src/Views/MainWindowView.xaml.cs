/*
 * Main window exported to MEF. Its constructor receives the container that Bootstrapper registered
 * and builds a DevExpress POCO MainWindowViewModel. It fills that view model's imports from the
 * container and sets it as DataContext before the markup loads, so bindings start against it. The
 * ribbon's popup menu is always cancelled.
 */
using System.Windows;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using CalibrationUtilityTool.ViewModels;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Ribbon;

namespace CalibrationUtilityTool.Views
{
    [Export]
    public partial class MainWindowView
    {
        [ImportingConstructor]
        public MainWindowView(CompositionContainer container)
        {
            var viewModel = ViewModelSource.Create<MainWindowViewModel>();
            AttributedModelServices.ComposeParts(container, viewModel);
            DataContext = viewModel;
            this.InitializeComponent();
        }

        private void RibbonControl_OnRibbonPopupMenuShowing(object sender, RibbonPopupMenuShowingEventArgs e)
        {
            e.Cancel = true;
        }
    }
}
