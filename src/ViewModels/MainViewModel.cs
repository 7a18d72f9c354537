/*
 * Holds the main window's view state: mode flags, header and reload-button visibility, and counts
 * of diagrams and files, with each setter raising PropertyChanged only when the value changes. The
 * constructor creates the commands and then subscribes the instance to its own PropertyChanged, so
 * CheckForAdditionalWorkInCaseOfPropertyChanged derives follow-up state in one place. File count
 * and load notifications drive reload-button visibility, and log data notifications drive the
 * setup control and a timeline marker notification. The open-file command lives in a static field
 * shared by all instances, and setting NrOfFiles refreshes the static single-file flag of the base
 * class.
 */
using LogViewer.Commands;
using LogViewer.Converters;
using LogViewer.Views;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls.DataVisualization.Charting;

namespace LogViewer.ViewModels
{
    /// <summary>
    /// Basisviewmodel
    /// Von CoreViewModel abgeleitet, da es gewisse Properties als Event nach außen geben soll, die ein Filterviewmodel nicht braucht.
    /// Diese aber trotzdem im Viewmodel für die gemeinsam genutzten Daten (CommonLogData) vorhanden sind.
    /// </summary>
    public class MainViewModel : CoreViewModel
    {
        // Properties
        public List<string> SetupInfo { get; set; }

        /* Achtung! Das hier ist etwas ungewöhlich. Das Command braucht einen statischen Member, da eigentlich
         *  eine Instanz sich selbst regelt. Es muss die Datei immer in einem übergeordneten viewmodel geöffnet werden.
         *  Hier der TimelineZoomView. Die "Main" viewmodells liegen aber hier.
         *  Daher geht das Command auf eine statische Variable, die im 'open' Vorgang gesetzt wird.*/

        static ICommand _sOpenFileCommand;

        /// <summary>
        /// Reads and writes the static field, so every instance returns the same command. A change
        /// notifies only the instance whose setter ran, so bindings on other instances keep the old
        /// command until they read it again.
        /// </summary>
        public ICommand OpenFileCommand
        {
            get { return _sOpenFileCommand; }
            set
            {
                if (value != _sOpenFileCommand)
                {
                    _sOpenFileCommand = value;
                    OnPropertyChanged("OpenFileCommand");
                }
            }
        }

        public ICommand SortDiagramsCommand { get; private set; }
        public ICommand ReloadFileCommand { get; private set; }
        public ICommand ChangeLogCategoryCommand { get; private set; }
        public ICommand SaveScreenshotCommand { get; private set; }
        public ICommand SaveSetupCommand { get; private set; }
        public ICommand LoadSetupCommand { get; private set; }
        
        public ICommand ToggleSelfieModeCommand { get; private set; }
        public ICommand ToggleSimpleModeCommand { get; private set; }
        public ICommand ToggleDarkModeCommand { get; private set; }
        public ICommand ActivateUserModeCommand { get; private set; }
        public ICommand ToggleMainHeaderShownCommand { get; private set; }
        public ICommand ShowHelpWindowCommand { get; private set; }
        public ICommand TimelineMarkerChangeTimeCommand { get; private set; }

        private int _nrOfDiagrams = 1; // Initiales Dateneditor-Diagramm
        public int NrOfDiagrams
        {
            get { return _nrOfDiagrams; }
            set
            {
                if (value != _nrOfDiagrams)
                {
                    _nrOfDiagrams = value;
                    OnPropertyChanged("NrOfDiagrams");
                }
            }
        }

        private int _nrOfFiles = 1;  // initiale Datei
        public int NrOfFiles
        {
            get { return _nrOfFiles; }
            set
            {
                if (value != _nrOfFiles)
                {
                    // The field is stored before the flag is computed because CheckIfOneLogFile
                    // reads NrOfFiles, so the static flag is already current when the NrOfFiles
                    // notification reaches the handler below.
                    _nrOfFiles = value;

                    // Statisches Flag in CoreViewModel setzen, damit der Fall ohne zusätzliche Dateien effizient abgefragt werden kann
                    CoreViewModel.IsOnlyOneLogFile = CheckIfOneLogFile();

                    OnPropertyChanged("NrOfFiles");
                }
            }
        }

        private bool _isTwoColumns;
        public bool IsTwoColumns
        {
            get { return _isTwoColumns; }
            set
            {
                if (value != _isTwoColumns)
                {
                    _isTwoColumns = value;
                    OnPropertyChanged("IsTwoColumns");
                }
            }
        }

        private bool _isFileAreaShown = true;
        public bool IsFileAreaShown
        {
            get { return _isFileAreaShown; }
            set
            {
                if (value != _isFileAreaShown)
                {
                    _isFileAreaShown = value;
                    OnPropertyChanged("IsFileAreaShown");

                }
            }
        }

        private bool _isSelfieMode;
        public bool IsSelfieMode
        {
            get { return _isSelfieMode; }
            set
            {
                if (value != _isSelfieMode)
                {
                    _isSelfieMode = value;
                    OnPropertyChanged("IsSelfieMode");
                }
            }
        }

        private bool _isSimpleMode;
        public bool IsSimpleMode
        {
            get { return _isSimpleMode; }
            set
            {
                if (value != _isSimpleMode)
                {
                    _isSimpleMode = value;
                    OnPropertyChanged("IsSimpleMode");
                }
            }
        }

        /// <summary>
        /// Gates the keyboard marker command: while this is false, TimelineMarkerChangeTimeCommand
        /// returns at once.
        /// </summary>
        private bool _isMarkerMode;
        public bool IsMarkerMode
        {
            get { return _isMarkerMode; }
            set
            {
                if (value != _isMarkerMode)
                {
                    _isMarkerMode = value;
                    OnPropertyChanged("IsMarkerMode");
                }
            }
        }

        private bool _isDarkMode;
        public bool IsDarkMode
        {
            get { return _isDarkMode; }
            set
            {
                if (value != _isDarkMode)
                {
                    _isDarkMode = value;
                    OnPropertyChanged("IsDarkMode");
                }
            }
        }

        /// <summary>
        /// One-way switch: assigning false is ignored, so once true it stays true for the life of
        /// the instance. Assigning true raises a notification every time, even when it was already
        /// true.
        /// </summary>
        private bool _isUserMode;
        public bool IsUserMode
        {
            get { return _isUserMode; }
            set
            {
                if (value == true)
                {
                    if(_isUserMode == false)
                    {
                        _isUserMode = true;
                    }
                    OnPropertyChanged("IsUserMode");
                }
                    
            }
        }

        private UserModeStyle _userStyle = new UserModeStyle();
        public UserModeStyle UserStyle
        {
            get { return _userStyle; }
            set
            {
                // object.Equals treats two nulls as equal and otherwise defers to the instance
                // Equals, so assigning an equal style object raises no notification.
                if (!Equals(value, _userStyle))
                {
                    _userStyle =  value;
                    OnPropertyChanged("UserStyle");
                }
            }
        }

        private AxisLocation _timelineYAxisScaleLocation = AxisLocation.Left;
        public AxisLocation TimelineYAxisScaleLocation
        {
            get { return _timelineYAxisScaleLocation; }
            set
            {
                if (value != _timelineYAxisScaleLocation)
                {
                    _timelineYAxisScaleLocation = value;
                    OnPropertyChanged("TimelineYAxisScaleLocation");
                }
            }
        }

        private Visibility _mainHeaderIsShown = Visibility.Visible;
        public Visibility MainHeaderIsShown
        {
            get { return _mainHeaderIsShown; }
            set
            {
                if (value != _mainHeaderIsShown)
                {
                    _mainHeaderIsShown = value;
                    OnPropertyChanged("MainHeaderIsShown");
                }
            }
        }

        private Visibility _selfieHeaderIsShown = Visibility.Collapsed;
        public Visibility SelfieHeaderIsShown
        {
            get { return _selfieHeaderIsShown; }
            set
            {
                if (value != _selfieHeaderIsShown)
                {
                    _selfieHeaderIsShown = value;
                    OnPropertyChanged("SelfieHeaderIsShown");
                }
            }
        }



        /// <summary>
        /// The reload buttons for files 2 and 3 start collapsed and are changed only by the
        /// property-changed handler below.
        /// </summary>
        private Visibility _file2ReloadIsShown = Visibility.Collapsed;
        public Visibility File2ReloadIsShown
        {
            get { return _file2ReloadIsShown; }
            set
            {
                if (value != _file2ReloadIsShown)
                {
                    _file2ReloadIsShown = value;
                    OnPropertyChanged("File2ReloadIsShown");
                }
            }
        }

        private Visibility _file3ReloadIsShown = Visibility.Collapsed;
        public Visibility File3ReloadIsShown
        {
            get { return _file3ReloadIsShown; }
            set
            {
                if (value != _file3ReloadIsShown)
                {
                    _file3ReloadIsShown = value;
                    OnPropertyChanged("File3ReloadIsShown");
                }
            }
        }

        // UserSetupControl
        private Visibility _setupControlIsShown = Visibility.Collapsed;
        /// <summary>
        /// After the first log data notification, the handler only switches between Hidden and
        /// Visible. From then on the control keeps its layout space even when hidden, unlike the
        /// initial Collapsed.
        /// </summary>
        public Visibility SetupControlIsShown
        {
            get { return _setupControlIsShown; }
            set
            {
                if (value != _setupControlIsShown)
                {
                    _setupControlIsShown = value;
                    OnPropertyChanged("SetupControlIsShown");
                }
            }
        }


        /// <summary>
        /// Creates all commands first and subscribes to PropertyChanged last, so notifications
        /// raised while the constructor runs never reach the handler. Commands built with this act
        /// on this view model; the ActionCommand ones call the private handlers below.
        /// </summary>
        public MainViewModel()
        {
            // Because the backing field is static, constructing another instance clears a command
            // assigned earlier through any instance. A notification is raised only if a command
            // was stored.
            OpenFileCommand = null; // Muss gesetzt werden, da erst Instanzen benötigt werden, die erst im Konstruktor erzeugt werden (Main-Klassen.
            ReloadFileCommand = new ReloadFileCommand(this);
            SortDiagramsCommand = new SortDiagramsCommand(this);
            SaveScreenshotCommand = new SaveScreenshotCommand(this);
            SaveSetupCommand = new SaveSetupCommand(this);
            LoadSetupCommand = new LoadSetupCommand(this);
            ChangeLogCategoryCommand = new ChangeLogCategoryCommand(this);
            ActivateUserModeCommand = new ActivateUserModeCommand(this);
            ShowHelpWindowCommand = new ActionCommand(OnShowHelpWindowCommandExecuted);
            ToggleMainHeaderShownCommand = new ActionCommand(OnToggleMainHeaderShownCommandExecuted);
            ToggleSelfieModeCommand = new ActionCommand(OnToggleSelfieModeCommandExecuted);
            ToggleSimpleModeCommand = new ActionCommand(OnToggleSimpleModeCommandExecuted);
            ToggleDarkModeCommand = new ActionCommand(OnToggleDarkModeCommandExecuted);
            TimelineMarkerChangeTimeCommand = new ActionCommand(OnTimelineMarkerChangeTimeCommandExecuted);

            // PropertyChanged-Überwachung
            this.PropertyChanged += new PropertyChangedEventHandler(CheckForAdditionalWorkInCaseOfPropertyChanged);
        }

        #region Checks
        /// <summary>
        /// Wird bei jeder PropertyChanged-Meldung dieses Viewmodels aufgerufen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void CheckForAdditionalWorkInCaseOfPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the listed property names cause follow-up work. The visibility notifications
            // this handler raises itself fall through the switch without effect, so setting them
            // does not start another round.
            switch (e.PropertyName)
            {
                case "NrOfFiles":
                    // Values other than 1, 2 or 3 leave both reload visibilities unchanged.
                    // Example: going from 1 to 2 files while File2IsLoaded is Visible shows the
                    // file 2 reload button and keeps the file 3 button collapsed.
                    switch (NrOfFiles)
                    {
                        case 1:
                            File2ReloadIsShown = Visibility.Collapsed;
                            File3ReloadIsShown = Visibility.Collapsed;
                            break;
                        case 2:
                            // Copies File2IsLoaded instead of forcing the button visible, so the
                            // button mirrors that value.
                            File2ReloadIsShown = File2IsLoaded;
                            File3ReloadIsShown = Visibility.Collapsed;
                            break;

                        case 3:
                            File2ReloadIsShown = File2IsLoaded;
                            File3ReloadIsShown = File3IsLoaded;
                            break;
                    }

                    break;

                // Shows the button on any File2IsLoaded notification, regardless of NrOfFiles and
                // without reading the new value; the next NrOfFiles change recomputes it from
                // File2IsLoaded.
                case "File2IsLoaded":
                    File2ReloadIsShown = Visibility.Visible;
                    break;

                case "File3IsLoaded":
                    File3ReloadIsShown = Visibility.Visible;
                    break;

                case "LogDataFile1":
                case "LogDataFile2":
                case "LogDataFile3":
                    // All three log data objects must be non-null here. The control is hidden only
                    // if all three files have zero entries; for example, 0, 12 and 0 entries make
                    // it visible.
                    if (LogDataFile1.NrOfLogEntries == 0 &&
                        LogDataFile2.NrOfLogEntries == 0 &&
                        LogDataFile3.NrOfLogEntries == 0)
                    {
                        SetupControlIsShown = Visibility.Hidden;
                    }
                    else
                    {
                        SetupControlIsShown = Visibility.Visible;
                    }
                    // Runs after the visibility update for each of the three log data
                    // notifications, whether or not the visibility changed.
                    InvokeTimelineMarkerChangingLogData();
                    break;
            }
        }
        #endregion

        #region Command Execute Part
        private void OnShowHelpWindowCommandExecuted(object obj)
        {
            // ShowDialog blocks this command until the help window is closed, so the window is
            // modal.
            HelpWindow helpWindow = new HelpWindow();
            helpWindow.ShowDialog();
        }

        private void OnToggleMainHeaderShownCommandExecuted(object obj)
        {
            InvokeToggleMainHeaderShown();
        }

        private void OnToggleSelfieModeCommandExecuted(object obj)
        {
            IsSelfieMode = !IsSelfieMode;

            if (IsSelfieMode)
            {                
                // The header changes only when it is in the opposite state, so a Hidden header is
                // left untouched in both directions. Example: entering selfie mode with a Visible
                // header collapses it, and leaving selfie mode makes it Visible again.
                if (MainHeaderIsShown == Visibility.Visible)
                    // Fullscreen
                    MainHeaderIsShown = Visibility.Collapsed;
            }
            else
            {
                if (MainHeaderIsShown == Visibility.Collapsed)
                    MainHeaderIsShown = Visibility.Visible;
            }

        }

        private void OnToggleSimpleModeCommandExecuted(object obj)
        {
            IsSimpleMode = !IsSimpleMode;
        }

        private void OnToggleDarkModeCommandExecuted(object obj)
        {
            // Because IsUserMode cannot be reset to false, dark mode stays at its current value
            // once user mode is active.
            if (IsUserMode)
                return;

            IsDarkMode = !IsDarkMode;
        }

        private void OnTimelineMarkerChangeTimeCommandExecuted(object parameter)
        {
            // Requires both the instance flag and the static clicked-state flag; if either is
            // false, the command ends.
            if  (!IsMarkerMode || !CoreViewModel.TimelineMarkerIsInClickedState)
                // Reaktion nur im Markerbetrieb und bei angeklicktem Timeline-Marker.
                return;

            try
            {
                // The parameter is converted through its string form, so the string "-3" or a
                // boxed integer 5 yields a count of -3 or 5. A null parameter, text that is not a
                // whole number, or a value beyond the int range throws. The empty catch then ends
                // the command silently, as it also does for an exception from the marker
                // notification.
                int nrOfValuesToMove = Convert.ToInt32(parameter.ToString());

                InvokeTimelineMarkerChangingTimeByKeyboard(nrOfValuesToMove); 
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// Prüft, ob nur eine Logdatei vorhanden ist.
        /// </summary>
        /// <returns>True bei einer Datei.</returns>
        bool CheckIfOneLogFile()
        {
            // Requires a count of 1 and no categories in files 2 and 3; for example, NrOfFiles of
            // 1 while file 2 still holds categories gives false. LogDataFile2 and LogDataFile3 are
            // read only after the count check passes, and must then be non-null.
            bool ret = false;

            if ( NrOfFiles ==1 &&
                 LogDataFile2.LogCategories.Count == 0 &&
                 LogDataFile3.LogCategories.Count == 0)
            {
                ret = true;
            }

            return ret;
        }
    }
}
