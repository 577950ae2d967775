/*
 * Code-behind for a user control that only loads its markup and holds no logic of its own.
 */
using System.Windows.Controls;

namespace CalibrationUtilityTool.Views
{
    public partial class CaseEditorView : UserControl
    {
        public CaseEditorView()
        {
            InitializeComponent();
        }
    }
}
