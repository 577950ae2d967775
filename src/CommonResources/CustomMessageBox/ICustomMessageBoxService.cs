/*
 * A message box with the program's own look: a message, a caption, the buttons, an icon and an
 * image; it returns the button pressed.
 */
using System.Windows.Media;
using DevExpress.Mvvm;

namespace CalibrationUtilityTool.CommonResources.CustomMessageBox
{
    public interface ICustomMessageBoxService
    {
        MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult, ImageSource image);
    }
}
