// Stand-in for the maker's calibration plug-ins' views, which can't be had here: plain WPF controls
// bound to the stand-in view models, built in code.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace StandIn.Calibration
{
    internal static class Views
    {
        public static ContentControl Case(SimCase vm) => Host(vm,
            new TextBlock { Text = "Калибровка", FontWeight = FontWeights.Bold },
            Bind(new ListBox { MinHeight = 120 }, ItemsControl.ItemsSourceProperty, nameof(vm.Log)));

        public static ContentControl Coefficients(SimView vm)
        {
            var grid = new DataGrid { AutoGenerateColumns = true, CanUserAddRows = false, CanUserDeleteRows = false, MinHeight = 120 };
            var write = new Button { Content = "Записать в прибор", HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 6, 0, 0) };
            // Click runs before the command: commit a value still being typed, so that it is written too.
            write.Click += (s, e) => grid.CommitEdit(DataGridEditingUnit.Row, true);
            return Host(vm,
                Bind(new TextBlock(), TextBlock.TextProperty, nameof(vm.Status)),
                Bind(grid, ItemsControl.ItemsSourceProperty, nameof(vm.Items)),
                Bind(write, Button.CommandProperty, nameof(vm.WriteCommand)));
        }

        public static ContentControl CaseTool(SimCaseTool vm) => Host(vm,
            new TextBlock { Text = "Шаги: одна строка \"Имя=Значение\"" },
            Bind(new TextBlock(), TextBlock.TextProperty, nameof(vm.Parameters)),
            Bind(Bind(new TextBox { AcceptsReturn = true, MinHeight = 120, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }, TextBox.TextProperty, nameof(vm.StepsText), BindingMode.TwoWay),
                UIElement.IsEnabledProperty, nameof(vm.Editing)),
            Bind(new CheckBox { Content = "Сценарий верен", IsEnabled = false }, ToggleButton.IsCheckedProperty, nameof(vm.IsValid)));

        private static ContentControl Host(object vm, params UIElement[] items)
        {
            var panel = new StackPanel { Margin = new Thickness(8) };
            foreach (var item in items)
                panel.Children.Add(item);
            return new ContentControl { DataContext = vm, Content = panel };
        }

        private static FrameworkElement Bind(FrameworkElement element, DependencyProperty property, string path, BindingMode mode = BindingMode.OneWay)
        {
            element.SetBinding(property, new Binding(path) { Mode = mode, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            return element;
        }
    }
}
