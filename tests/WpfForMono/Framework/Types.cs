// WPF types named in the signatures of the plug-ins' members, for tests under Mono, which has no WPF.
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
}

namespace System.Windows.Data
{
    public enum BindingMode
    {
    }
}
