/*
 * Stand-in for the instrument program's run files and its connection to the PCR instrument
 * (BioRad.PCR.Common.Runs). No instrument is attached here: without emulation nothing answers,
 * and in emulation a started run writes its results file at once, with one fluorescence reading
 * per cycle for each well and fluor, amplified or flat after the sample's type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using BioRad.Common.Utilities;
using BioRad.PCR.Common.PlateSetups;

namespace BioRad.PCR.Common.Runs
{
    /// <summary>A run set (*.run): the plate setup and the number of cycles to run.</summary>
    [Serializable]
    public class RunDefinition
    {
        public PlateSetup PlateSetup { get; set; } = new PlateSetup();
        public int CycleCount { get; set; } = 40;
    }

    /// <summary>One well's readings for one fluor, one per cycle.</summary>
    [Serializable]
    public class WellReading
    {
        public int PlateIndex { get; set; }
        public string FluorName { get; set; }
        public double[] Values { get; set; }
    }

    /// <summary>
    /// A results file: the plate setup run, the readings, and the analysis kept with them: the
    /// threshold per fluor and the one-based first and last baseline cycles.
    /// </summary>
    [Serializable]
    public class RunResults
    {
        public PlateSetup PlateSetup { get; set; }
        public int CycleCount { get; set; }
        public List<WellReading> Readings { get; } = new List<WellReading>();
        public Dictionary<string, double> Thresholds { get; } = new Dictionary<string, double>();
        public int BaselineStart { get; set; } = 2;
        public int BaselineEnd { get; set; } = 10;
    }

    /// <summary>Run sets and results files are kept serialized as they are, with no encryption.</summary>
    public static class RunFiles
    {
        public static void Save(object file, string path)
        {
            using (var stream = File.Create(path))
                new BinaryFormatter().Serialize(stream, file);
        }

        public static T Load<T>(string path)
        {
            using (var stream = FileCryptor.GetInstance.DecryptFileContentsToStream(path))
                return (T)new BinaryFormatter().Deserialize(stream);
        }
    }

    public class Instrument
    {
        /// <summary>The threshold that a new results file keeps for each fluor until the user sets another.</summary>
        private const double defaultThreshold = 100;
        private bool isOpen;

        public void Open(bool emulation)
        {
            if (!emulation)
                throw new InvalidOperationException("No instrument answers. Check its cable and power, or start in emulation mode.");
            isOpen = true;
        }

        public void Close()
        {
            isOpen = false;
        }

        /// <summary>Returns null when the run has started and the text of the error otherwise.</summary>
        public string StartRun(RunDefinition run, string resultsPath)
        {
            if (!isOpen)
                return "The instrument is not connected.";
            var samples = run.PlateSetup.Experiments.SelectMany(o => o.Wells).SelectMany(o => o.WellSamples).ToList();
            if (samples.Count == 0)
                return "The plate setup has no samples.";

            // Only an emulated instrument opens, so the readings are emulated.
            var results = new RunResults { PlateSetup = run.PlateSetup, CycleCount = run.CycleCount };
            var random = new Random(resultsPath.GetHashCode());
            foreach (var sample in samples)
            {
                bool amplifies = sample.SampleType != PlateSetupConventions.SampleType.NegativeControl &&
                                 sample.SampleType != PlateSetupConventions.SampleType.Empty;
                double background = 400 + 200 * random.NextDouble();
                double midCycle = 18 + 12 * random.NextDouble();
                double plateau = amplifies ? 2000 + 2000 * random.NextDouble() : 0;
                var values = new double[run.CycleCount];
                for (int cycle = 0; cycle < values.Length; cycle++)
                    values[cycle] = background + plateau / (1 + Math.Exp(-(cycle + 1 - midCycle) / 1.6)) + 10 * (random.NextDouble() - 0.5);
                results.Readings.Add(new WellReading { PlateIndex = sample.PlateIndex, FluorName = sample.Fluor.Name, Values = values });
                results.Thresholds[sample.Fluor.Name] = defaultThreshold;
            }
            RunFiles.Save(results, resultsPath);
            return null;
        }
    }
}
