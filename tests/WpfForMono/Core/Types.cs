// WPF types named in the signatures of the plug-ins' members and their closures, for tests under Mono, which has no WPF.
namespace System.Windows
{
    public class UIElement
    {
    }

    public class RoutedEventArgs
    {
    }
}
