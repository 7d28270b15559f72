/*
 * The driver's loader. It is created in an application domain rooted in the instrument program's
 * install folder, so the program's libraries resolve from its BIN folder, and it talks to the
 * program there: it opens and closes the instrument connection, reads run sets, hands runs to the
 * instrument and reads results files into experiment data. Everything it hands back across the
 * domain boundary is serializable.
 */
using System;
using System.Collections.Generic;
using BioRad.PCR.Common.Runs;
using BioRadLoader.DataExchange.AmplStructure;
using BioRadLoader.DataExchange.ExperimentData;

namespace BioRadLoader
{
    public class BioRadDriverLoader : MarshalByRefObject
    {
        private readonly Instrument instrument = new Instrument();
        private BioRadDriverMonitor monitor;

        /// <summary>The loader lives as long as its domain, not as long as a remoting lease.</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        internal void SetMonitor(BioRadDriverMonitor driverMonitor)
        {
            monitor = driverMonitor;
        }

        private void Log(string message)
        {
            if (monitor != null)
                monitor.Log(message);
        }

        /// <summary>Opens the instrument connection; a failure is thrown with the instrument's message.</summary>
        public void Start(bool isInEmulationMode)
        {
            instrument.Open(isInEmulationMode);
            Log(isInEmulationMode ? "The instrument is open in emulation mode." : "The instrument is open.");
        }

        public void Stop()
        {
            instrument.Close();
            Log("The instrument is closed.");
        }

        public RunSet ReadRunSetFile(string path)
        {
            var run = RunFiles.Load<RunDefinition>(path);
            return new RunSet { PlatesetupObj = run.PlateSetup, CycleCount = run.CycleCount };
        }

        /// <summary>Returns null when the run has started, "" when it was cancelled, and the error text otherwise.</summary>
        public string StartRun(RunSet runSet, string resultsPath)
        {
            var answer = instrument.StartRun(new RunDefinition { PlateSetup = runSet.PlatesetupObj, CycleCount = runSet.CycleCount }, resultsPath);
            Log(answer == null ? "The run has started; its results go to " + resultsPath : "The run has not started: " + answer);
            return answer;
        }

        public BioRadExperimentData ReadExperimentData(string path, Dictionary<string, BioRadCalculationSettings> settingsByFluorName,
            bool isNeedUpdateSettings, DTMPosition[] positions)
        {
            var data = ExperimentAnalysis.Analyse(RunFiles.Load<RunResults>(path), isNeedUpdateSettings ? settingsByFluorName : null, positions);
            Log("Read " + path);
            return data;
        }
    }

    /// <summary>
    /// Lives in the driver's domain and raises NeedLog there with the messages that the loader
    /// logs in its own domain.
    /// </summary>
    public class BioRadDriverMonitor : MarshalByRefObject
    {
        public event Action<string> NeedLog;

        public BioRadDriverMonitor(BioRadDriverLoader loader)
        {
            loader.SetMonitor(this);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Log(string message)
        {
            NeedLog?.Invoke(message);
        }
    }

    /// <summary>The name that the host gives the sample at a one-based plate position.</summary>
    [Serializable]
    public class DTMPosition
    {
        public string FullId { get; set; }
        public string ReagentName { get; set; }
        public int PositionNum { get; set; }
    }

    public class BioRadException : Exception
    {
        public BioRadException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}

namespace BioRadLoader.DataExchange.AmplStructure
{
    /// <summary>A run set (*.run): the plate setup and the number of cycles to run.</summary>
    [Serializable]
    public class RunSet
    {
        public BioRad.PCR.Common.PlateSetups.PlateSetup PlatesetupObj { get; set; }
        public int CycleCount { get; set; }
    }
}
