/*
 * Backs a calibration-case picker shared by concrete selection view models. A subclass builds a
 * CalibrationEntity and calls LoadCases, which fetches the case headers from the loader and
 * preselects one. UIDisabled is read from the loader as a CalibratorViewModel, and the constructor
 * relays the loader's change notice for it so bindings refresh.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using CalibrationUtilityTool.CommonObject.Type;
using CalibrationUtilityTool.CommonObject.CalibrationCases;
using CalibrationUtilityTool.Properties;

namespace CalibrationUtilityTool.ViewModels.CalibrationSelectionViewModels
{
    [POCOViewModel]
    public abstract class BaseCalibrationSelectionViewModel
    {
        /// <summary>
        /// Source of case lists and of the UIDisabled state, used both as INotifyPropertyChanged
        /// and as CalibratorViewModel.
        /// </summary>
        protected ILoadCases _loader;

        protected BaseCalibrationSelectionViewModel(ILoadCases loader)
        {
            _loader = loader;

            ((INotifyPropertyChanged)_loader).PropertyChanged += (sender,args) => 
            { 
                if (args.PropertyName == "UIDisabled")
                {
                    // Re-raises the change under this view model's own property name, since views
                    // bind here and not to the loader.
                    this.RaisePropertyChanged(e => e.UIDisabled);
                }
            };
        }

        public virtual int? CaseSelected { get; set; }

        public virtual ReadOnlyCollection<IConfigurationCaseHeader> CaseItems { get; private set; }

        public virtual CalibrationEntity CalibrationEntity { get; set; }

        protected void LoadCases(CalibrationEntity entity)
        {
            CalibrationEntity = entity;
            
            CaseItems = _loader.LoadCases(entity);

            // Prefers the case whose Name matches the saved LastSelectedCase, then the first case,
            // and gives null when the list is empty.
            CaseSelected = CaseItems.FirstOrDefault(e => e.Name == Settings.Default.LastSelectedCase)?.Id ?? CaseItems.FirstOrDefault()?.Id;
            // Notifies for all properties at once, covering CalibrationEntity, CaseItems and
            // CaseSelected.
            this.RaisePropertiesChanged();
        }

        public bool UIDisabled
        {
            get { return ((CalibratorViewModel)_loader).UIDisabled; }
        }
    }
}
