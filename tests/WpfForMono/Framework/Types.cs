// WPF types named by the plug-ins' members and the view models, for tests under Mono, which has no WPF; they do nothing.
namespace System.Windows
{
    public class FrameworkElement
    {
    }

    public class Application
    {
        public static Application Current => null;
    }
}

namespace System.Windows.Controls
{
    public class ContentControl
    {
    }

    public class DataGrid
    {
    }
}

namespace System.Windows.Data
{
    public enum BindingMode
    {
    }
}
