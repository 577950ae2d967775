/*
 * Groups ribbon pages under a name; Clear empties every page first, then the page list.
 */
using System.Collections.ObjectModel;

namespace CalibrationUtilityTool.ViewModels.RibbonViewModels
{
    public class CategoryViewModel
    {
        public string Name { get; set; }

        public ObservableCollection<PageViewModel> Pages { get; set; }

        public CategoryViewModel(ObservableCollection<PageViewModel> pages, string name = "")
        {
            Pages = pages;
            Name = name;
        }

        public void Clear()
        {
            // Each page empties its groups, and each group its commands, before the list itself is
            // cleared.
            foreach (var page in Pages)
            {
                page.Clear();
            }

            Pages.Clear();
        }
    }
}
