// WPF types named by the plug-ins' members and the view models, for tests under Mono, which has no WPF; they do nothing.
namespace System.Windows
{
    public class UIElement
    {
    }

    public class RoutedEventArgs
    {
    }
}

namespace System.Windows.Input
{
    public static class CommandManager
    {
        public static event EventHandler RequerySuggested { add { } remove { } }

        public static void InvalidateRequerySuggested()
        {
        }
    }
}

namespace System.Windows.Media
{
    public class ImageSource
    {
    }
}
