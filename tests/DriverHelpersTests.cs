/*
 * Checks the helpers that the driver uses around the instrument software: reading a binary plate
 * setup file, reading application settings from an install folder's Config, building plate
 * geometry from a parameter file, and the assembly resolver. The settings are held in static
 * fields and cached, so ReadSettings rewrites private static fields by reflection before each
 * read. The geometry test overwrites the parameter file in the output folder and puts the shipped
 * content back afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using BioRad.Common.ApplicationStateData;
using BioRad.PCR.Common.PlateSetups;
using BioRadIQ5.BioRadHelpers;
using BioRadIQ5.BioRadHelpers.PlateSetupHelpers;
using Xunit;

namespace BioRadIQ5.Tests
{
    public class DriverHelpersTests
    {
        [Fact]
        public void ReadsAPlateSetupFile()
        {
            var path = Path.GetTempFileName();
            var plate = new PlateSetup { Experiments = new[] { new Experiment { Name = "run 7", Fluors = new[] { new Fluor { Name = "ROX" } } } } };
            // The file is written with BinaryFormatter, so the read has to accept that serialized
            // form of a PlateSetup and keep the nested experiment and fluor names.
            using (var stream = File.Create(path))
                new BinaryFormatter().Serialize(stream, plate);

            var read = BioRadFilePersistUtility.ReadPlateSetupFile(path);
            Assert.Equal("run 7", read.Experiments[0].Name);
            Assert.Equal("ROX", read.Experiments[0].Fluors[0].Name);
        }

        /// <summary>Points the extractor at an install folder and drops the settings it has read.</summary>
        private static BioRadSettingsExtractor ReadSettings(string installFolder)
        {
            var type = typeof(BioRadSettingsExtractor);
            // Both fields are private statics, and setting the path changes the folder where the
            // config is looked for.
            type.GetField("BioRadApplicationPath", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, installFolder);
            // Clearing the cached settings makes Settings read the files again. The test relies on
            // this, or it would get the values of an earlier read.
            type.GetField("m_BioRadSettings", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            return BioRadSettingsExtractor.Settings;
        }

        [Fact]
        public void SettingsAreReadFromTheInstallFoldersConfigAndAMissingOneFails()
        {
            Assert.Equal("iQ5", ReadSettings(InstallFolder.Path)[Setting.InstrumentName]);

            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(folder, "Config"));
            // This config has a DataFolder but no InstrumentName, and the read is expected to
            // throw with a message that names the missing setting.
            File.WriteAllText(Path.Combine(folder, "Config", "applicationSettings.xml"), "<settings><setting DataFolder=\"Data\" /></settings>");
            var error = Assert.Throws<ApplicationException>(() => ReadSettings(folder));
            Assert.Contains("InstrumentName", error.Message);
        }

        [Fact]
        public void PlateGeometryTakesTypedValuesAndPlateEnumsAndSkipsUnknownNamesAndTypes()
        {
            var geometry = PlateSetupHelper.CreateConfiguredPlateGeometry();
            Assert.Equal(12, geometry.Columns);
            Assert.Equal(PlateSetupConventions.PlateShapes.Square, geometry.PlateShape);
            Assert.Equal(PlateSetupConventions.VesselTypes.Tubes, geometry.DefaultVesselType);
            Assert.Equal(PlateSetupConventions.WellSeals.Caps, geometry.DefaultWellSeal);
            Assert.Equal(32, geometry.ViewModeCellSize);

            // The parameter file is read from the Config folder under the test output folder, so
            // overwriting it changes what the helper sees.
            var parameters = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "plateSetupParameters.txt");
            var shipped = File.ReadAllText(parameters);
            try
            {
                // Each line holds a property name, a type name and a value. MinSampleVolume is
                // given as Double, not System.Double, so it is skipped and stays 0, while Rows
                // with System.Int32 and 4 is applied.
                File.WriteAllText(parameters, "MaxSampleVolume System.Double 50\nMinSampleVolume Double 10\nRows System.Int32 4\n");
                geometry = PlateSetupHelper.CreateConfiguredPlateGeometry();
                Assert.Equal(0, geometry.MinSampleVolume);
                Assert.Equal(4, geometry.Rows);
            }
            finally
            {
                // This sits in finally so that a failed assertion still leaves the shipped
                // parameters for later reads.
                File.WriteAllText(parameters, shipped);
            }

            // Rows, set to 2 beforehand, must survive the update, while DefaultSampleVolume 25 and
            // Units come from the shipped config.
            var toUpdate = new PlateGeometry(false) { Rows = 2 };
            PlateSetupHelper.UpdateGeometryFromConfig(toUpdate);
            Assert.Equal(2, toUpdate.Rows);
            Assert.Equal(25, toUpdate.DefaultSampleVolume);
            Assert.Equal("copies;ng;pg", toUpdate.Units);
        }

        [Fact]
        public void TheResolverServesTheThreeNamesUntilTheLastEnd()
        {
            var served = typeof(BioRad.Masks.Mask).Assembly;
            // Begin and End calls are counted: after two begins the resolver keeps serving until
            // the second end.
            BioRadAssembliesResolver.BeginResolve();
            BioRadAssembliesResolver.BeginResolve();
            // All three names come back as the assembly that holds Mask, including the one that
            // asks for version 9.9.9.9.
            foreach (var name in new[] { "BioRad.Common, Version=9.9.9.9", "BioRad.Persistence.Versions", "BioRad.Masks" })
                Assert.Same(served, AppDomain.CurrentDomain.Load(name));
            BioRadAssembliesResolver.EndResolve();
            Assert.Same(served, AppDomain.CurrentDomain.Load("BioRad.Masks"));
            BioRadAssembliesResolver.EndResolve();
            // With the count back at zero nothing answers the name, and Load fails with an
            // IOException.
            Assert.ThrowsAny<IOException>(() => AppDomain.CurrentDomain.Load("BioRad.Masks"));
        }
    }
}
