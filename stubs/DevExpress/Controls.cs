// Stand-in for DevExpress (not served by NuGet): ribbon window and control, XAML namespace mappings.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/mvvm", "DevExpress.Mvvm")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/mvvm", "DevExpress.Mvvm.UI")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/ribbon", "DevExpress.Xpf.Ribbon")]

namespace DevExpress.Xpf.Ribbon
{
    public class DXRibbonWindow : Window
    {
    }

    public class RibbonPopupMenuShowingEventArgs : CancelEventArgs
    {
    }

    // The pages come from ItemsSource and templates.
    public class RibbonControl : TabControl
    {
        public event EventHandler<RibbonPopupMenuShowingEventArgs> RibbonPopupMenuShowing;
    }
}
