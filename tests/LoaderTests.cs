/*
 * Drives the driver loader end to end in its own application domain, rooted at the built install
 * folder. The tests start the instrument in emulation, read a run set, run it to a results file,
 * and read experiment data with and without recalculation. xUnit builds a new instance for each
 * test, so each test gets a fresh domain and loader, and Dispose unloads that domain. Log messages
 * from the loader reach the log list through a monitor, and the tests check them by their text.
 * RunToResults is the shared path from start to a written results file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BioRadLoader;
using BioRadLoader.DataExchange.ExperimentData;
using Xunit;

namespace BioRadIQ5.Tests
{
    public sealed class LoaderTests : IDisposable
    {
        private readonly AppDomain domain;
        private readonly BioRadDriverLoader loader;
        private readonly List<string> log = new List<string>();

        public LoaderTests()
        {
            loader = InstallFolder.CreateLoader(out domain);
            // Messages that the monitor raises through NeedLog are collected in log for the
            // assertions on message text.
            new BioRadDriverMonitor(loader).NeedLog += log.Add;
        }

        public void Dispose()
        {
            AppDomain.Unload(domain);
        }

        private string RunToResults()
        {
            loader.Start(true);
            var resultsPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".opd");
            // The test expects StartRun to return null for a successful run, so any other value
            // fails it here.
            Assert.Null(loader.StartRun(loader.ReadRunSetFile(InstallFolder.WriteRunSet()), resultsPath));
            return resultsPath;
        }

        /// <summary>Every Ct lies where the sample's readings cross the fluor's threshold; 0 is no crossing.</summary>
        private static void AssertCtAtThreshold(BioRadFluorData fluor)
        {
            foreach (var sample in fluor.Samples.Where(o => o.Ct != 0))
            {
                // FluorValues holds one reading per cycle, with cycle 1 at index 0. For a Ct of
                // 23.4, the reading at index 22 (cycle 23) must lie below the threshold, and the
                // one at index 23 (cycle 24) must lie at or above it.
                Assert.True(sample.FluorValues[(int)Math.Floor(sample.Ct) - 1] < fluor.Threashold);
                Assert.True(sample.FluorValues[(int)Math.Ceiling(sample.Ct) - 1] >= fluor.Threashold);
            }
        }

        [Fact]
        public void StartOpensTheInstrumentInEmulationAndFailsWithoutIt()
        {
            loader.Start(true);
            Assert.Contains("The instrument is open in emulation mode.", log);
            loader.Stop();
            // After Stop, a start without emulation has no instrument to reach and must throw.
            var error = Assert.ThrowsAny<Exception>(() => loader.Start(false));
            Assert.Contains("No instrument answers", error.Message);
        }

        [Fact]
        public void ReadsTheRunSetsPlateSetup()
        {
            var runSet = loader.ReadRunSetFile(InstallFolder.WriteRunSet());
            Assert.Equal(new[] { "FAM", "HEX" }, runSet.PlatesetupObj.Experiments[0].Fluors.Select(o => o.Name));
            Assert.Equal(40, runSet.CycleCount);
        }

        [Fact]
        public void AStartedRunWritesItsResultsFile()
        {
            Assert.True(new FileInfo(RunToResults()).Length > 0);
            Assert.Contains(log, o => o.StartsWith("The run has started"));
        }

        [Fact]
        public void ReadsResultsWithTheFilesAnalysisAndTheHostsNames()
        {
            // Host positions count from 1. Position 1 renames well 0 with its FullId, and position
            // 3 renames well 2 with its ReagentName. Well 1 has no position and keeps sample1 from
            // the run set.
            var positions = new[] { new DTMPosition { FullId = "patient", PositionNum = 1 }, new DTMPosition { ReagentName = "water", PositionNum = 3 } };
            // Recalculation is off, so the threshold of 100 and the Cts come from the analysis
            // stored in the results file.
            var data = loader.ReadExperimentData(RunToResults(), new Dictionary<string, BioRadCalculationSettings> { { "FAM", new BioRadCalculationSettings(null) } }, false, positions);

            Assert.Equal(12, data.ColumnCount);
            Assert.Equal(8, data.RowCount);
            Assert.Equal(new[] { "FAM", "HEX" }, data.Fluors.Select(o => o.FluorName));
            foreach (var fluor in data.Fluors)
            {
                Assert.Equal(100, fluor.Threashold);
                Assert.Equal(new[] { "patient", "sample1", "water" }, fluor.Samples.Select(o => o.SampleId));
                Assert.All(fluor.Samples, o => Assert.Equal(40, o.FluorValues.Length));
                Assert.All(fluor.Samples.Take(2), o => Assert.InRange(o.Ct, 1, 40));
                // The third well is the negative control, and a Ct of 0 means that its readings
                // never crossed the threshold.
                Assert.Equal(0, fluor.Samples[2].Ct);
                AssertCtAtThreshold(fluor);
            }
        }

        [Fact]
        public void RecalculationTakesTheThresholdAsTheSettingsSay()
        {
            var resultsPath = RunToResults();
            var settings = new Dictionary<string, BioRadCalculationSettings>
            {
                { "FAM", new BioRadCalculationSettings(null) },
                { "HEX", new BioRadCalculationSettings(null) { IsAutoCalculateCt = false, IsCalculateBackgroundThreasholdCt = true } },
            };
            // With recalculation on and no positions, the thresholds follow each fluor's settings
            // and the sample names stay as they are in the run set.
            var data = loader.ReadExperimentData(resultsPath, settings, true, null);

            var fam = data.Fluors[0];
            // Default settings calculate Ct automatically, so FAM's threshold is recomputed and no
            // longer equals the 100 stored in the file.
            Assert.NotEqual(100, fam.Threashold);
            Assert.InRange(fam.Threashold, 1, 100);
            // HEX asks for a background-based threshold, which the emulated readings are expected
            // to put between 40 and 60.
            Assert.InRange(data.Fluors[1].Threashold, 40, 60);
            Assert.All(data.Fluors, AssertCtAtThreshold);
            Assert.Equal("sample0", fam.Samples[0].SampleId);

            settings["FAM"].IsAutoCalculateCt = false;
            settings["FAM"].IsCalculateReactionEffThreasholdCt = true;
            // With automatic Ct off and the reaction-efficiency option on, FAM's threshold is
            // expected back at 100.
            Assert.Equal(100, loader.ReadExperimentData(resultsPath, settings, true, null).Fluors[0].Threashold);
        }

        [Fact]
        public void AResultsFileThatCantBeReadFails()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "not a results file");
            // Null settings and positions are passed, so the failure has to come from reading the
            // file itself.
            Assert.ThrowsAny<Exception>(() => loader.ReadExperimentData(path, null, false, null));
        }

        [Fact]
        public void CalculationSettingsRoundTripThroughTheirString()
        {
            var defaults = new BioRadCalculationSettings(null);
            Assert.True(defaults.IsAutoCalculateCt);
            Assert.True(defaults.IsAutoCalculateBaselineCycles);
            Assert.False(defaults.IsCalculateBackgroundThreasholdCt);
            Assert.False(defaults.IsCalculateReactionEffThreasholdCt);

            // IsAutoCalculateCt is a nullable flag. Null must survive the trip through ToString
            // and the string constructor, and equal strings show that no other flag changed.
            var settings = new BioRadCalculationSettings(null) { IsAutoCalculateCt = null, IsCalculateReactionEffThreasholdCt = true };
            var copy = new BioRadCalculationSettings(settings.ToString());
            Assert.Equal(settings.ToString(), copy.ToString());
            Assert.Null(copy.IsAutoCalculateCt);
            Assert.True(copy.IsCalculateReactionEffThreasholdCt);
        }
    }
}
