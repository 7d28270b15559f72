/*
 * Keeps the settings view's radio buttons, check box and numeric boxes in step with the settings
 * object of the current view model. When the Settings property changes, the nullable flags are
 * pushed into the controls. When the user checks an option, its handler writes the matching flags
 * back and refreshes which numeric boxes are enabled. Setting IsChecked in code raises the same
 * Checked handlers, so loading settings can also write normalized flags back into them.
 */
using System.Windows;
using System.Windows.Controls;
using Utilities.MVVM;
using System.ComponentModel;

namespace BioRadIQ5.CalculationSettings
{
    /// <summary>
    /// Interaction logic for viewSettings.xaml
    /// </summary>
    public partial class viewSettings : UserControl
    {
        private vmSettings vm;

        public viewSettings()
        {
            InitializeComponent();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // The PropertyChanged subscription is moved whenever DataContext changes, and the old
            // view model is detached first so it can no longer drive this view. A context that
            // isn't a vmSettings leaves vm null, and the handlers then only update enabling.
            if (e.Property == FrameworkElement.DataContextProperty)
            {
                if (this.vm != null)
                {
                    this.vm.PropertyChanged -= new PropertyChangedEventHandler(this.vm_PropertyChanged);
                }
                this.vm = e.NewValue as vmSettings;
                if (this.vm != null)
                {
                    this.vm.PropertyChanged += new PropertyChangedEventHandler(this.vm_PropertyChanged);
                }
            }
        }

        private void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Settings")
            {
                // Null flags count as false. Exactly one button per group ends up checked: if
                // automatic Ct is off, the background-threshold option is chosen when its flag is
                // true, and the fixed threshold otherwise. For example, with both Ct flags null
                // the fixed-threshold button is checked; if it wasn't already checked, its handler
                // then stores false in both flags.
                rbAutoCalculateCt.IsChecked = vm.Settings.IsAutoCalculateCt.HasValue &&
                                              vm.Settings.IsAutoCalculateCt.Value;
                if (!rbAutoCalculateCt.IsChecked.Value)
                {
                    rbSetReactionBackgroundThreasholdCt.IsChecked = vm.Settings.IsCalculateBackgroundThreasholdCt.HasValue && vm.Settings.IsCalculateBackgroundThreasholdCt.Value;
                    if (!rbSetReactionBackgroundThreasholdCt.IsChecked.Value)
                        rbSetThreasholdValue.IsChecked = true;
                }

                rbAutoCalculateBaselineCycles.IsChecked = vm.Settings.IsAutoCalculateBaselineCycles.HasValue && vm.Settings.IsAutoCalculateBaselineCycles.Value;
                if (!rbAutoCalculateBaselineCycles.IsChecked.Value)
                {
                    rbSetBaselineCycles.IsChecked = true;
                }

                cbSetReactionEffThreasholdCt.IsChecked = vm.Settings.IsCalculateReactionEffThreasholdCt.HasValue &&
                                                     vm.Settings.IsCalculateReactionEffThreasholdCt.Value;

                // This is called explicitly because setting IsChecked raises Checked only when a
                // control turns checked, so controls whose state doesn't change trigger no
                // refresh.
                updateTextBoxesEnability();
            }
        }

        /// <summary>
        /// Each numeric box is enabled only while its own option is selected. Both baseline cycle
        /// boxes follow the manual-baseline button, and both efficiency boxes follow the check box.
        /// </summary>
        private void updateTextBoxesEnability()
        {
            tbReactionEfficiency.IsEnabled = cbSetReactionEffThreasholdCt.IsChecked.HasValue &&
                                             cbSetReactionEffThreasholdCt.IsChecked.Value;
            tbReactionEfficiencyN.IsEnabled = cbSetReactionEffThreasholdCt.IsChecked.HasValue &&
                                              cbSetReactionEffThreasholdCt.IsChecked.Value;

            tbBackgroundThreashold.IsEnabled = rbSetReactionBackgroundThreasholdCt.IsChecked.HasValue &&
                                               rbSetReactionBackgroundThreasholdCt.IsChecked.Value;

            tbThreashold.IsEnabled = rbSetThreasholdValue.IsChecked.HasValue && 
                                     rbSetThreasholdValue.IsChecked.Value;

            tbStartCycle.IsEnabled = rbSetBaselineCycles.IsChecked.HasValue &&
                                     rbSetBaselineCycles.IsChecked.Value;
            tbEndCycle.IsEnabled = tbStartCycle.IsEnabled;
        }

        private void rbAutoCalculateCt_Checked(object sender, RoutedEventArgs e)
        {
            // The guard is needed because Checked can fire before a vmSettings is the DataContext;
            // the enabling refresh still runs. Only the newly checked button writes flags, because
            // Unchecked isn't handled, so each Ct handler sets both Ct flags.
            if (this.vm != null)
            {
                vm.Settings.IsAutoCalculateCt = true;
                vm.Settings.IsCalculateBackgroundThreasholdCt = false;
            }
            updateTextBoxesEnability();
        }

        private void rbSetThreasholdValue_Checked(object sender, RoutedEventArgs e)
        {
            if (this.vm != null)
            {
                vm.Settings.IsAutoCalculateCt = false;
                vm.Settings.IsCalculateBackgroundThreasholdCt = false;
            }
            updateTextBoxesEnability();
        }

        private void rbAutoCalculateBaselineCycles_Checked(object sender, RoutedEventArgs e)
        {
            if (this.vm != null)
            {
                vm.Settings.IsAutoCalculateBaselineCycles = true;
            }
            updateTextBoxesEnability();
        }

        private void rbSetBaselineCycles_Checked(object sender, RoutedEventArgs e)
        {
            if (this.vm != null)
            {
                vm.Settings.IsAutoCalculateBaselineCycles = false;
            }
            updateTextBoxesEnability();
        }

        private void rbSetReactionBackgroundThreasholdCt_Checked(object sender, RoutedEventArgs e)
        {
            if (this.vm != null)
            {
                vm.Settings.IsAutoCalculateCt = false;
                vm.Settings.IsCalculateBackgroundThreasholdCt = true;
            }
            updateTextBoxesEnability();
        }

        private void cbSetReactionEffThreasholdCt_Checked(object sender, RoutedEventArgs e)
        {
            if (this.vm != null)
            {
                vm.Settings.IsCalculateReactionEffThreasholdCt = true;
            }
            updateTextBoxesEnability();
        }

        private void cbSetReactionEffThreasholdCt_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.vm != null)
            {
                vm.Settings.IsCalculateReactionEffThreasholdCt = false;
            }
            updateTextBoxesEnability();
        }
    }
}
