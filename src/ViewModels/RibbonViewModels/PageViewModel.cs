/*
 * Holds one ribbon page: its name, visibility, selection state and its groups. Only Selected
 * raises a change notice. Clear empties each group's commands and then the group list.
 */
using DevExpress.Mvvm;
using System.Collections.ObjectModel;
using System.Dynamic;

namespace CalibrationUtilityTool.ViewModels.RibbonViewModels
{
    public class PageViewModel : ViewModelBase
    {
        private bool _selected;

        public bool IsVisible { get; set; }

        public PageViewModel(ObservableCollection<PageGroupViewModel> groups, string name = "")
        {
            Name = name;
            Groups = groups;
        }

        public string Name { get; set; }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                // With no name given, ViewModelBase raises the notice for the calling property,
                // Selected.
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<PageGroupViewModel> Groups { get; set; }

        public void Clear()
        {
            // Groups are emptied before removal so their command collections are cleared too.
            foreach (var group in Groups)
            {
                group.Clear();
            }

            Groups.Clear();
        }
    }
}
