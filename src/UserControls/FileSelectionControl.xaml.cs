/*
 * Lets the user pick a log file for one slot of the main window and hands it to the MainViewModel
 * (the DataContext) for loading. Each instance takes a position number from a static counter when
 * it is created and puts it on the OpenFileInfo it passes to OpenFileCommand. The log type must be
 * known before a file opens: it comes from the command-line type, an earlier choice, or a
 * selection dialog, and each choice replaces the view model's OpenFileCommand with that type's
 * command. The same OpenFileInfo is kept and reused when the shown time period is edited, with its
 * EditMode and UseStartEndTimes flags set only around single Execute calls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using LogViewer.ViewModels;
using LogViewer.Commands;
using LogViewer.Views;
using static LogViewer.ViewModels.CoreViewModel;

namespace LogViewer.UserControls
{
    /// <summary>
    /// Interaction logic for FileSelectionControl.xaml
    /// </summary>
    public partial class FileSelectionControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Shared by all instances and only incremented in the constructor, so the first control
        /// created gets 1, the second 2 and the third 3.
        /// </summary>
        private static int _sFilePosCount;                      // To distinguish the log files this is incremented for each instance

        /// <summary>
        /// Used as FilePos on every OpenFileInfo and, in DoEditShownTimePeriod, to choose
        /// LogDataFile1, 2 or 3.
        /// </summary>
        private readonly int _filePos;                          // Each instance gets its own Pos number 1, 2, 3 
        /// <summary>
        /// Replaced on each open and reused by DoEditShownTimePeriod, so the period edits build on
        /// the file that was opened last.
        /// </summary>
        private OpenFileInfo _openFileInfo;

        public FileSelectionControl()
        {
            InitializeComponent();

            // The compound assignment increments the counter first and yields the new value, so
            // the first instance gets 1, not 0.
            _filePos = _sFilePosCount += 1;

            // Command to load a file given as cmd line arg or through Drag&Drop
            LoadCmdLineArgOrDropFileCommand = new ActionCommand(OnLoadCmdLineArgOrDropFileCommandExecuted);
        }

        // Command to open a file when given on cmd line or through Drag&Drop
        public ICommand LoadCmdLineArgOrDropFileCommand { get; private set; }

        #region Dependency Properties

        /// <summary>
        /// Registered without a default value, so the property starts at Visibility's zero value,
        /// Visible.
        /// </summary>
        public static readonly DependencyProperty TimeInfoVisibilityProperty =
            DependencyProperty.Register("TimeInfoVisibility", typeof(Visibility), typeof(FileSelectionControl), new UIPropertyMetadata());

        /// <summary>
        /// Gets or sets a Visibility property. 
        /// </summary>
        public Visibility TimeInfoVisibility
        {
            get { return (Visibility)GetValue(TimeInfoVisibilityProperty); }
            set 
            {
                SetValue(TimeInfoVisibilityProperty, value);
            }
        }


        /// <summary>
        /// No default is given, so the brush is null until a binding or caller sets it.
        /// </summary>
        public static readonly DependencyProperty DiagramColorProperty =
            DependencyProperty.Register("DiagramColor", typeof(Brush), typeof(FileSelectionControl), new UIPropertyMetadata());
        public Brush DiagramColor
        {
            get { return (Brush)GetValue(DiagramColorProperty); }
            set { SetValue(DiagramColorProperty, value); }
        }


        /// <summary>
        /// No default is given, so the value starts at DateTime.MinValue.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register("StartTime", typeof(DateTime), typeof(FileSelectionControl), new UIPropertyMetadata());
        public DateTime StartTime
        {
            get { return (DateTime)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }


        /// <summary>
        /// Also starts at DateTime.MinValue when nothing sets it.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(DateTime), typeof(FileSelectionControl), new UIPropertyMetadata());
        public DateTime Duration
        {
            get { return (DateTime)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }


        #endregion Dependency Properties


        private void BtnOpenFileOnClick(object sender, RoutedEventArgs e)
        {
            // if command line option "LogType" was given, and the log file is not yet set, set it !
            CheckLogFileTypeCmdLineArg();

            // If user hasn't selected a log file type yet, ask him by dialog window
            if (((MainViewModel)DataContext).UsedLogFileType == LogFileType.Undefined)
            {
                // Undefined is passed here because CheckLogFileTypeCmdLineArg has already applied
                // any command-line type.
                SelectLogFileType(LogFileType.Undefined);
            }
            // Checked again because the selection window can return without a known type, and then
            // nothing is opened.
            if (((MainViewModel)DataContext).UsedLogFileType == LogFileType.Undefined) return;


            // Now we should have a log type, so show a file open dialog
            string openFileTitle = string.Empty;
            string openFileFilter = string.Empty;

            // Each of the four known types sets a title and a filter; any other value leaves both
            // empty.
            switch (((MainViewModel)DataContext).UsedLogFileType)
            {
                case LogFileType.Afterburner:
                    openFileTitle = "Select Afterburner Log File";
                    openFileFilter = "Afterburner Log Files|*.hml|All Files|*.*";
                    break;
                case LogFileType.Aida:
                    openFileTitle = "Select AIDA64 Log File";
                    openFileFilter = "AIDA64 Log Files|*log.csv|All Files|*.*";
                    break;
                case LogFileType.HwInfo:
                    openFileTitle = "Select HWINFO Log File";
                    openFileFilter = "HWINFO Log Files|*.csv|All Files|*.*";
                    break;
                case LogFileType.Gpuz:
                    openFileTitle = "Select GPU-Z Log File";
                    openFileFilter = "GPU-Z Log Files|*.txt|All Files|*.*";
                    break;
            }

            var dlg = new OpenFileDialog
            {
                Title = openFileTitle, 
                Filter = openFileFilter
            };

            try
            {
                // ShowDialog returns a nullable bool; only an explicit true leads to a load.
                var result = dlg.ShowDialog();
                if (result == true)
                {
                    // Open document 
                    _openFileInfo = new OpenFileInfo { FilePos = _filePos, FileName = dlg.FileName };
                    ((MainViewModel)DataContext).OpenFileCommand.Execute(_openFileInfo);

                    // The file name is shown only after Execute returns without throwing, so a
                    // failed load keeps the previous name.
                    _fileName.Text = dlg.FileName;
                }
            }

            catch (Exception err)
            {
                // Exceptions from the dialog or the load command are shown here and not rethrown.
                MessageBox.Show(err.Message, "Error occurred !", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Open the log file given as cmd line arg or through Drag&Drop
        private void OnLoadCmdLineArgOrDropFileCommandExecuted(object parameter)
        {
            // A parameter that is null or not a string is ignored.
            string filePath = parameter as string;
            if (filePath == null) return;

            // If user hasn't selected a log type yet, ask him by dialog window
            if (((MainViewModel)DataContext).UsedLogFileType == LogFileType.Undefined)
            {
                // Unlike the button path, CheckLogFileTypeCmdLineArg is not called here; the
                // command-line type only reaches the selection window as its argument.
                SelectLogFileType(LogFileTypeCmdLineArg);
            }
            if (((MainViewModel)DataContext).UsedLogFileType == LogFileType.Undefined) return;


            // Now we have a log type, so proceed
            try
            {
                // A new OpenFileInfo is created, so any period set for the earlier file in this
                // slot is dropped.
                _openFileInfo = new OpenFileInfo { FilePos = _filePos, FileName = filePath };
                ((MainViewModel)DataContext).OpenFileCommand.Execute(_openFileInfo);

                _fileName.Text = filePath;
            }

            catch (Exception err)
            {
                MessageBox.Show(err.Message, "Error occurred !", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Select the way log data is read in 
        private void SelectLogFileType(LogFileType logFileType)
        {
            // ShowDialog blocks until the window closes, and only then is SelectedLogFileType
            // read.
            var selLogFileTypeWindow = new SelectLogFileTypeWindow(logFileType);    
            // Show as dialog so that this function waits until user selected an item in selection window
            selLogFileTypeWindow.ShowDialog();

            // Now our member should have been set in child window's OnTileSelection()
            switch (selLogFileTypeWindow.SelectedLogFileType)
            {
                // Each case sets the type together with that type's open command, built on the
                // view model, so later OpenFileCommand calls use the matching command.
                case LogFileType.Afterburner:
                    ((MainViewModel)DataContext).UsedLogFileType = LogFileType.Afterburner;
                    ((MainViewModel)DataContext).OpenFileCommand = new OpenFileAfterburnerCommand((MainViewModel)DataContext);
                    break;
                case LogFileType.Aida:
                    ((MainViewModel)DataContext).UsedLogFileType = LogFileType.Aida;
                    ((MainViewModel)DataContext).OpenFileCommand = new OpenFileAidaCommand((MainViewModel)DataContext);
                    break;
                case LogFileType.HwInfo:
                    ((MainViewModel)DataContext).UsedLogFileType = LogFileType.HwInfo;
                    ((MainViewModel)DataContext).OpenFileCommand = new OpenFileHwInfoCommand((MainViewModel)DataContext);
                    break;
                case LogFileType.Gpuz:
                    ((MainViewModel)DataContext).UsedLogFileType = LogFileType.Gpuz;
                    ((MainViewModel)DataContext).OpenFileCommand = new OpenFileGpuzCommand((MainViewModel)DataContext);
                    break;
                // Any other value leaves both UsedLogFileType and OpenFileCommand as they were.
                default:
                    break;
            }
        }

        #region EditShownTimePeriod

        // Edit the shown time period
        private void OnEditShownTimePeriod(object sender, RoutedEventArgs e)
        {
            // Errors from the reloads or from the period window are shown in a message box.
            try
            {
                DoEditShownTimePeriod();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "Error occurred !", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        private void DoEditShownTimePeriod()
        {
            // The window needs the full duration all lines and original lines
            LogDataFile logDataFileOrg = LogDataFileEmpty;
            // Positions other than 1 to 3 keep LogDataFileEmpty.
            switch (_filePos)
            {
                case 1:
                    logDataFileOrg = ((MainViewModel)DataContext).LogDataFile1;
                    break;
                case 2:
                    logDataFileOrg = ((MainViewModel)DataContext).LogDataFile2;
                    break;
                case 3:
                    logDataFileOrg = ((MainViewModel)DataContext).LogDataFile3;
                    break;
            }

            // The original lines of the loaded file travel to the reload and to the window inside
            // the shared OpenFileInfo.
            _openFileInfo.AllLogLinesOrg = logDataFileOrg.FileInfo.AllLogLinesOrg;

            // Reload file for full duration 
            if (_openFileInfo.FileDuration != _openFileInfo.SetDuration)
            {
                // When only part of the file is shown, it is reloaded for its full duration;
                // EditMode is true only during this Execute call, so later loads run normally.
                _openFileInfo.EditMode = true;
                ((MainViewModel)DataContext).OpenFileCommand.Execute(_openFileInfo);
                _openFileInfo.EditMode = false;
                // The full-duration data from the edit-mode load is read from LogDataFileEdit, not
                // from this control's slot.
                logDataFileOrg = ((MainViewModel)DataContext).LogDataFileEdit;
            }

            // The window gets the current Set values, so it opens with the period chosen last.
            var timePeriodWindow = new DefineTimePeriodWindow(DataContext, _openFileInfo, logDataFileOrg, ((MainViewModel)DataContext).LogCategories, LogCategorySelectedLast)
            { 
                TimelineColor = DiagramColor,
                // Set old values
                SetStartTime = _openFileInfo.SetStartTime,
                SetEndTime = _openFileInfo.SetEndTime,
                SetDuration = _openFileInfo.SetDuration,
                SetLastMinutes = _openFileInfo.SetLastMinutes
            };
            
            var result = timePeriodWindow.ShowDialog();

            // Only an explicit true (confirmed) applies the new period; otherwise the old Set
            // values stay.
            if (result.HasValue && result.Value)
            {
                // Use new "Set" values
                _openFileInfo.SetStartTime = timePeriodWindow.SetStartTime;
                _openFileInfo.SetEndTime = timePeriodWindow.SetEndTime;
                _openFileInfo.SetDuration = timePeriodWindow.SetDuration;
                _openFileInfo.SetLastMinutes = timePeriodWindow.SetLastMinutes;
                // UseStartEndTimes is true only for this Execute, so this reload uses the new
                // period while other loads ignore it.
                _openFileInfo.UseStartEndTimes = true;
                ((MainViewModel)DataContext).OpenFileCommand.Execute(_openFileInfo);
                _openFileInfo.UseStartEndTimes = false;
            }
        }

        #endregion EditShownTimePeriod


        // Check if logFileType given as cmd line arg and if use has not yet selected a file type
        private void CheckLogFileTypeCmdLineArg()
        {
            // Only acts when a command-line type was given and no type is chosen yet, so an
            // earlier choice is never overwritten.
            if (LogFileTypeCmdLineArg != LogFileType.Undefined && ((MainViewModel)DataContext).UsedLogFileType == LogFileType.Undefined)
            {
                ((MainViewModel)DataContext).UsedLogFileType = LogFileTypeCmdLineArg;
                switch (LogFileTypeCmdLineArg)
                {
                    case LogFileType.Afterburner:
                        ((MainViewModel)DataContext).UsedLogFileType = LogFileType.Afterburner;
                        ((MainViewModel)DataContext).OpenFileCommand = new OpenFileAfterburnerCommand((MainViewModel)DataContext);
                        break;
                    case LogFileType.Aida:
                        ((MainViewModel)DataContext).UsedLogFileType = LogFileType.Aida;
                        ((MainViewModel)DataContext).OpenFileCommand = new OpenFileAidaCommand((MainViewModel)DataContext);
                        break;
                    case LogFileType.HwInfo:
                        ((MainViewModel)DataContext).UsedLogFileType = LogFileType.HwInfo;
                        ((MainViewModel)DataContext).OpenFileCommand = new OpenFileHwInfoCommand((MainViewModel)DataContext);
                        break;
                    case LogFileType.Gpuz:
                        ((MainViewModel)DataContext).UsedLogFileType = LogFileType.Gpuz;
                        ((MainViewModel)DataContext).OpenFileCommand = new OpenFileGpuzCommand((MainViewModel)DataContext);
                        break;
                    // An Undefined or unknown command-line type leaves OpenFileCommand unchanged.
                    default:
                        break;
                }
            }
        }
    }
}
