/*
 * Describes one ribbon or menu button for binding: title, visibility, command, images and key
 * gesture. The POCO proxy also raises property-changing notices and calls OnCommandChanging before
 * Command is replaced. That hook moves the CanExecuteChanged subscription to the new command, and
 * the handler switches Tooltip between EnabledTooltip and DisabledTooltip. Bitmaps are turned into
 * WPF image sources on every read.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.Native;
using System;
using System.Drawing;
using System.Text;

namespace CalibrationUtilityTool.ViewModels
{
    [POCOViewModel(ImplementINotifyPropertyChanging = true)]
    public class MenuButtonViewModel
    {
        public virtual string Title { get; set; }

        public virtual bool IsVisible { get; set; }

        public virtual string Tooltip { get; set; }

        public string EnabledTooltip { get; set; }

        public string DisabledTooltip { get; set; }

        public virtual IDelegateCommand Command { get; set; }

        public virtual object CommandParameter { get; set; }

        /// <summary>
        /// Buttons start enabled unless set otherwise.
        /// </summary>
        public virtual bool IsEnabled { get; set; } = true;

        public virtual Bitmap SmallImageBitmap { get; set; }

        public virtual System.Windows.Media.ImageSource SmallImageSource
        {
            get
            {
                // A missing bitmap yields no image instead of calling the converter.
                if (SmallImageBitmap == null)
                    return null;

                // A new converter runs on each get, so every read gives a fresh ImageSource.
                return new CommonResources.Converters.BitmapToImageSourceConverter().Convert(SmallImageBitmap, null, null, System.Globalization.CultureInfo.CurrentCulture) as System.Windows.Media.ImageSource;
            }
        }

        public virtual Bitmap LargeImageBitmap { get; set; }

        public System.Windows.Media.ImageSource LargeImageSource
        {
            get
            {
                if (LargeImageBitmap == null)
                    return null;

                return new CommonResources.Converters.BitmapToImageSourceConverter().Convert(LargeImageBitmap, null, null, System.Globalization.CultureInfo.CurrentCulture) as System.Windows.Media.ImageSource;
            }
        }

        public virtual string KeyGesture { get; set; }

        protected void CommandOnCanExecuteChanged(object sender, EventArgs eventArgs)
        {
            // Tooltip only changes on a CanExecuteChanged event, so it keeps its assigned value
            // until the command first raises one.
            Tooltip = Command.CanExecute(CommandParameter) ? EnabledTooltip : DisabledTooltip;
        }

        /// <summary>
        /// Called by the POCO proxy before Command changes; unhooking the old command stops it from
        /// updating this button's tooltip.
        /// </summary>
        protected void OnCommandChanging(IDelegateCommand newValue)
        {
            if (Command != null)
                Command.CanExecuteChanged -= CommandOnCanExecuteChanged;
            newValue.CanExecuteChanged += CommandOnCanExecuteChanged;
        }
    }
}
