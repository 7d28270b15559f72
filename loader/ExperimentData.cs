/*
 * The experiment data that the loader reads from a results file: per fluor, the threshold used
 * and each well's sample with its Ct and fluorescence readings. ExperimentAnalysis computes them:
 * each well's readings less its baseline, and the Ct where they first cross the fluor's threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BioRad.PCR.Common.PlateSetups;
using BioRad.PCR.Common.Runs;

namespace BioRadLoader.DataExchange.ExperimentData
{
    [Serializable]
    public class BioRadExperimentData
    {
        public int ColumnCount { get; set; }
        public int RowCount { get; set; }
        public List<BioRadFluorData> Fluors { get; } = new List<BioRadFluorData>();
    }

    [Serializable]
    public class BioRadFluorData
    {
        public string FluorName { get; set; }
        public double Threashold { get; set; }
        public List<BioRadSampleData> Samples { get; } = new List<BioRadSampleData>();
    }

    [Serializable]
    public class BioRadSampleData
    {
        public int PlateIndex { get; set; }
        public string SampleId { get; set; }
        /// <summary>The fractional cycle of the threshold crossing; 0 where there is none.</summary>
        public double Ct { get; set; }
        /// <summary>The readings less the baseline, one per cycle.</summary>
        public double[] FluorValues { get; set; }
        public int Color { get; set; }
        public PlateSetupConventions.SampleType SampleType { get; set; }
    }

    internal static class ExperimentAnalysis
    {
        /// <summary>The lowest reaction efficiency at the crossing that keeps a Ct, when that check is asked for.</summary>
        private const double minimumEfficiency = 0.5;

        /// <summary>
        /// Without settings for a fluor, the analysis kept in the file decides: its threshold and
        /// baseline cycles. With settings, automatic baseline cycles run from cycle 2 to three cycles
        /// before the reading first rises by a hundredth of the well's range; an automatic threshold is
        /// ten standard deviations of the baseline readings of all wells, a background threshold a
        /// tenth of the mean background; and the efficiency check drops a Ct whose reaction grew by
        /// less than half in the crossing cycle.
        /// </summary>
        public static BioRadExperimentData Analyse(RunResults results, Dictionary<string, BioRadCalculationSettings> settingsByFluorName, DTMPosition[] positions)
        {
            var data = new BioRadExperimentData { ColumnCount = results.PlateSetup.Geometry.Columns, RowCount = results.PlateSetup.Geometry.Rows };
            var samples = results.PlateSetup.Experiments.SelectMany(o => o.Wells).SelectMany(o => o.WellSamples).ToList();
            foreach (var readings in results.Readings.GroupBy(o => o.FluorName))
            {
                BioRadCalculationSettings settings = null;
                if (settingsByFluorName != null)
                    settingsByFluorName.TryGetValue(readings.Key, out settings);

                var wells = readings.ToList();
                var windows = wells.Select(o => settings != null && settings.IsAutoCalculateBaselineCycles == true
                    ? AutoBaselineCycles(o.Values) : Tuple.Create(results.BaselineStart, results.BaselineEnd)).ToList();
                var backgrounds = wells.Select((o, i) => InWindow(o.Values, windows[i]).Average()).ToList();
                var subtracted = wells.Select((o, i) => o.Values.Select(v => v - backgrounds[i]).ToArray()).ToList();

                double threshold;
                if (settings != null && settings.IsAutoCalculateCt == true)
                {
                    var noise = subtracted.SelectMany((o, i) => InWindow(o, windows[i])).ToList();
                    threshold = 10 * Math.Sqrt(noise.Sum(v => v * v) / noise.Count);
                }
                else if (settings != null && settings.IsCalculateBackgroundThreasholdCt == true)
                    threshold = backgrounds.Average() / 10;
                else
                    threshold = results.Thresholds[readings.Key];

                var fluorData = new BioRadFluorData { FluorName = readings.Key, Threashold = threshold };
                for (int i = 0; i < wells.Count; i++)
                {
                    var sample = samples.First(o => o.PlateIndex == wells[i].PlateIndex && o.Fluor.Name == readings.Key);
                    var position = positions == null ? null : positions.FirstOrDefault(o => o.PositionNum == sample.PlateIndex + 1);
                    fluorData.Samples.Add(new BioRadSampleData
                    {
                        PlateIndex = sample.PlateIndex,
                        SampleId = position == null ? sample.SampleId : position.FullId ?? position.ReagentName ?? sample.SampleId,
                        Ct = ThresholdCycle(subtracted[i], threshold, settings != null && settings.IsCalculateReactionEffThreasholdCt == true),
                        FluorValues = subtracted[i],
                        Color = sample.Fluor.Color,
                        SampleType = sample.SampleType
                    });
                }
                data.Fluors.Add(fluorData);
            }
            return data;
        }

        /// <summary>The readings of the baseline cycles, from the first to the last one-based cycle.</summary>
        private static IEnumerable<double> InWindow(double[] values, Tuple<int, int> window)
        {
            return values.Skip(window.Item1 - 1).Take(window.Item2 - window.Item1 + 1);
        }

        /// <summary>One-based first and last baseline cycles: from cycle 2 to three cycles before the rise.</summary>
        private static Tuple<int, int> AutoBaselineCycles(double[] values)
        {
            double rise = values.Min() + (values.Max() - values.Min()) / 100;
            int firstRisen = Array.FindIndex(values, 1, v => v > rise) + 1;
            int end = firstRisen <= 0 ? values.Length : Math.Max(3, firstRisen - 3);
            return Tuple.Create(2, Math.Min(end, values.Length));
        }

        /// <summary>Cycle c is values[c - 1]; the crossing is interpolated between the two cycles around it.</summary>
        private static double ThresholdCycle(double[] values, double threshold, bool isEfficiencyChecked)
        {
            for (int index = 1; index < values.Length; index++)
            {
                if (values[index] < threshold || values[index - 1] >= threshold)
                    continue;
                if (isEfficiencyChecked && values[index - 1] > 0 && values[index] / values[index - 1] - 1 < minimumEfficiency)
                    return 0;
                return index + (threshold - values[index - 1]) / (values[index] - values[index - 1]);
            }
            return 0;
        }
    }
}
