/*
 * Stand-in for the instrument program's plate-setup model (BioRad.PCR.Common.PlateSetups): a plate
 * of wells in experiments, each well holding one sample per fluor, and the service that reads the
 * plate parameters from Config/plateSetupParameters.txt of the install folder. Written from the
 * driver's callers; serializable, as the driver receives it from the loader's domain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BioRad.PCR.Common.PlateSetups
{
    public static class PlateSetupConventions
    {
        public enum SampleType { Unknown, UnknownStandard, StandardUnknown, NegativeControl, Standard, StandardNegativeControl, Control, Empty }
        public enum ExperimentTypes { Quantification, MeltCurve, AllelicDiscrimination }
        public enum PlateShapes { Rectangular = 0, Square = 1 }
        public enum WellSeals { Film, Caps }
        public enum VesselTypes { Plate, Tubes }
    }

    [Serializable]
    public class Fluor
    {
        public string Name { get; set; }
        public int Color { get; set; }
    }

    [Serializable]
    public class WellSample
    {
        public string SampleId { get; set; }
        public Fluor Fluor { get; set; }
        public int PlateIndex { get; set; }
        public PlateSetupConventions.SampleType SampleType { get; set; }
    }

    [Serializable]
    public class Well
    {
        private readonly List<WellSample> wellSamples = new List<WellSample>();

        public int OldWellIndex { get; set; }
        public int PlateIndex { get; set; }
        public WellSample[] WellSamples { get { return wellSamples.ToArray(); } }

        public void AddWellSample(WellSample sample)
        {
            wellSamples.Add(sample);
        }
    }

    [Serializable]
    public class Experiment
    {
        private readonly List<Well> wells = new List<Well>();

        public string Name { get; set; }
        public int Number { get; set; }
        public PlateSetupConventions.ExperimentTypes ExperimentType { get; set; }
        public Fluor[] Fluors { get; set; } = new Fluor[0];
        public IEnumerable<Well> Wells { get { return wells; } }

        public void AddWell(Well well)
        {
            wells.Add(well);
        }

        public void RemoveWells(Well[] toRemove)
        {
            wells.RemoveAll(toRemove.Contains);
        }
    }

    [Serializable]
    public class PlateGeometry
    {
        /// <param name="setDefaults">true gives a 96-well plate of 8 rows and 12 columns.</param>
        public PlateGeometry(bool setDefaults)
        {
            if (setDefaults)
            {
                Rows = 8;
                Columns = 12;
            }
        }

        public int Rows { get; set; }
        public int Columns { get; set; }
        public int WellCount { get { return Rows * Columns; } }
        public PlateSetupConventions.PlateShapes PlateShape { get; set; }
        public double DataModeCellHeight { get; set; }
        public double DataModeCellWidth { get; set; }
        public double DefaultSampleVolume { get; set; }
        public string DefaultUnit { get; set; }
        public PlateSetupConventions.VesselTypes DefaultVesselType { get; set; }
        public PlateSetupConventions.WellSeals DefaultWellSeal { get; set; }
        public double EditModeCellSize { get; set; }
        public double FluorButtonWidth { get; set; }
        public string FluorColors { get; set; }
        public string GeneRoles { get; set; }
        public int MaxExperiments { get; set; }
        public int MaxFluorophors { get; set; }
        public int MaxFluorsForCalibration { get; set; }
        public double MaxSampleVolume { get; set; }
        public int MinFluorophors { get; set; }
        public double MinSampleVolume { get; set; }
        public string PathogenRoles { get; set; }
        public string AllelicRoles { get; set; }
        public string GMORoles { get; set; }
        public double SummaryModeCellHeight { get; set; }
        public double SummaryModeCellWidth { get; set; }
        public string Units { get; set; }
        public double ViewModeCellSize { get; set; }
    }

    [Serializable]
    public class PlateSetup
    {
        public Experiment[] Experiments { get; set; } = new Experiment[0];
        public PlateGeometry Geometry { get; set; } = new PlateGeometry(true);

        public Well CreateWell(int oldWellIndex, int plateIndex)
        {
            return new Well { OldWellIndex = oldWellIndex, PlateIndex = plateIndex };
        }

        /// <summary>The sample of the fluor in the well; the experiment number is that of the experiment the well goes to.</summary>
        public WellSample CreateWellSample(int experimentNumber, Fluor fluor, int oldWellIndex, int plateIndex, PlateSetupConventions.SampleType sampleType)
        {
            return new WellSample { Fluor = fluor, PlateIndex = plateIndex, SampleType = sampleType };
        }
    }

    /// <summary>One line "Name DataType Value" of the parameters file.</summary>
    public class PlateSetupParameter
    {
        public string Name { get; set; }
        public string DataType { get; set; }
        public string Value { get; set; }
    }

    public class PlateSetupService
    {
        public PlateSetupParameter[] PlateSetupParameters
        {
            get
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "plateSetupParameters.txt");
                return File.ReadAllLines(path)
                    .Select(line => line.Split(new[] { ' ' }, 3))
                    .Where(parts => parts.Length == 3)
                    .Select(parts => new PlateSetupParameter { Name = parts[0], DataType = parts[1], Value = parts[2] })
                    .ToArray();
            }
        }
    }

    public class BioRadServiceProvider : IServiceProvider
    {
        private static readonly BioRadServiceProvider instance = new BioRadServiceProvider();

        public static BioRadServiceProvider GetInstance()
        {
            return instance;
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(PlateSetupService) ? new PlateSetupService() : null;
        }
    }
}
