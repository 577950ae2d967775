// WPF types named in the signatures of the plug-ins' members and their closures, for tests under Mono, which has no WPF.
namespace System.Windows
{
    public class FrameworkElement
    {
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
