/*
 * Keeps the viewer's state in static fields, so every CoreViewModel instance reads and writes the
 * same loaded files, categories, culture and per-diagram settings. Assigning one of the three file
 * slots does four things in order: it stores the file, recomputes the longest set duration across
 * all three slots, merges the file's categories into the shared list, and marks the slot visible.
 * The merge keeps only the categories that all loaded files have in common. It raises
 * ShowMessageBox once for each category it drops. Views listen to the plain events, which the
 * Invoke methods raise, and bind through PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;


namespace LogViewer.ViewModels
{
	public class CoreViewModel : INotifyPropertyChanged
	{
		# region Properties # ################################################
		private static CultureInfo _usedCultureInfo;
		public static CultureInfo OriginalCultureInfo { get; private set; }
		public static CultureInfo UsedCultureInfo
		{
			get { return _usedCultureInfo; }
			// The first assignment records CurrentCulture as OriginalCultureInfo, and later ones
			// leave it untouched. That first assignment is the static constructor's. Setting this
			// only stores the culture; the thread's culture is not changed here.
			set
			{
				if (OriginalCultureInfo == null)
					OriginalCultureInfo = CultureInfo.CurrentCulture;
				
				_usedCultureInfo = value;
			}
		}
		/// <summary>
		/// Set once in the static constructor and copied into every time field of a new
		/// OpenFileInfo as its starting value.
		/// </summary>
		public static DateTime DateTimeReference { get; private set; }
		public string ProgramTitle
		{
			get
			{
				Version version = Assembly.GetExecutingAssembly().GetName().Version;
				return String.Format("Generic Log Viewer {0}.{1} - © 2022 Jan Muster", version.Major, version.Minor);
			}
		}
		
		private static LogFileType _usedLogFileType;
		/// <summary>
		/// The backing field is static, so all instances share the value, but PropertyChanged fires
		/// only on the instance whose setter ran.
		/// </summary>
		public LogFileType UsedLogFileType
		{
			get { return _usedLogFileType; }
			set
			{
				if (value != _usedLogFileType)
				{
					_usedLogFileType = value;
					OnPropertyChanged("UsedLogFileType");
				}
			}
		}
		
		/// <summary>
		/// Created once and never replaced, so callers always get the same empty file object.
		/// </summary>
		private static readonly LogDataFile _logDataFileEmpty;
		public static LogDataFile LogDataFileEmpty
		{
			get { return _logDataFileEmpty; }
		}
		
		private static LogDataFile _logDataFile1;
		public LogDataFile LogDataFile1
		{
			get { return _logDataFile1; }
			set
			{
				// The comparison is by reference, so assigning the same object again skips the
				// duration check, the category merge and the notification.
				if (value != _logDataFile1)
				{
					// The field must be stored first, because CheckDurationMax reads all three
					// slots through their getters. An exception from UpdateShownCategories
					// propagates after the file is stored but before the slot is shown and
					// notified.
					_logDataFile1 = value;
					CheckDurationMax();
					UpdateShownCategories(_logDataFile1.LogCategoriesToShow);
					File1IsLoaded = Visibility.Visible;
					OnPropertyChanged("LogDataFile1");
				}
			}
		}
		
		private static LogDataFile _logDataFile2;
		public LogDataFile LogDataFile2
		{
			get { return _logDataFile2; }
			set
			{
				if (value != _logDataFile2)
				{
					// Same order and reasons as for file 1.
					_logDataFile2 = value;
					CheckDurationMax();
					UpdateShownCategories(_logDataFile2.LogCategoriesToShow);
					File2IsLoaded = Visibility.Visible;
					OnPropertyChanged("LogDataFile2");
				}
			}
		}
		
		private static LogDataFile _logDataFile3;
		public LogDataFile LogDataFile3
		{
			get { return _logDataFile3; }
			set
			{
				if (value != _logDataFile3)
				{
					// Same order and reasons as for file 1.
					_logDataFile3 = value;
					CheckDurationMax();
					UpdateShownCategories(_logDataFile3.LogCategoriesToShow);
					File3IsLoaded = Visibility.Visible;
					OnPropertyChanged("LogDataFile3");
				}
			}
		}
		
		private static LogDataFile _logDataFileEdit;
		public LogDataFile LogDataFileEdit
		{
			get { return _logDataFileEdit; }
			set
			{
				if (value != _logDataFileEdit)
				{
					_logDataFileEdit = value;
					OnPropertyChanged("LogDataFileEdit");
				}
			}
		}
		
		private static DateTime _logDataDurationMax;
		public DateTime LogDataDurationMax
		{
			get { return _logDataDurationMax; }
			set
			{
				if (value != _logDataDurationMax)
				{
					_logDataDurationMax = value;
					OnPropertyChanged("LogDataDurationMax");
				}
			}
		}
		
		/// <summary>
		/// The setter compares references, so Add or Remove on the current list raises no
		/// notification. After the first file is loaded, this can be the same list object as that
		/// file's LogCategoriesToShow.
		/// </summary>
		private static List<string> _logCategories = new List<string>();
		public List<string> LogCategories
		{
			get { return _logCategories; }
			set
			{
				if (value != _logCategories)
				{
					_logCategories = value;
					OnPropertyChanged("LogCategories");
				}
			}
		}
		
		/// <summary>
		/// Only this class and derived classes can assign it.
		/// </summary>
		public static int LogCategorySelectedLast { get; protected set; }
		
		/// <summary>
		/// When true, UpdateShownCategories replaces the category list with the new file's list
		/// instead of intersecting them.
		/// </summary>
		public static bool IsOnlyOneLogFile { get; set; }
		
		public static bool IsSetupOngoing { get; set; }
		
		public static LogFileType LogFileTypeCmdLineArg { get; set; }
		
		/// <summary>
		/// Stays Collapsed until a file is assigned to slot 1.
		/// </summary>
		private static Visibility _file1IsLoaded = Visibility.Collapsed;
		public Visibility File1IsLoaded
		{
			get { return _file1IsLoaded; }
			set
			{
				if (value != _file1IsLoaded)
				{
					_file1IsLoaded = value;
					OnPropertyChanged("File1IsLoaded");
				}
			}
		}
		
		private static Visibility _file2IsLoaded = Visibility.Collapsed;
		public Visibility File2IsLoaded
		{
			get { return _file2IsLoaded; }
			set
			{
				if (value != _file2IsLoaded)
				{
					_file2IsLoaded = value;
					OnPropertyChanged("File2IsLoaded");
				}
			}
		}
		
		private static Visibility _file3IsLoaded = Visibility.Collapsed;
		public Visibility File3IsLoaded
		{
			get { return _file3IsLoaded; }
			set
			{
				if (value != _file3IsLoaded)
				{
					_file3IsLoaded = value;
					OnPropertyChanged("File3IsLoaded");
				}
			}
		}
		
		/// <summary>
		/// These arrays have thirteen slots but are indexed by diagram number 1 to 12. The Set
		/// methods never write slot 0. The getters hand out the arrays themselves, so callers can
		/// also write any slot directly.
		/// </summary>
		private static readonly ChartModeType[] _listDiagramChartModeType = new ChartModeType[13];
		public static ChartModeType[] ListDiagramChartModeTypes { get { return _listDiagramChartModeType; } }
		
		private static readonly bool[] _listDiagramIsLocked = new bool[13];
		public static bool[] ListLockedDiagrams { get { return _listDiagramIsLocked; } }
		
		private static readonly int[] _listDiagramLogCategorySelected = new int[13];
		public static int[] ListDiagramLogCategoriesSelected { get { return _listDiagramLogCategorySelected; } }
		
		private static readonly int[] _listDiagramLogCategoryChangeAll = new int[13];
		public static int[] ListDiagramChangeAllChange { get { return _listDiagramLogCategoryChangeAll; } }

		public static DateTime? TimelineMarkerTime { get; set; }
		
		public static bool TimelineMarkerIsInClickedState { get; set; }

		public static int TimelineMarkerIndexFile1 { get; set; }
		
		public static int TimelineMarkerIndexFile2 { get; set; }
		
		public static int TimelineMarkerIndexFile3 { get; set; }
		#endregion



		#region Consturctor and static Constructor # ########################
		/// <summary>
		/// DateTimeReference must be assigned before the LogDataFile instances are created. Each
		/// one builds an OpenFileInfo that copies it, and created earlier they would hold
		/// default(DateTime).
		/// </summary>
		static CoreViewModel()
		{
			// Being the first assignment, this is what sets OriginalCultureInfo.
			UsedCultureInfo = new CultureInfo("de-DE");
			DateTimeReference = new DateTime(2010, 1, 1);
			IsOnlyOneLogFile = true;
			IsSetupOngoing = false;
			LogFileTypeCmdLineArg = LogFileType.Undefined;
			_usedLogFileType = LogFileType.Undefined;

			_logDataFileEmpty = new LogDataFile();
			_logDataFile1 = new LogDataFile();
			_logDataFile2 = new LogDataFile();
			_logDataFile3 = new LogDataFile();
			_logCategories = new List<string>();
			
			_file1IsLoaded = Visibility.Collapsed;
			_file2IsLoaded = Visibility.Collapsed;
			_file3IsLoaded = Visibility.Collapsed;

			// Slot 0 is skipped and keeps ChartModeType.Undefined, the enum's zero value.
			for(int i = 1; i <= 12; i++)
			{
				_listDiagramChartModeType[i] = ChartModeType.Timeline;
			}
		}
		
		public CoreViewModel()
		{
		}
		#endregion



		#region Events # ####################################################
		public event EventHandler<ShowMessageBoxEventArgs> ShowMessageBox;
		/// <summary>
		/// With no subscriber this does nothing.
		/// </summary>
		protected void InvokeShowMessageBox(ShowMessageBoxEventArgs eventArgs)
		{
			if (ShowMessageBox != null)
				ShowMessageBox(this, eventArgs);
		}
		public class ShowMessageBoxEventArgs : EventArgs
		{
			#region Properties # ############################################
			public string Title { get; set; }
			public string Message { get; set; }
			public MessageBoxButton Button { get; set; }
			public MessageBoxImage Image { get; set; }
			#endregion
		}

		
		public event EventHandler ToggleMainHeaderShown;
		public void InvokeToggleMainHeaderShown()
		{
			if (ToggleMainHeaderShown != null)
				ToggleMainHeaderShown(this, EventArgs.Empty);
		}
		
		
		public event EventHandler<EventArgs> LogCategorySelectedDecreasing;
		public void InvokeLogCategorySelectedDecreasing(EventArgs eventArgs)
		{
			if (LogCategorySelectedDecreasing != null)
				LogCategorySelectedDecreasing(this, eventArgs);
		}
		
		
		public event EventHandler<EventArgs> LogCategorySelectedIncreasing;
		public void InvokeLogCategorySelectedIncreasing(EventArgs eventArgs)
		{
			if (LogCategorySelectedIncreasing != null)
				LogCategorySelectedIncreasing(this, eventArgs);
		}
		
		
		public event EventHandler SetupInfoSettingMain;
		public void InvokeSetupInfoSettingMain()
		{
			if (SetupInfoSettingMain != null)
				SetupInfoSettingMain(this, EventArgs.Empty);
		}


		public event EventHandler SetupInfoGettingMain;
		public void InvokeSetupInfoGettingMain()
		{
			if (SetupInfoGettingMain != null)
				SetupInfoGettingMain(this, EventArgs.Empty);
		}
		
		
		public event EventHandler SetupInfoSettingDiagram;
		public void InvokeSetupInfoSettingDiagram()
		{
			if (SetupInfoSettingDiagram != null)
				SetupInfoSettingDiagram(this, EventArgs.Empty);
		}


		public event EventHandler SetupInfoGettingDiagram;
		public void InvokeSetupInfoGettingDiagram()
		{
			if (SetupInfoGettingDiagram != null)
				SetupInfoGettingDiagram(this, EventArgs.Empty);
		}
		
		
		public event EventHandler<int> TimelineMarkerChangingTimeByKeyboard;
		/// <summary>
		/// Subscribers receive the number of values to move as the event argument.
		/// </summary>
		public void InvokeTimelineMarkerChangingTimeByKeyboard(int nrOfValuesToMove)
		{
			if (TimelineMarkerChangingTimeByKeyboard != null)
				TimelineMarkerChangingTimeByKeyboard(this, nrOfValuesToMove);
		}


		public event EventHandler TimelineMarkerChangingLogData;
		public void InvokeTimelineMarkerChangingLogData()
		{
			if (TimelineMarkerChangingLogData != null)
				TimelineMarkerChangingLogData(this, EventArgs.Empty);
		}
		#endregion



		# region Subclasses # ################################################
		/// <summary>
		/// Describes one opened file and how its time range is chosen.
		/// </summary>
		public class OpenFileInfo
		{
			#region Properties # ############################################
			/// <summary>
			/// nur FileName=null, keine Datei wurde geladen
			/// </summary>
			public string FileName { get; set; }
			public string FileNameOnly { get; set; }
			
			/// <summary>
			/// Used for defining markers
			/// </summary>
			public int FilePos { get; set; }
			
			public bool EditMode;
			public List<string> AllLogLinesOrg { get; set; }
			
			public bool ZoomMode;

			public bool UseStartEndTimes;
			public DateTime SetStartTime { get; set; }
			public DateTime SetEndTime { get; set; }
			public DateTime SetDuration { get; set; }
			public DateTime FileDuration { get; set; }
			public int SetLastMinutes { get; set; }

			public bool IsReloadButtonClick;
			#endregion


			#region Methods and Constructor # ##############################
			public bool FileIsLoaded
			{
				// Derived only from FileName, so a new OpenFileInfo reports false until a name is
				// assigned.
				get { return FileName != null; }
			}

			public OpenFileInfo()
			{
				// Reading the outer static DateTimeReference runs CoreViewModel's static
				// constructor first, if it has not run yet.
				SetStartTime = DateTimeReference;
				SetEndTime = DateTimeReference;
				SetDuration = DateTimeReference;
				FileDuration = DateTimeReference;
				SetLastMinutes = 0;
			}
			#endregion
		}
		
		
		/// <summary>
		/// One loaded log: timestamps, timeline values, per-entry statistics dictionaries and
		/// categories.
		/// </summary>
		public class LogDataFile
		{
			#region Properties # ############################################
			// General Stuf
			public int NrOfLogEntries { get; set; }
			
			// Timeline related:
			public List<DateTime> LogDataTimestamp { get; set; }
			public List<List<double>> LogDataTimeline { get; set; }
			
			// Statistic:
			public List<SortedDictionary<double, int>> LogDataStatistic { get; set; }
			
			// => Categories:
			public List<string> LogCategories { get; set; }
			public List<string> LogCategoriesToShow { get; set; }
			
			public OpenFileInfo FileInfo { get; set; }

			public bool Reloaded { get; set; }
			#endregion

			#region Methods and Constructor # ##############################
			/// <summary>
			/// All collections start empty rather than null, and FileInfo reports no file loaded.
			/// An unloaded slot therefore has zero entries and no categories.
			/// </summary>
			public LogDataFile()
			{
				LogDataTimestamp = new List<DateTime>();
				LogDataTimeline = new List<List<double>>();
				LogDataStatistic = new List<SortedDictionary<double, int>>();
				LogCategories = new List<string>();
				LogCategoriesToShow = new List<string>();
				FileInfo = new OpenFileInfo();
			}
			#endregion
		}
		
		
		// Note: only the Default value should not be "null"
		//       - missing XML-entries would overwrite those default values 
		//         with "null" and no retranslation will occur !!!
		public class UserModeStyle
		{
			#region Properties # ############################################
			public string MainFont { get; set; }
			public string MainFontColor { get; set; }
			public string MainBackgroundColor { get; set; }
			
			public string DiagramAxisAreaFontColor { get; set; }
			public string DiagramAxisAreaBackgroundColor { get; set; }
			public string DiagramGritLineColor { get; set; }
			
			public string DiagramPlotAreaBackgroundSolidColor { get; set; }
			public string DiagramPlotAreaBackgroundMultiColorTop { get; set; }
			public string DiagramPlotAreaBackgroundMultiColorBottom { get; set; }
			
			public int DiagramStrokeThicknessNormalMode { get; set; }
			public int DiagramStrokeThicknessSimpleMode { get; set; }
			#endregion
			
			#region Methods and Constructor # ##############################
			/// <summary>
			/// Stroke thickness is 2 in normal mode and 1 in simple mode.
			/// </summary>
			public UserModeStyle()
			{
				MainFont = "Segoe UI";
				MainFontColor = "Black";
				MainBackgroundColor = "White";

				DiagramAxisAreaFontColor = "Black";
				DiagramAxisAreaBackgroundColor = "White";
				DiagramGritLineColor = "Black";

				DiagramPlotAreaBackgroundSolidColor = "White";
				
				DiagramPlotAreaBackgroundMultiColorTop = "White";
				DiagramPlotAreaBackgroundMultiColorBottom = "#FFCBCBCB";
				
				DiagramStrokeThicknessNormalMode = 2;
				DiagramStrokeThicknessSimpleMode = 1;
				
				File1Color = "Red";
				File2Color = "Green";
				File3Color = "Blue";
				MarkerColor = "Violet";
				
				// Every Specified flag starts false, while DiagramSameColor starts true.
				MainFontSpecified = false;
				MainBackgroundColorSpecified = false;
				DiagramAxisAreaFontColorSpecified = false;
				DiagramAxisAreaBackgroundColorSpecified = false;
				DiagramPlotAreaBackgroundSolidColorSpecified = false;
				DiagramPlotAreaBackgroundMultiColorSpecified = false;
				DiagramSameColor = true;
			}
			#endregion

			// XML-Format-Specifier
			public bool MainFontSpecified { get; set; }
			public bool MainBackgroundColorSpecified { get; set; }
			
			public bool DiagramAxisAreaFontColorSpecified { get; set; }
			public bool DiagramAxisAreaBackgroundColorSpecified { get; set; }
			public bool DiagramPlotAreaBackgroundSolidColorSpecified { get; set; }
			public bool DiagramPlotAreaBackgroundMultiColorSpecified { get; set; }
			
			public bool DiagramSameColor { get; set; }

			public string File1Color { get; set; }
			public string File2Color { get; set; }
			public string File3Color { get; set; }
			
			public string MarkerColor { get; set; }
		}		
		
		/// <summary>
		/// Undefined is zero, so it is the value of an unassigned field.
		/// </summary>
		public enum LogFileType
		{
			Undefined = 0,
			Afterburner,
			Aida,
			HwInfo,
			Gpuz
		};
		
		public enum ChartModeType
		{
			Undefined = 0,
			Timeline,
			Statistic,
			Triple
		};
		#endregion

		#region  # ##########################################################
		/// <summary>
		/// Static and only ever grown here, so each category triggers the warning at most once
		/// until ClearAlreadyInformedDisabledCategories runs.
		/// </summary>
		private static readonly List<string> _alreadyInformedDisabledCategories = new List<string>();

		/// <summary>
		/// Merges the new file's categories into LogCategories. An empty current list adopts the
		/// new list. Identical lists change nothing. In single-file mode the list is replaced.
		/// Otherwise the list is narrowed to the categories both lists share. Example: current
		/// [A,B,C] and new [A,C,D] with several files give [A,C], and the message names B and D if
		/// neither was reported before.
		/// </summary>
		internal void UpdateShownCategories(List<string> logCategoriesNew)
		{
			if (LogCategories.Count == 0)
			{
				// This assigns the reference, not a copy.
				LogCategories = logCategoriesNew;
				return;
			}
			
			// The comparison is order-sensitive. The same categories in a different order fail
			// this check and fall through to the intersection.
			if (LogCategories.Count == logCategoriesNew.Count
			    &&
			    LogCategories.Where((t, i) => t != logCategoriesNew[i]).Any() == false)
			{
				return;
			}
			
			if (IsOnlyOneLogFile)
			{
				LogCategories = logCategoriesNew;
				return;
			}
			
			// Intersect keeps the current list's order and drops duplicates. For example, current
			// [A,A,B] and new [A,B] give [A,B].
			List<string> logCategoriesTmp = LogCategories.Intersect(logCategoriesNew).ToList();
			
			if (logCategoriesTmp.Count == 0)
			{
				// LogCategories is left unchanged when this throws, and the exception reaches the
				// file setter's caller.
				throw new Exception("Log-files have no matching categories\r\n-> try another log-file !");
			}
			
			// Both Except queries are evaluated in the loops below, before LogCategories is
			// reassigned. They therefore compare against the old list.
			IEnumerable<string> categoryMissingThis = LogCategories.Except(logCategoriesNew);
			IEnumerable<string> categoryMissingNew = logCategoriesNew.Except(LogCategories);
			List<string> needToShowInfo = new List<string>();
			foreach(string category in categoryMissingThis)
			{
				if(_alreadyInformedDisabledCategories.Contains(category) == false)
				{
					needToShowInfo.Add(category);
					_alreadyInformedDisabledCategories.Add(category);
				}
			}
			foreach(string category in categoryMissingNew)
			{
				if(_alreadyInformedDisabledCategories.Contains(category) == false)
				{
					needToShowInfo.Add(category);
					_alreadyInformedDisabledCategories.Add(category);
				}
			}
			if (needToShowInfo.Count > 0)
			{
				// Builds the message from a heading plus one line of the form " - category" for
				// each newly reported category.
				string message = needToShowInfo.Aggregate("Latest log-file doesn't contain some existing categories !\r\nFollowing categories will be disabled on all diagrams:",
				                                          (current, category) => current + string.Format("\r\n - {0}", category));
				InvokeShowMessageBox(new ShowMessageBoxEventArgs {
				                     	Title = "Categories missing !",
				                     	Message = message,
				                     	Button = MessageBoxButton.OK,
				                     	Image = MessageBoxImage.Asterisk
				                     });
			}

			// Catches a reordered but equal set. For example, current [A,B] and new [B,A]
			// intersect to [A,B], so the list and its notification stay unchanged.
			if (LogCategories.Count == logCategoriesTmp.Count
			    &&
			    LogCategories.Where((t, i) => t != logCategoriesTmp[i]).Any() == false)
			{
				return;
			}

			LogCategories = logCategoriesTmp;
		}
		
		private void CheckDurationMax()
		{
			// Takes the latest SetDuration of the three slots. Unloaded slots keep their
			// constructor value DateTimeReference, so they only decide the result when no slot
			// holds a later value.
			DateTime dateTimeMax = LogDataFile1.FileInfo.SetDuration;
			if (LogDataFile2.FileInfo.SetDuration > dateTimeMax)
				dateTimeMax = LogDataFile2.FileInfo.SetDuration;
			if (LogDataFile3.FileInfo.SetDuration > dateTimeMax)
				dateTimeMax = LogDataFile3.FileInfo.SetDuration;
			
			LogDataDurationMax = dateTimeMax;
		}		
		
		internal void ClearAlreadyInformedDisabledCategories()
		{
			// Afterwards every dropped category can trigger the warning again.
			_alreadyInformedDisabledCategories.Clear();
		}
		
		public static void SetDiagramChartModeType(int pos, ChartModeType value)
		{
			// Out-of-range positions, including 0, are ignored without error; the same guard is
			// used in the next three setters.
			if(pos < 1 || pos > 12)
				return;
			_listDiagramChartModeType[pos] = value;
		}


		public static void SetWhichDiagramIsLocked(int pos, bool value)
		{
			if(pos < 1 || pos > 12)
				return;
			_listDiagramIsLocked[pos] = value;
		}


		public static void SetDiagramLogCategorySelected(int pos, int value)
		{
			if(pos < 1 || pos > 12)
				return;
			_listDiagramLogCategorySelected[pos] = value;
		}


		public static void SetDiagramChangeAllValue(int pos, int value)
		{
			if(pos < 1 || pos > 12)
				return;
			_listDiagramLogCategoryChangeAll[pos] = value;
		}		
		#endregion


		#region INotifyPropertyChanged Members # ###########################
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Setters call this only when the value changed, so unchanged values raise nothing.
		/// </summary>
		protected void OnPropertyChanged( string propertyName )
		{
			if (PropertyChanged != null)
			    PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
		}
		#endregion
	}
}
