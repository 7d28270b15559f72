/*
 * Holds the threshold-cycle calculation settings behind the settings view as an object and as a
 * serialized string. Replacing either one raises a Settings change, and the view listens for that
 * change to refresh its controls.
 */
using System;
using System.Windows;
using BioRadLoader;
using DeviceDriverLib;
using Utilities.MVVM;

namespace BioRadIQ5.CalculationSettings
{
    /// <summary>
    /// ViewModel настроек завершения вычисления КТ
    /// </summary>
    public class vmSettings : MultiViewWorkspace<viewSettings>, ICalculationSettings
    {
        private BioRadCalculationSettings settings = new BioRadCalculationSettings(null);//Настройки расчёта Heph

        #region DataBinding

        /// <summary>
        /// Сериализованная строка с настройками завершения расчёта КТ
        /// </summary>
        public String SettingsString
        {
            get { return settings.ToString(); }
            // A null string is ignored and the current settings stay. Any other string is parsed
            // into a new settings object and passed through the Settings setter, so the same
            // change notification is raised.
            set { if (value != null) Settings = new BioRadCalculationSettings(value); }
        }

        /// <summary>
        /// Настройки завершения расчёта КТ
        /// </summary>
        public BioRadCalculationSettings Settings
        {
            get { return settings; }
            set
            {
                settings = value;
                OnPropertyChanged(o => o.Settings);
            }
        }

        #endregion
    }
}
