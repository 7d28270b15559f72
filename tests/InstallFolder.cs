using System;
using System.IO;
using BioRad.PCR.Common.PlateSetups;
using BioRad.PCR.Common.Runs;
using BioRadLoader;

namespace BioRadIQ5.Tests
{
    /// <summary>The stand-in install folder that the build lays out, and a loader in a domain rooted there.</summary>
    public static class InstallFolder
    {
        public static readonly string Path = System.IO.Path.GetFullPath(System.IO.Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "out", "iQ5"));

        /// <summary>Places the loader and its App.config and creates it as LoadDriver does.</summary>
        public static BioRadDriverLoader CreateLoader(out AppDomain domain)
        {
            var loaderPath = typeof(BioRadDriverLoader).Assembly.Location;
            File.Copy(loaderPath, System.IO.Path.Combine(Path, "BIN", "BioRadLoader.dll"), true);
            File.Copy(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(loaderPath), "App.config"), System.IO.Path.Combine(Path, "App.config"), true);
            var setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ApplicationBase = Path;
            setup.ApplicationName = "iQ5";
            setup.ConfigurationFile = System.IO.Path.Combine(Path, "App.config");
            setup.PrivateBinPath = "BIN";
            domain = AppDomain.CreateDomain("BioRadiQ5", null, setup);
            var type = typeof(BioRadDriverLoader);
            return (BioRadDriverLoader)domain.CreateInstanceAndUnwrap(type.Assembly.FullName, type.FullName);
        }

        /// <summary>
        /// A run set of one experiment with FAM and HEX in wells 0 to 2, the last one a negative
        /// control, each sample named "sample" and its plate index.
        /// </summary>
        public static string WriteRunSet()
        {
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".run");
            var plate = new PlateSetup();
            var experiment = new Experiment { Fluors = new[] { new Fluor { Name = "FAM", Color = 1 }, new Fluor { Name = "HEX", Color = 2 } } };
            plate.Experiments = new[] { experiment };
            for (int index = 0; index < 3; index++)
            {
                var well = plate.CreateWell(index, index);
                foreach (var fluor in experiment.Fluors)
                {
                    var sample = plate.CreateWellSample(1, fluor, index, index, index == 2 ? PlateSetupConventions.SampleType.NegativeControl : PlateSetupConventions.SampleType.Unknown);
                    sample.SampleId = "sample" + index;
                    well.AddWellSample(sample);
                }
                experiment.AddWell(well);
            }
            RunFiles.Save(new RunDefinition { PlateSetup = plate }, path);
            return path;
        }
    }
}
