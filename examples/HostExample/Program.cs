/*
 * Does the host's part and no more: creates the driver, initializes it with a console logger,
 * starts an emulated run from a run set, reads the run's results as source data and as processed
 * results for one methodic, and disposes the driver.
 */
using System;
using System.IO;
using System.Linq;
using BioRad.PCR.Common.PlateSetups;
using BioRad.PCR.Common.Runs;
using DeviceDriverLib;
using DeviceDriverLib.RunInfos;

namespace BioRadIQ5.Examples
{
    public static class Program
    {
        private class ConsoleLogger : ISimpleLogger
        {
            public void Log(string message) { Console.WriteLine("log: " + message); }
            public void Log(Exception ex) { Console.WriteLine("log: " + ex); }
        }

        [STAThread]
        public static void Main()
        {
            var folder = Path.Combine(Path.GetTempPath(), "BioRadIQ5Example");
            Directory.CreateDirectory(folder);
            // Stands in for a run set saved in the instrument program: one experiment with FAM and HEX.
            var runSetPath = Path.Combine(folder, "template.run");
            var experiment = new Experiment { Fluors = new[] { new Fluor { Name = "FAM" }, new Fluor { Name = "HEX" } } };
            RunFiles.Save(new RunDefinition { PlateSetup = new PlateSetup { Experiments = new[] { experiment } } }, runSetPath);

            var driver = new BioRadIQ5Lower { IsInEmulationMode = true };
            driver.Initialize(new ConsoleLogger());
            try
            {
                var runInfo = (PlateRunInfo)driver.CreateRunInfo(0);
                runInfo.RunId = 7;
                var resultsPath = Path.Combine(folder, "run7.opd");
                if (!driver.StartRun(runInfo, 0, 96, runSetPath, resultsPath))
                    return;

                var sourceFolder = Path.Combine(folder, "source");
                Directory.CreateDirectory(sourceFolder);
                driver.CreateSourceData(sourceFolder, resultsPath);
                driver.FillSrcRunResults(sourceFolder, runInfo);
                foreach (var point in runInfo.Points)
                    Console.WriteLine("{0} {1}: {2}", point.PositionName, point.Name,
                        string.Join(", ", point.PointResults.Channels.Select(o => o.Key + " Ct " + o.Value.Values["Ct"])));
                foreach (var threshold in runInfo.RunValues["Threashold"])
                    Console.WriteLine("threshold {0}: {1}", threshold.Key, threshold.Value);

                var methodic = new MethodicProcessingSettings { Id = 1, SrcDataFolderPath = sourceFolder, IsNeedToRecalculateProcessedResults = true };
                methodic.Positions.AddRange(runInfo.Points.Select(o => o.Position));
                methodic.ChannelProcessingSettings.Add(new ChannelProcessingSettings { ChannelName = "FAM" });
                var processed = (PlateRunInfo)driver.GetProcessedRunResults(resultsPath, new[] { methodic }, false, runInfo)[1];
                Console.WriteLine("processed: {0} points, FAM threshold {1}", processed.Points.Count, processed.RunValues["Threashold"]["Green"]);
            }
            finally
            {
                driver.Dispose();
            }
        }
    }
}
