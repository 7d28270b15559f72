/*
 * Connects the analysis application to an external real-time PCR program. It locates that
 * program's installation, loads a loader assembly into a separate application domain rooted in the
 * installation folder, and talks to the program through that loader. To start a run, it rewrites
 * the first experiment of a run set as a quantification experiment with a fresh plate layout. To
 * get results, it reads the run's results file, which is copied into each source-data folder as
 * results.opd. FillResults is the shared path that turns the loader's experiment data into
 * per-well Ct values, fluorescence arrays and per-channel thresholds on a PlateRunInfo. The loader
 * is created during initialization or lazily on first use, and its domain is unloaded on Dispose.
 */
using System;
using System.Collections.Generic;
using BioRadLoader.DataExchange.AmplStructure;
using ControlLibrary.Popups.MessageBox;
using DeviceDriverLib;
using DeviceDriverLib.RunInfos;
using MsiUtils;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using ControlLibrary.Popups;
using BioRadLoader;
using CommonLib;
using System.Windows;
using System.Windows.Threading;
using System.Linq;
using System.Windows.Controls;

namespace BioRadIQ5
{
	public class BioRadIQ5Lower : DeviceModel
	{
        #region Declarations

        /// <summary>
        /// Product code passed to the installer lookup that InitializeDriver tries first.
        /// </summary>
        private const string bioRadProductCode = "{BCD4A059-C381-4548-B4F1-564F21A64415}";
        /// <summary>
        /// Fallback folders that InitializeDriver checks when the installer lookup returns nothing.
        /// The x86 folder is tried before this one, and this one is also the initial value of
        /// bioRadPath.
        /// </summary>
        private const string bioRadX32DefaultPath = @"C:\Program Files\Bio-Rad\iQ5";
        private const string bioRadX64DefaultPath = @"C:\Program Files (x86)\Bio-Rad\iQ5";

        protected ISimpleLogger m_Log;
        /// <summary>
        /// Separate application domain hosting the loader; LoadDriver creates it and UnloadDriver
        /// unloads it.
        /// </summary>
        private AppDomain driverDomain;
        protected BioRadDriverLoader driverLoader;
        protected BioRadDriverMonitor driverMonitor;
        /// <summary>
        /// Static, so each instance's constructor replaces the array that every instance returns
        /// through Units.
        /// </summary>
        private static DeviceUnit[] units;
        /// <summary>
        /// Static, so only one edit session can run across all driver instances. OpenRunForEdit
        /// refuses a second call while this is set and clears it when the program exits.
        /// </summary>
        private static Process dataEditProcess;

        /// <summary>
        /// Loads the driver on first use, so FillResults can read result files even when
        /// InitializeDriver has not run. StartRun uses the field directly and needs the loader to
        /// be loaded already.
        /// </summary>
        private BioRadDriverLoader DriverLoader
        {
            get
            {
                if (driverLoader == null)
                    LoadDriver();
                return driverLoader;
            }
        }

        protected string BioRadPath
        {
            get { return bioRadPath; }
        }

        /// <summary>
        /// Starts as true. LoadDriver passes it to the loader's Start, and the IsInEmulationMode
        /// setter restarts a loaded loader when the value changes.
        /// </summary>
        protected bool m_IsInEmulationMode = true;
        private string bioRadPath = bioRadX32DefaultPath;

		public BioRadIQ5Lower()
		{
			driverMonitor = null;
			Name = "Bio-Rad iQ5";			
			// FillResults matches the fluor name in the result data against each channel's Name
			// and keys thresholds and point results by Designation, so a fluor not listed here is
			// skipped.
			Channels.Add(new DeviceChannel("FAM", "Green"));
			Channels.Add(new DeviceChannel("HEX", "Yellow"));
			Channels.Add(new DeviceChannel("ROX", "Orange"));
			Channels.Add(new DeviceChannel("Cy5", "Red"));
			// The value keys "Ct" and "FluorescenceValues" here, and "Threashold" below, are the
			// same strings FillResults writes into the results, so they must be changed together.
			MeasuredValuesForPoint.Add(new DeviceMeasuredValueDescription(
				"Ct", "Ct", E_ValueType.Numeric, E_ValueDimension.Scalar, true, true));
            MeasuredValuesForPoint.Add(new DeviceMeasuredValueDescription(
                "Набор замеров флуоресценции", "FluorescenceValues", E_ValueType.Numeric, E_ValueDimension.Array, true, true));
			
            MeasuredValuesForRun.Add(new DeviceMeasuredValueDescription(
                "Порог", "Threashold", E_ValueType.Numeric, E_ValueDimension.Scalar, false, true));
			
			// Sized by the number of enum members and indexed by them, so adding a plate type
			// needs a new enum member and a matching DeviceUnit here.
			units = new DeviceUnit[Enum.GetNames(typeof(BioRadIQ5Unit)).Length];
			units[(int)BioRadIQ5Unit.WellPlate96] = new DeviceUnit(){Name="96-Well Plate", Capacity = 96, ColumnCount = 12, RowCount = 8};
		}		

        public override DeviceUnit[] Units
        {
            get
            {
                return units;
            }
        }

        protected override void InitializeDriver(ISimpleLogger logger)
        {
            // Resolution order is the installer location, then the x86 default folder, then the
            // other default folder, then the saved setting. The last resort is a prompt for the
            // executable, whose folder is saved for next time; a cancelled prompt leaves the path
            // empty and ends in DriverInitializationException.
            bioRadPath = MSIUtils.GetProductInstallLocation(bioRadProductCode);
            if (string.IsNullOrEmpty(bioRadPath))
            {
                if (Directory.Exists(bioRadX64DefaultPath))
                {
                    bioRadPath = bioRadX64DefaultPath;
                }
                else
                    if (Directory.Exists(bioRadX32DefaultPath))
                    {
                        bioRadPath = bioRadX32DefaultPath;
                    }
                    else
                    {
                        bioRadPath = BioRadIQ5.Properties.Settings.Default.BioRadPath;
                    }
                if (string.IsNullOrEmpty(bioRadPath))
                {
                    MessageDialog.ShowError(Properties.Resources.BioRadChoosePathMessage, Properties.Resources.BioRadStartError);
                   
                    OpenFileDialog ofd = new OpenFileDialog()
                    {
                        Filter = "iQ5.exe|iQ5.exe",
                        Multiselect = false,
                        Title = Properties.Resources.BioRadChoosePathCaption
                    };
                    if (ofd.ShowDialog().Value)
                    {
                        bioRadPath = System.IO.Path.GetDirectoryName(ofd.FileName);
                        BioRadIQ5.Properties.Settings.Default.BioRadPath = bioRadPath;
                        BioRadIQ5.Properties.Settings.Default.Save();
                    }
                }

                if (string.IsNullOrEmpty(bioRadPath))
                    throw new DriverInitializationException(Properties.Resources.BioRadNotFoundErrorMessage,
                        Properties.Resources.BioRadStartError);
            }
            // Must be set before LoadDriver so the new monitor's NeedLog event is hooked to this
            // logger.
            m_Log = logger;

            LoadDriver();            
        }

		public override int AvailableDeviceCount { get { return 1; } }
		public override int MaximumRunnedDeviceTaskCount { get { return 1; } } // по сути не ограничено, но лучше 1-цу
		
		/// <summary>
		/// Each source-data folder holds its copy of the run under this fixed file name;
		/// CreateSourceData, GetProcessedRunResults and OpenRun all rely on it.
		/// </summary>
		protected string GetSourceDataResultsFilePath(string sourceDataFolderPath)
		{
			return System.IO.Path.Combine(sourceDataFolderPath, "results.opd");
		}

		/// <summary>
		/// Only index 0 is filled in units, so any other index throws.
		/// </summary>
		public override RunInfo CreateRunInfo(int rotorIndex)
		{
			var runInfo = new PlateRunInfo();
			runInfo.ColumnCount = this.Units[rotorIndex].ColumnCount;
			runInfo.RowCount = this.Units[rotorIndex].RowCount;
			return runInfo;
		}

		public override void CreateSourceData(string dataFolderPath, string taskResultsFilePath)
		{
			string srcPath = GetSourceDataResultsFilePath(dataFolderPath);
			// Overwrites any earlier results.opd in the folder.
			File.Copy(taskResultsFilePath, srcPath, true);
		}

		public override void FillSrcRunResults(string srcDataFolderPath, RunInfo runInfo)
		{
			FillResults(GetSourceDataResultsFilePath(srcDataFolderPath), (PlateRunInfo)runInfo, false, null);
		}

		/// <summary>
		/// Produces one processed run per methodic setting, keyed by its Id, and skips settings
		/// whose source folder is missing. If the folder has no results file yet, the task file is
		/// copied in. The source run is copied, keeping only points whose position is in the
		/// setting's Positions, and each point gets an empty channel context for every configured
		/// channel known to this device. FillResults then reads the file with those per-channel
		/// calculation settings, recalculating when normalisation must be updated or the setting
		/// asks for it.
		/// </summary>
		public override Dictionary<long, RunInfo> GetProcessedRunResults(string pathToTaskFile, IEnumerable<MethodicProcessingSettings> methodicsSettings, bool isNeedToUpdateNormalisationSettings, RunInfo asrcRunInfo)
        {
            var results = new Dictionary<long, RunInfo>();
            var srcRunInfo = (PlateRunInfo)asrcRunInfo;
            foreach (var methodicSettings in methodicsSettings)
            {
                if (string.IsNullOrEmpty(methodicSettings.SrcDataFolderPath) || !Directory.Exists(methodicSettings.SrcDataFolderPath))
                    continue;

                var resultsFilePath = GetSourceDataResultsFilePath(methodicSettings.SrcDataFolderPath);
                if (!File.Exists(resultsFilePath))
                    File.Copy(pathToTaskFile, resultsFilePath, true);

                var calculationSettings = new Dictionary<string, BioRadCalculationSettings>();
                // Keyed by channel name, so two channel settings with the same name make Add
                // throw.
                foreach (var channelSettings in methodicSettings.ChannelProcessingSettings)
                    calculationSettings.Add(channelSettings.ChannelName, new BioRadCalculationSettings(channelSettings.CalculationSettings));

                var runInfo = new PlateRunInfo()
                {
                    RunId = srcRunInfo.RunId,
                    ColumnCount = srcRunInfo.ColumnCount,
                    RowCount = srcRunInfo.RowCount
                };

                foreach (var srcPoint in srcRunInfo.Points)
                {
                    if (!methodicSettings.Positions.Contains(srcPoint.Position))
                        continue;
                    var pointCopy = DeviceDriverHelper.CopyPoint(srcPoint);
                    foreach (var channelSettings in methodicSettings.ChannelProcessingSettings)
                    {
                        // Channels named in the settings but unknown to the device are left out of
                        // the point.
                        var channel = Channels.FirstOrDefault(o => o.Name == channelSettings.ChannelName);
                        if (channel != null && !pointCopy.PointResults.Channels.ContainsKey(channel.Designation))
                            pointCopy.PointResults.Channels.Add(channel.Designation, new ChannelContext());
                    }
                    runInfo.Points.Add(pointCopy);
                }

                FillResults(resultsFilePath, runInfo, isNeedToUpdateNormalisationSettings || methodicSettings.IsNeedToRecalculateProcessedResults, calculationSettings);
                results.Add(methodicSettings.Id, runInfo);
            }
            return results;
        }

		public override void Dispose()
		{
			// Stops the loader only if it was created. The domain is then unloaded, and any unload
			// failure is swallowed.
			if (driverLoader != null)
                driverLoader.Stop();
			UnloadDriver();
		}

		public override ICalculationSettings CreateSettingsViewModel()
		{
			return new CalculationSettings.vmSettings();
		}

		public override IAnalisysTemplateEdit CreateAnalisysTemplateViewModel()
		{
			return new AnalisysTemplate.vmBioRadAnalisysTemplate();
		}

		/// <summary>
		/// Reads the analysis template as a run set, replaces its plate layout through
		/// FillPlateSetup and asks the loader to start. The loader replies with a string: null
		/// means started, empty means cancelled and raises RunFinished as Canceled, and any other
		/// text is shown as an error. Failures before the loader call only return false, while a
		/// failure inside it also reports the run as cancelled.
		/// </summary>
		public bool StartRun(RunInfo info, int unitIndex, int totalPositionCount, string analisysTemplatePath, string pathToResults)
		{
			try
			{
				var plateInfo = info as PlateRunInfo;
				if (plateInfo == null) return false;
				var runSet = driverLoader.ReadRunSetFile(analisysTemplatePath);
				if (runSet == null) return false;				
				if (FillPlateSetup(plateInfo, runSet.PlatesetupObj)==false) return false;

				try
				{
					var text = driverLoader.StartRun(runSet, pathToResults);
					if(text == null)
					{
						RaiseRunStarted();
						return true;
					}
					else
					{
                        if (text == "")
						{
							RaiseRunFinished(plateInfo, DeviceResultStatus.Canceled);
							return false;
						}
						else
						{
                            // The progress dialog is hidden before the error dialog is shown.
                            if (ProgressBarDialog.IsShown)
                                ProgressBarDialog.Hide();
							MessageDialog.ShowError(text);
							return false;
						}
					}
				}
				catch (Exception ex)
				{
					new CommonLib.UnknownException(ex);
					RaiseRunFinished(plateInfo, DeviceResultStatus.Canceled);
					return false;
				}

			}
			catch (Exception ex)
			{
				new CommonLib.UnknownException(ex);
				return false;
			}
		}
		
		public void UpdateSavedData(RunInfo newInfo, string srcDataFolderPath)
		{
			//нет в интерфейсе. Да и об изменениях нельзя узнать этого драйвера
		}

		protected virtual void OnRunOpened()
		{	
		}

		/// <summary>
		/// Blocks until the external program exits and does nothing with OpenRunForEdit's change
		/// flag. Nothing happens when the folder has no results file.
		/// </summary>
		public override void OpenRun(string srcDataFolderPath)
		{
			//пытаемся открыть - делаем, как в данном случае мы считаем, т.е. запускаем iQ5 и ждем его выхода
			var pathToFileInDataFolder = GetSourceDataResultsFilePath(srcDataFolderPath);
			if (File.Exists(pathToFileInDataFolder))
				OpenRunForEdit(pathToFileInDataFolder);			
		}

		public override RunInfo CreateDebuggerRunInfo()
		{			
			return CreateRunInfo((int)BioRadIQ5Unit.WellPlate96);
		}

		/// <summary>
		/// Builds points from the result data when the run info has none. Each plate index becomes
		/// one point at position index+1, taking the first sample seen for it across all fluors.
		/// For example, plate index 13 on a 12-column plate gives row 13/12 = 1, letter 1+65 = 'B',
		/// and column 13%12+1 = 2, so position 14 is named "B2". The three unknown sample types map
		/// to Main and negative controls to Negative; every other type, including Standard and
		/// Empty, maps to Control.
		/// </summary>
		private static void GenerateDebuggerRunInfo(BioRadLoader.DataExchange.ExperimentData.BioRadExperimentData data, PlateRunInfo info)
		{
			var points = new Dictionary<int, PointInfo>();						
			foreach (var experimentForFluor in data.Fluors)			
				foreach (var sample in experimentForFluor.Samples)				
				{
					int index = sample.PlateIndex+1;
					if(!points.ContainsKey(index))
					{
						var rowName = (char)((sample.PlateIndex / info.ColumnCount) + 65);
						var colName = ((sample.PlateIndex % info.ColumnCount) + 1).ToString();
						PointInfo pointInfo = new PointInfo()
						{
							Name = sample.SampleId,
							Position = index,
							Color = sample.Color,							
							PositionName = string.Format("{0}{1}", rowName, colName)
						};
						points.Add(index, pointInfo);
						switch (sample.SampleType)
						{
							case BioRad.PCR.Common.PlateSetups.PlateSetupConventions.SampleType.Unknown:
							case BioRad.PCR.Common.PlateSetups.PlateSetupConventions.SampleType.UnknownStandard:
							case BioRad.PCR.Common.PlateSetups.PlateSetupConventions.SampleType.StandardUnknown:
								pointInfo.PointType = E_PointType.Main;
								break;
							case BioRad.PCR.Common.PlateSetups.PlateSetupConventions.SampleType.NegativeControl:
								pointInfo.PointType = E_PointType.Negative;
								break;
							case BioRad.PCR.Common.PlateSetups.PlateSetupConventions.SampleType.Standard:
							case BioRad.PCR.Common.PlateSetups.PlateSetupConventions.SampleType.StandardNegativeControl:
							case BioRad.PCR.Common.PlateSetups.PlateSetupConventions.SampleType.Control:
							case BioRad.PCR.Common.PlateSetups.PlateSetupConventions.SampleType.Empty:						
								pointInfo.PointType = E_PointType.Control;
								break;
							default:
								pointInfo.PointType = E_PointType.Control;
								break;
						}
						info.Points.Add(pointInfo);
					}
				}						
		}

        /// <summary>
        /// Starts the external program with the file as its quoted argument, waits for it to exit,
        /// and returns true when the file's last-write time hashes differently afterwards. Returns
        /// false without starting anything if another edit session is open. The finally block frees
        /// the static slot even when the start fails.
        /// </summary>
        public bool OpenRunForEdit(string filePath)
        {
			if (dataEditProcess != null) return false;
			try
			{
				var pathToFile = System.IO.Path.Combine(BioRadPath, "iQ5.exe");
				var hashLastWriteTime = File.GetLastWriteTime(filePath).GetHashCode();
				dataEditProcess = new Process()
				{
					StartInfo =
					{
						FileName = pathToFile,
						UseShellExecute = false,
						WorkingDirectory = BioRadPath,
						Arguments = string.Format("\"{0}\"", filePath)
					}
				};

				dataEditProcess.Start();
				// Hook for subclasses, called after the process starts and before the blocking
				// wait.
				OnRunOpened();
				dataEditProcess.WaitForExit();
				bool fileHasBeenChanged = hashLastWriteTime != File.GetLastWriteTime(filePath).GetHashCode();
				return fileHasBeenChanged;
			}
			finally
			{
				dataEditProcess = null;
			}
        }		

		/// <summary>
		/// Copies the loader assembly into the installation's BIN folder and the loader's
		/// App.config into the installation root. It then creates a domain whose base is the
		/// installation folder, with BIN as the private probe path, so the loader resolves its
		/// dependencies from there. The loader is created in that domain and started with the
		/// current emulation flag. Any failure becomes DriverInitializationException: the message
		/// "USER NOT FOUND" maps to its own resource text, and other errors are logged first if a
		/// logger is set.
		/// </summary>
		protected virtual void LoadDriver()
		{
			Assembly loaderAssembly = Assembly.GetAssembly(typeof(BioRadDriverLoader));
			File.Copy(loaderAssembly.Location, Path.Combine(BioRadPath, @"BIN\BioRadLoader.dll"), true);
			File.Copy(Path.Combine(Path.GetDirectoryName(loaderAssembly.Location), "App.config"),
									Path.Combine(BioRadPath, "App.config"), true);

			// The evidence is copied from the current domain, so the new domain gets the same
			// security evidence.
			var evidence = new System.Security.Policy.Evidence(AppDomain.CurrentDomain.Evidence);
			var setup = AppDomain.CurrentDomain.SetupInformation;

			setup.ApplicationBase = BioRadPath;
			setup.ApplicationName = "iQ5";
			setup.ConfigurationFile = Path.Combine(BioRadPath, "App.config");
			setup.PrivateBinPath = "BIN";
			driverDomain = AppDomain.CreateDomain("BioRadiQ5", evidence, setup);

            Type type = typeof(BioRadDriverLoader);
			try
			{
				driverLoader = 
					driverDomain.CreateInstanceAndUnwrap(type.Assembly.FullName,
													type.Namespace + "." + type.Name) as BioRadDriverLoader;
				driverMonitor = new BioRadDriverMonitor(driverLoader);
				if (m_Log!=null)
					driverMonitor.NeedLog += m_Log.Log;
				if (driverLoader == null)
				{
					throw new Exception("DriverLoader not created.");
				}
				driverLoader.Start(m_IsInEmulationMode);
			}
			catch (Exception ex)
			{
				// The domain of a loader that failed is unloaded, and the next use loads anew.
				UnloadDriver();
				driverLoader = null;
                if (ex.Message == "USER NOT FOUND")
                {
                    throw new DriverInitializationException(Properties.Resources.BioRadUserNotFoundErrorMessage,
						Properties.Resources.BioRadStartError);
                }
				if (m_Log!=null) 
					m_Log.Log(ex);
                throw new DriverInitializationException(ex.Message, Properties.Resources.BioRadStartError);
			}
		}

		private void UnloadDriver()
		{
			try
			{
				if (driverDomain != null)
					AppDomain.Unload(driverDomain);
			}
			catch (Exception){}
		}
		#endregion

        public Orientation DefaultDeviceTaskOrientation { get; set; }
        
        /// <summary>
        /// A new value restarts an already loaded loader in that mode; before loading, the value is
        /// only stored for the next LoadDriver.
        /// </summary>
        public bool IsInEmulationMode
        {
            get { return m_IsInEmulationMode; }
            set
            {
                if (m_IsInEmulationMode == value)
                    return;
                m_IsInEmulationMode = value;
                if (driverLoader != null)
                {
                    driverLoader.Stop();
                    driverLoader.Start(m_IsInEmulationMode);
                }
            }
        }

        /// <summary>
        /// Adds the well to every experiment of the setup, with one sample per fluor of each
        /// experiment, typed Unknown and named after the position number. The position is passed as
        /// both index arguments of CreateWell.
        /// </summary>
        protected BioRad.PCR.Common.PlateSetups.Well CreateWell(BioRad.PCR.Common.PlateSetups.PlateSetup plateSetup, int position)
        {
            var well = plateSetup.CreateWell(position, position);
            foreach (var exp in plateSetup.Experiments)
            {
                foreach (var fluor in exp.Fluors)
                {
                    var sample = plateSetup.CreateWellSample(1, fluor, well.OldWellIndex, well.PlateIndex, BioRad.PCR.Common.PlateSetups.PlateSetupConventions.SampleType.Unknown);

                    sample.SampleId = position.ToString();
                    well.AddWellSample(sample);
                }
                exp.AddWell(well);
            }
            return well;
        }

        /// <summary>
        /// Returns false when the run set has no experiment. Otherwise the first experiment loses
        /// all its wells, becomes a quantification experiment named after the run id, and gets
        /// fresh wells through CreateWell for every index of the plate geometry. Only RunId is
        /// taken from the run info, not its points.
        /// </summary>
        private bool FillPlateSetup(PlateRunInfo info, BioRad.PCR.Common.PlateSetups.PlateSetup plateSetup)
        {
			if (plateSetup.Experiments.Length == 0) return false;

            var exp = plateSetup.Experiments[0];
            var wells = exp.Wells.ToArray();
            exp.RemoveWells(wells);
			
			exp.ExperimentType = BioRad.PCR.Common.PlateSetups.PlateSetupConventions.ExperimentTypes.Quantification;
            exp.Number = 1;
            exp.Name = info.RunId.ToString();


            for (int i = 0; i < plateSetup.Geometry.WellCount; i++)
            {
                CreateWell(plateSetup, i);
            }
            
            return true;
        }

        private void FillResults(string pathToFile, PlateRunInfo info, bool isNeedUpdateSettings, Dictionary<string, BioRadCalculationSettings> settings)
		{
			try
			{
                // Main points send their name as FullId and all other points as ReagentName, each
                // tagged with its position.
                var pathDTMs = info.Points.Select(o => new BioRadLoader.DTMPosition() { 
                    FullId = o.PointType == E_PointType.Main ? o.Name : null,
                    ReagentName = o.PointType == E_PointType.Main ? null : o.Name, 
                    PositionNum = o.Position }).ToArray();
				BioRadLoader.DataExchange.ExperimentData.BioRadExperimentData data;
				// A read failure shows the error on the UI thread through the dispatcher, then
				// throws BioRadException, which this method's outer catch receives.
				try
				{
					data = DriverLoader.ReadExperimentData(pathToFile, settings, isNeedUpdateSettings, pathDTMs);
				}
				catch (Exception ex)
				{
					Application.Current.Dispatcher.Invoke(
						new Func<string, MessageDialogResult>(MessageDialog.ShowError), 
						DispatcherPriority.Normal,
						Properties.Resources.BadResultFileError);
					throw new BioRadException(Properties.Resources.BadResultFileError, ex);
				}

				// An empty run info gets its points from the data itself before any values are
				// filled in.
				if (info.Points.Count == 0)
					GenerateDebuggerRunInfo(data, info);

				if (data != null)
				{
					var posToPointMap = new Dictionary<int, PointInfo>();
					info.ColumnCount = data.ColumnCount;
					info.RowCount = data.RowCount;					
                    // Thresholds are rebuilt from scratch; a channel reported more than once keeps
                    // the last threshold read.
                    info.RunValues.Clear();
					PointInfo point;
					var valuesForChannels = new Dictionary<string, double>();
					info.RunValues.Add("Threashold", valuesForChannels);
					foreach (var fluorData in data.Fluors)
					{
						var channel = Channels.Find(o => o.Name == fluorData.FluorName);
						if (channel==null) continue;
						var channelId = channel.Designation;
						if (valuesForChannels.ContainsKey(channelId))
						{
							valuesForChannels[channelId] = fluorData.Threashold;
						}
						else 
						{
							valuesForChannels.Add(channelId, fluorData.Threashold);
						}

						foreach (var sample in fluorData.Samples)
						{
                            // The map caches the point found for each plate index, so later fluors
                            // skip the linear search. Positions are one-based and plate indices
                            // zero-based, and samples with no matching point are ignored.
                            if (posToPointMap.ContainsKey(sample.PlateIndex))
								point = posToPointMap[sample.PlateIndex];
							else
							{
								int position = sample.PlateIndex + 1;
								point = info.Points.Find(o => o.Position == position);
								if (point != null)
								{
									posToPointMap.Add(sample.PlateIndex, point);
								}
							}
							if (point != null)
							{
								// The sample id from the file overwrites the point's name.
								point.Name = sample.SampleId;
                                if (point.PointResults == null)
                                    point.PointResults = new PointContext();
                                ChannelContext channelContext;
                                if (point.PointResults.Channels.ContainsKey(channelId))
                                    channelContext = point.PointResults.Channels[channelId];
                                else
                                {
                                    channelContext = new ChannelContext();
                                    point.PointResults.Channels.Add(channelId, channelContext);
                                }

                                // Ct is rounded to two decimals, so 23.4567 becomes 23.46.
                                // Existing values are replaced, so repeated reads do not fail on
                                // duplicate keys.
                                if (channelContext.Values.ContainsKey("Ct"))
								    channelContext.Values["Ct"] = Math.Round(sample.Ct, 2);
								else
                                    channelContext.Values.Add("Ct", Math.Round(sample.Ct, 2));

                                if (channelContext.Values.ContainsKey("FluorescenceValues"))
                                    channelContext.Values["FluorescenceValues"] = sample.FluorValues;
                                else
                                    channelContext.Values.Add("FluorescenceValues", sample.FluorValues);
                            }
                        }						
                    }
                    // Every point ends with a PointResults object, even when the file had no
                    // sample for it.
                    foreach (var pointInfo in info.Points)
                    {
                        if (pointInfo.PointResults == null)
                        {
                            pointInfo.PointResults = new PointContext();
                        }
                    }
				}
			}
			catch (Exception ex)
			{
				new UnknownException(ex);
			}
		}

		#region Файлы платформы и используемые в коде методы

		public void OpenPlateSetupFile(string pathToFile)
		{
			try
			{
				BioRadHelpers.BioRadFilePersistUtility.ReadPlateSetupFile(pathToFile);				
			}
			catch (Exception ex)
			{
				new UnknownException(ex);
			}
		}

		/// <summary>
		/// Decrypts the source file into a stream and copies it to the destination in 2 KB blocks.
		/// FileMode.Create replaces any existing destination file, and errors are passed to
		/// UnknownException rather than thrown.
		/// </summary>
		public static void ExtractBioRadFile(string srcPath, string dstPath)
		{
			try
			{
				using (Stream stream = BioRad.Common.Utilities.FileCryptor.GetInstance.DecryptFileContentsToStream(srcPath))
				{
					using (FileStream streamOut = new FileStream(dstPath, FileMode.Create))
					{
						int readCount;
						var buffer = new byte[2048];//2 Кб
						// The loop ends after the read that returns zero bytes; the write for that
						// read copies nothing.
						do
						{
							readCount = stream.Read(buffer, 0, buffer.Length);
							streamOut.Write(buffer, 0, readCount);
						} while (readCount > 0);
					}
				}
			}
			catch (Exception ex)
			{
				new UnknownException(ex);
			}
		}
		#endregion

        /// <summary>
        /// Each member's value is its slot in the units array.
        /// </summary>
        protected enum BioRadIQ5Unit
        {
            WellPlate96 = 0,
        }
	}
}
