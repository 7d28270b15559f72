/*
 * Stand-in for the host application's driver libraries (DeviceDriverLib, CommonLib, MsiUtils):
 * the members that the driver overrides or calls, written from those callers. The host itself is
 * not rebuilt; Initialize is the host's way of starting a driver with its logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceDriverLib.RunInfos;

namespace DeviceDriverLib
{
    public interface ISimpleLogger
    {
        void Log(string message);
        void Log(Exception ex);
    }

    public interface ICalculationSettings
    {
        string SettingsString { get; set; }
    }

    public interface IAnalisysTemplateEdit
    {
        string Name { get; set; }
        string FilePath { get; set; }
        bool NeedSaveFile { get; }
        bool CanSave();
    }

    public enum E_ValueType { Numeric }
    public enum E_ValueDimension { Scalar, Array }
    public enum DeviceResultStatus { Finished, Canceled }

    public class DeviceChannel
    {
        public DeviceChannel(string name, string designation) { Name = name; Designation = designation; }
        public string Name { get; private set; }
        public string Designation { get; private set; }
    }

    public class DeviceUnit
    {
        public string Name { get; set; }
        public int Capacity { get; set; }
        public int ColumnCount { get; set; }
        public int RowCount { get; set; }
    }

    public class DeviceMeasuredValueDescription
    {
        public DeviceMeasuredValueDescription(string caption, string key, E_ValueType type, E_ValueDimension dimension, bool isVisible, bool isStored)
        {
            Caption = caption; Key = key; ValueType = type; Dimension = dimension; IsVisible = isVisible; IsStored = isStored;
        }
        public string Caption { get; private set; }
        public string Key { get; private set; }
        public E_ValueType ValueType { get; private set; }
        public E_ValueDimension Dimension { get; private set; }
        public bool IsVisible { get; private set; }
        public bool IsStored { get; private set; }
    }

    public class ChannelProcessingSettings
    {
        public string ChannelName { get; set; }
        public string CalculationSettings { get; set; }
    }

    public class MethodicProcessingSettings
    {
        public long Id { get; set; }
        public string SrcDataFolderPath { get; set; }
        public List<int> Positions { get; } = new List<int>();
        public List<ChannelProcessingSettings> ChannelProcessingSettings { get; } = new List<ChannelProcessingSettings>();
        public bool IsNeedToRecalculateProcessedResults { get; set; }
    }

    public class DriverInitializationException : Exception
    {
        public DriverInitializationException(string message, string caption) : base(message) { Caption = caption; }
        public string Caption { get; private set; }
    }

    public static class DeviceDriverHelper
    {
        /// <summary>A copy that shares no dictionary with the source point.</summary>
        public static PointInfo CopyPoint(PointInfo src)
        {
            var copy = (PointInfo)src.MemberwiseCopy();
            if (src.PointResults != null)
            {
                copy.PointResults = new PointContext();
                foreach (var channel in src.PointResults.Channels)
                    copy.PointResults.Channels.Add(channel.Key, new ChannelContext(channel.Value.Values));
            }
            return copy;
        }
    }

    public abstract class DeviceModel : IDisposable
    {
        public string Name { get; protected set; }
        public List<DeviceChannel> Channels { get; } = new List<DeviceChannel>();
        public List<DeviceMeasuredValueDescription> MeasuredValuesForPoint { get; } = new List<DeviceMeasuredValueDescription>();
        public List<DeviceMeasuredValueDescription> MeasuredValuesForRun { get; } = new List<DeviceMeasuredValueDescription>();

        public event EventHandler RunStarted;
        public event Action<RunInfo, DeviceResultStatus> RunFinished;

        /// <summary>The host starts a driver through this call.</summary>
        public void Initialize(ISimpleLogger logger)
        {
            InitializeDriver(logger);
        }

        protected abstract void InitializeDriver(ISimpleLogger logger);
        public abstract DeviceUnit[] Units { get; }
        public abstract int AvailableDeviceCount { get; }
        public abstract int MaximumRunnedDeviceTaskCount { get; }
        public abstract RunInfo CreateRunInfo(int rotorIndex);
        public abstract RunInfo CreateDebuggerRunInfo();
        public abstract void CreateSourceData(string dataFolderPath, string taskResultsFilePath);
        public abstract void FillSrcRunResults(string srcDataFolderPath, RunInfo runInfo);
        public abstract Dictionary<long, RunInfo> GetProcessedRunResults(string pathToTaskFile, IEnumerable<MethodicProcessingSettings> methodicsSettings, bool isNeedToUpdateNormalisationSettings, RunInfo srcRunInfo);
        public abstract void OpenRun(string srcDataFolderPath);
        public abstract ICalculationSettings CreateSettingsViewModel();
        public abstract IAnalisysTemplateEdit CreateAnalisysTemplateViewModel();
        public abstract void Dispose();

        protected void RaiseRunStarted()
        {
            RunStarted?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseRunFinished(RunInfo info, DeviceResultStatus status)
        {
            RunFinished?.Invoke(info, status);
        }
    }
}

namespace DeviceDriverLib.RunInfos
{
    public enum E_PointType { Main, Negative, Control }

    public class ChannelContext
    {
        public ChannelContext() { }
        internal ChannelContext(Dictionary<string, object> values) { Values = new Dictionary<string, object>(values); }
        public Dictionary<string, object> Values { get; private set; } = new Dictionary<string, object>();
    }

    public class PointContext
    {
        public Dictionary<string, ChannelContext> Channels { get; } = new Dictionary<string, ChannelContext>();
    }

    public class PointInfo
    {
        public string Name { get; set; }
        public int Position { get; set; }
        public string PositionName { get; set; }
        public int Color { get; set; }
        public E_PointType PointType { get; set; }
        public PointContext PointResults { get; set; }
        internal object MemberwiseCopy() { return MemberwiseClone(); }
    }

    public class RunInfo
    {
        public long RunId { get; set; }
        public List<PointInfo> Points { get; } = new List<PointInfo>();
        public Dictionary<string, Dictionary<string, double>> RunValues { get; } = new Dictionary<string, Dictionary<string, double>>();
    }

    public class PlateRunInfo : RunInfo
    {
        public int ColumnCount { get; set; }
        public int RowCount { get; set; }
    }
}

namespace CommonLib
{
    /// <summary>Callers construct it and drop it, so the constructor itself reports the error.</summary>
    public class UnknownException : Exception
    {
        public UnknownException(Exception inner) : base(inner.Message, inner)
        {
            Console.Error.WriteLine(inner);
        }
    }
}

namespace MsiUtils
{
    public static class MSIUtils
    {
        /// <summary>Stands in for the Windows Installer lookup: no product is installed here, so none is found.</summary>
        public static string GetProductInstallLocation(string productCode)
        {
            return null;
        }
    }
}
