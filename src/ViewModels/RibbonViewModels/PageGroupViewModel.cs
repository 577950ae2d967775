/*
 * Holds one ribbon page group: its name, its buttons and a glyph image. Clear only empties the
 * button collection.
 */
using DevExpress.Mvvm;
using System.Collections.ObjectModel;

namespace CalibrationUtilityTool.ViewModels.RibbonViewModels
{
    public class PageGroupViewModel : ViewModelBase
    {
        public PageGroupViewModel(ObservableCollection<MenuButtonViewModel> buttons, string name = "")
        {
            Commands = buttons;
            Name = name;
        }

        public string Name { get; set; }

        public ObservableCollection<MenuButtonViewModel> Commands { get; set; }

        private System.Windows.Media.ImageSource _glyph;

        public System.Windows.Media.ImageSource Glyph
        {
            get { return _glyph; }
            // Setting the glyph freezes it at once.
            set { _glyph = value; OnGlyphChanged(); }
        }

        protected internal void OnGlyphChanged()
        {
            // A frozen WPF Freezable cannot be changed and can be read from threads other than the
            // one that created it.
            Glyph.Freeze();
        }

        public void Clear()
        {
            Commands.Clear();
        }
    }
}
