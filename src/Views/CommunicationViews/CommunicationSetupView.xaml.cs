/*
 * Code-behind for a user control that only loads its markup and holds no logic of its own.
 */
using System.Windows.Controls;

namespace CalibrationUtilityTool.Views.CommunicationViews
{
    /// <summary>
    /// Логика взаимодействия для CommunicationSetupView.xaml
    /// </summary>
    public partial class CommunicationSetupView : UserControl
    {
        public CommunicationSetupView()
        {
            InitializeComponent();
        }
    }
}
