/*
 * How a fluor's threshold and baseline are taken when results are recalculated. The host keeps
 * the settings as a string per channel: "Name=Value" pairs joined by ';', an empty value standing
 * for an unset flag. ToString writes that string and the constructor reads it back.
 */
using System;
using System.Linq;

namespace BioRadLoader
{
    [Serializable]
    public class BioRadCalculationSettings
    {
        /// <summary>Null gives the defaults: automatic threshold and automatic baseline cycles.</summary>
        public BioRadCalculationSettings(string settings)
        {
            if (settings == null)
            {
                IsAutoCalculateCt = true;
                IsCalculateBackgroundThreasholdCt = false;
                IsAutoCalculateBaselineCycles = true;
                IsCalculateReactionEffThreasholdCt = false;
                return;
            }
            var values = settings.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(o => o.Split('='))
                .ToDictionary(o => o[0], o => o[1] == "" ? (bool?)null : bool.Parse(o[1]));
            IsAutoCalculateCt = values[nameof(IsAutoCalculateCt)];
            IsCalculateBackgroundThreasholdCt = values[nameof(IsCalculateBackgroundThreasholdCt)];
            IsAutoCalculateBaselineCycles = values[nameof(IsAutoCalculateBaselineCycles)];
            IsCalculateReactionEffThreasholdCt = values[nameof(IsCalculateReactionEffThreasholdCt)];
        }

        public bool? IsAutoCalculateCt { get; set; }
        public bool? IsCalculateBackgroundThreasholdCt { get; set; }
        public bool? IsAutoCalculateBaselineCycles { get; set; }
        public bool? IsCalculateReactionEffThreasholdCt { get; set; }

        public override string ToString()
        {
            return string.Format("{0}={1};{2}={3};{4}={5};{6}={7}",
                nameof(IsAutoCalculateCt), IsAutoCalculateCt,
                nameof(IsCalculateBackgroundThreasholdCt), IsCalculateBackgroundThreasholdCt,
                nameof(IsAutoCalculateBaselineCycles), IsAutoCalculateBaselineCycles,
                nameof(IsCalculateReactionEffThreasholdCt), IsCalculateReactionEffThreasholdCt);
        }
    }
}
