/*
 * Code-behind for the main log viewer window. It arranges up to six rows of diagrams in one or two
 * columns, shows one to three file slots, and passes events between the controls, the twelve
 * diagram view models and the window's DataContext. The DataContext is cast to both CoreViewModel
 * and MainViewModel, so it must be both. The constructor merges arguments from an optional startup
 * file beside the assembly with App.CmdLineArgs, takes out type keywords, moves setup and style
 * files to the end and loads the lot; dropped files go through the same LoadFiles path. While
 * CoreViewModel.IsSetupOngoing is set, view model property changes are copied back into the layout
 * controls. Setup text is built from and split back into per-diagram sections headed by 'Row r -
 * Column c' lines, and the static timeline marker time is sent to all twelve diagrams.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using LogViewer.ViewModels;
using Microsoft.Win32;

namespace LogViewer.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Zero-size GridLength, used as a row height or column width to shrink a hidden diagram,
    /// splitter or column to nothing.
    /// </summary>
    private static readonly GridLength _sHideElement = new(0);
    /// <summary>
    /// Row height or column width of a visible splitter. GridLength(5) is five device-independent
    /// pixels, not a star share.
    /// </summary>
    private static readonly GridLength _sShowSplitter = new(5);

    /// <summary>
    /// Extension of the optional startup argument file. The constructor builds that file's path
    /// from the assembly location.
    /// </summary>
    private static readonly string _cmdLineArgStartupFileExtension = ".cla";
    /// <summary>
    /// Arguments and dropped files ending in this extension, compared in lower case, are treated as
    /// setup files and loaded after the log files.
    /// </summary>
    private static readonly string _setupFileExtension = ".cfg";
    /// <summary>
    /// Arguments and dropped files with this extension are style files. Loading one switches the
    /// view model into user mode and ends LoadFiles.
    /// </summary>
    private static readonly string _styleFileExtension = ".sty";

    /// <summary>
    /// Wires the window to its view models and loads startup files. The steps run in this order
    /// because later ones read state set by earlier ones.
    /// </summary>
    public MainWindow()
    {
        // Must run first, because every named control used below is created here.
        InitializeComponent();

        // Lets MainWindow_OnDrop receive files dragged onto the window.
        AllowDrop = true;
        // Applies the style keyed by the Window type explicitly; FindResource throws if no such
        // resource exists.
        Style = (Style)FindResource(typeof(Window));

        // Initial layout: one diagram row, one column, one file slot and the file area shown.
        // Setting IsChecked raises the controls' Checked events only when the value actually
        // changes.
        _nrOfDiagrams1.IsChecked = true;
        _twoColumns.IsChecked = false;
        _nrOfFiles1.IsChecked = true;
        _showFileArea.IsChecked = true;
        // Called directly because setting IsChecked to a value it already has raises no Unchecked
        // event, and the second column has to start collapsed either way.
        TwoColumns_OnUnchecked(null, null);

        ((CoreViewModel)DataContext).ShowMessageBox += OnShowMessageBox;

        ((CoreViewModel)DataContext).PropertyChanged += CheckForAdditionalWorkInCaseOfPropertyChanged;

        ((CoreViewModel)DataContext).ToggleMainHeaderShown += OnToggleMainHeaderShown;

        ((CoreViewModel)DataContext).SetupInfoGettingMain += OnSetupInfoGetting;
        ((CoreViewModel)DataContext).SetupInfoSettingMain += OnSetupInfoSetting;

        ((CoreViewModel)DataContext).TimelineMarkerChangingTimeByKeyboard += OnTimelineMarkerChangingTimeByKeyboard;
        ((CoreViewModel)DataContext).TimelineMarkerChangingLogData += OnTimelineMarkerChangingLogData;

        // Set here, before LoadFiles below, so that the diagrams follow files opened by the constructor.
        _diagram1.ParentViewModel = (MainViewModel)DataContext;
        _diagram2.ParentViewModel = (MainViewModel)DataContext;
        _diagram3.ParentViewModel = (MainViewModel)DataContext;
        _diagram4.ParentViewModel = (MainViewModel)DataContext;
        _diagram5.ParentViewModel = (MainViewModel)DataContext;
        _diagram6.ParentViewModel = (MainViewModel)DataContext;

        // Diagrams 21 to 26 form the second column, rows 1 to 6. They get ControlPosition 7 to 12
        // below, after the first column's 1 to 6, and every diagram reports marker changes to
        // OnTimelineMarkerTimeChanged.
        _diagram21.ParentViewModel = (MainViewModel)DataContext;
        _diagram22.ParentViewModel = (MainViewModel)DataContext;
        _diagram23.ParentViewModel = (MainViewModel)DataContext;
        _diagram24.ParentViewModel = (MainViewModel)DataContext;
        _diagram25.ParentViewModel = (MainViewModel)DataContext;
        _diagram26.ParentViewModel = (MainViewModel)DataContext;

        ((DiagramViewModel)_diagram1.DataContext).ControlPosition = 1;
        ((DiagramViewModel)_diagram2.DataContext).ControlPosition = 2;
        ((DiagramViewModel)_diagram3.DataContext).ControlPosition = 3;
        ((DiagramViewModel)_diagram4.DataContext).ControlPosition = 4;
        ((DiagramViewModel)_diagram5.DataContext).ControlPosition = 5;
        ((DiagramViewModel)_diagram6.DataContext).ControlPosition = 6;

        ((DiagramViewModel)_diagram21.DataContext).ControlPosition = 7;
        ((DiagramViewModel)_diagram22.DataContext).ControlPosition = 8;
        ((DiagramViewModel)_diagram23.DataContext).ControlPosition = 9;
        ((DiagramViewModel)_diagram24.DataContext).ControlPosition = 10;
        ((DiagramViewModel)_diagram25.DataContext).ControlPosition = 11;
        ((DiagramViewModel)_diagram26.DataContext).ControlPosition = 12;

        ((DiagramViewModel)_diagram1.DataContext).TimelineMarkerTimeChanged += OnTimelineMarkerTimeChanged;
        ((DiagramViewModel)_diagram2.DataContext).TimelineMarkerTimeChanged += OnTimelineMarkerTimeChanged;
        ((DiagramViewModel)_diagram3.DataContext).TimelineMarkerTimeChanged += OnTimelineMarkerTimeChanged;
        ((DiagramViewModel)_diagram4.DataContext).TimelineMarkerTimeChanged += OnTimelineMarkerTimeChanged;
        ((DiagramViewModel)_diagram5.DataContext).TimelineMarkerTimeChanged += OnTimelineMarkerTimeChanged;
        ((DiagramViewModel)_diagram6.DataContext).TimelineMarkerTimeChanged += OnTimelineMarkerTimeChanged;

        ((DiagramViewModel)_diagram21.DataContext).TimelineMarkerTimeChanged += OnTimelineMarkerTimeChanged;
        ((DiagramViewModel)_diagram22.DataContext).TimelineMarkerTimeChanged += OnTimelineMarkerTimeChanged;
        ((DiagramViewModel)_diagram23.DataContext).TimelineMarkerTimeChanged += OnTimelineMarkerTimeChanged;
        ((DiagramViewModel)_diagram24.DataContext).TimelineMarkerTimeChanged += OnTimelineMarkerTimeChanged;
        ((DiagramViewModel)_diagram25.DataContext).TimelineMarkerTimeChanged += OnTimelineMarkerTimeChanged;
        ((DiagramViewModel)_diagram26.DataContext).TimelineMarkerTimeChanged += OnTimelineMarkerTimeChanged;

        // The startup file sits beside the assembly, with the last four characters of the path
        // replaced; for example LogViewer.dll becomes LogViewer.cla. This assumes a three-letter
        // extension.
        string clsaFile = Assembly.GetExecutingAssembly().Location;
        clsaFile = clsaFile.Substring(0, clsaFile.Length - 4) + _cmdLineArgStartupFileExtension;

        // Without this file, App.CmdLineArgs is used unchanged.
        if (File.Exists(clsaFile))
        {
            // Arguments from the file come first and real command line arguments after them. For
            // example, file lines a.log and b.cfg plus the argument c.log give a.log, b.cfg,
            // c.log; the sort below then moves b.cfg behind c.log.
            List<string> allCmdLineArgs = [];

            List<string> cmdLineArgsClsaFile = GetCmdLineArgsFromFile(clsaFile);
            foreach (string arg in cmdLineArgsClsaFile)
            {
                allCmdLineArgs.Add(arg);
            }

            foreach (string arg in App.CmdLineArgs)
            {
                allCmdLineArgs.Add(arg);
            }

            // Replaces the static list, so every later reader of App.CmdLineArgs sees the merged
            // arguments.
            App.CmdLineArgs = allCmdLineArgs;
        }

        if (App.CmdLineArgs.Count > 0)
        {
            // Keywords are consumed here. The second count check is needed because a list made
            // only of keywords ends up empty, and LoadFiles is then not called.
            App.CmdLineArgs = CheckForLogFileTypeDefinitionAndSortCmdLineArgs(App.CmdLineArgs);
            if (App.CmdLineArgs.Count > 0)
            {
                // Runs inside the constructor, before the window is shown. Errors from loading are
                // reported in a message box, not thrown.
                LoadFiles(App.CmdLineArgs);
            }
        }
    }

    /// <summary>
    /// Reads the startup argument file, one argument per non-blank line. Text from the first '/'
    /// onwards is dropped, so 'data.log / note' yields 'data.log' and a line starting with '/'
    /// yields nothing. After trimming, one pair of surrounding double quotes and then one pair of
    /// single quotes is removed.
    /// </summary>
    private List<string> GetCmdLineArgsFromFile(string fileName)
    {
        List<string> linesOfFile = [];
        List<string> cmdLineArgs;

        try
        {
            using StreamReader reader = File.OpenText(fileName);
            // All lines are read before any parsing, and the using declaration closes the reader
            // when the try block ends.
            while (! reader.EndOfStream)
            {
                linesOfFile.Add(reader.ReadLine());
            }
        }
        catch (Exception ex)
        {
            // A read failure is shown to the user and gives an empty list, so the constructor
            // carries on with the real command line arguments alone.
            MessageBox.Show(ex.Message, "Error occurred !", MessageBoxButton.OK, MessageBoxImage.Error);
            return [];
        }

        cmdLineArgs = [];
        foreach (string line in linesOfFile)
        {
            // Blank and whitespace-only lines are skipped.
            if (!string.IsNullOrEmpty(line.Trim()))
            {
                string[] values = line.Split(['/']);
                if (values.Length >= 1)
                {
                    // Trimmed again after the split, so '  data.log  / note' gives 'data.log'.
                    string arg = values[0].Trim();
                    if (!string.IsNullOrEmpty(arg))
                    {
                        // Quotes are stripped after trimming, so a quoted value keeps any spaces
                        // just inside its quotes.
                        if (arg.StartsWith("\"") && arg.EndsWith("\""))
                        {
                            arg = arg.Substring(1, arg.Length - 2);
                        }

                        // Checked after the double quotes, so a value wrapped in both kinds,
                        // double outside and single inside, loses both pairs.
                        if (arg.StartsWith("'") && arg.EndsWith("'"))
                        {
                            arg = arg.Substring(1, arg.Length - 2);
                        }

                        cmdLineArgs.Add(arg);
                    }
                }
            }
        }

        return cmdLineArgs;
    }

    /// <summary>
    /// Splits the merged arguments into log type keywords, setup files, style files and everything
    /// else. Keywords are matched case-insensitively after trimming, set
    /// CoreViewModel.LogFileTypeCmdLineArg and are not passed on; if several appear, the last one
    /// wins. Only the last setup file and the last style file are kept, and they are appended after
    /// all other arguments, setup before style. Example: b.sty, a.log, x.cfg, c.log becomes a.log,
    /// c.log, x.cfg, b.sty.
    /// </summary>
    private List<string> CheckForLogFileTypeDefinitionAndSortCmdLineArgs(List<string> cmdLineArgs)
    {
        List<string> sortedCmdLineArgs = [];

        string setupFile = null;
        string styleFile = null;

        foreach (string cmdLineArg in cmdLineArgs)
        {
            string arg = cmdLineArg.Trim();
            // ToUpper makes the keyword match case-insensitive. The continue statements skip the
            // rest of the loop body, so a keyword never reaches the extension checks below.
            switch (arg.ToUpper())
            {
                case "AFTERBURNER":
                {
                    CoreViewModel.LogFileTypeCmdLineArg = CoreViewModel.LogFileType.Afterburner;
                    continue;
                }
                case "AIDA64":
                {
                    CoreViewModel.LogFileTypeCmdLineArg = CoreViewModel.LogFileType.Aida;
                    continue;
                }
                case "HWINFO":
                {
                    CoreViewModel.LogFileTypeCmdLineArg = CoreViewModel.LogFileType.HwInfo;
                    continue;
                }
                case "GPU-Z":
                {
                    CoreViewModel.LogFileTypeCmdLineArg = CoreViewModel.LogFileType.Gpuz;
                    continue;
                }
            }

            // The extension checks use the lower-cased argument, so DATA.CFG counts as a setup
            // file. A later setup or style file replaces an earlier one.
            if (arg.ToLower().EndsWith(_setupFileExtension))
            {
                setupFile = arg;
            }
            else if (arg.ToLower().EndsWith(_styleFileExtension))
            {
                styleFile = arg;
            }
            else
            {
                // Anything else is passed on as a log file path without any check that the file
                // exists.
                sortedCmdLineArgs.Add(arg);
            }
        }

        // Setup and style files go last because LoadFiles handles its entries in list order, so
        // log files are loaded before them.
        if (setupFile != null)
        {
            sortedCmdLineArgs.Add(setupFile);
        }

        if (styleFile != null)
        {
            sortedCmdLineArgs.Add(styleFile);
        }

        return sortedCmdLineArgs;
    }

    /// <summary>
    /// Loads log, setup and style files in that order, whether they come from the command line or a
    /// drop. The list is rebuilt as: every file that is neither setup nor style, then the first
    /// setup file, then the first style file. Where a log file goes depends on SetupControlIsShown:
    /// when it is collapsed, each log file goes into slot 1 with one file selected; otherwise it
    /// goes into slot 2 or 3. Exceptions from any step are caught and shown in a message box.
    /// </summary>
    private void LoadFiles(List<string> files)
    {
        List<string> filesList = [];

        foreach (string file in files)
        {
            if (!file.ToLower().EndsWith(_setupFileExtension) && !file.ToLower().EndsWith(_styleFileExtension))
            {
                filesList.Add(file);
            }
        }

        // Only the first setup file in the input is used; break ends the search.
        foreach (string file in files)
        {
            if (file.ToLower().EndsWith(_setupFileExtension))
            {
                filesList.Add(file);
                break;
            }
        }

        // Records that a style file will follow, so a setup file in the loop below does not end
        // the method before the style is applied.
        bool loadStyle = false;
        foreach (string file in files)
        {
            if (file.ToLower().EndsWith(_styleFileExtension))
            {
                filesList.Add(file);
                loadStyle = true;
                break;
            }
        }

        try
        {
            foreach (string file in filesList)
            {
                bool isSetupFile = file.ToLower().EndsWith(_setupFileExtension);

                // A style file is always last in the list, so after it nothing remains to load and
                // the method returns. Dark mode is turned off and its control collapsed before the
                // view model switches to user mode with this file.
                if (file.ToLower().EndsWith(_styleFileExtension))
                {
                    _darkMode.Visibility = Visibility.Collapsed;
                    ((MainViewModel)DataContext).IsDarkMode = false;
                    ((MainViewModel)DataContext).ActivateUserModeCommand.Execute(file);
                    return;
                }

                // With the setup control collapsed, only slot 1 is used, and each further log file
                // replaces the previous one there.
                if (((MainViewModel)DataContext).SetupControlIsShown == Visibility.Collapsed)
                {
                    // Setup files are not loaded in this state. The return also skips a style file
                    // queued behind the setup file.
                    if (isSetupFile)
                        return;

                    // The control is checked and its handler is also called directly, so the
                    // one-file layout is applied even if the control was already checked and
                    // raises no event.
                    _nrOfFiles1.IsChecked = true;
                    NrOfFiles1_OnChecked(null, null);
                    _file1._fileSelectionControl.LoadCmdLineArgOrDropFileCommand.Execute(file);
                }
                else
                {
                    // A setup file is loaded through the view model. With no style file behind it
                    // the method ends; otherwise the loop continues to reach the style file.
                    if (isSetupFile)
                    {
                        ((MainViewModel)DataContext).LoadSetupCommand.Execute(file);
                        if (!loadStyle)
                            return;

                        continue;
                    }

                    // Slot 2 is filled first, then slot 3. A log file that finds both slots
                    // already holding categories is not loaded, and slot 1 is never filled on this
                    // path.
                    if (((MainViewModel)DataContext).LogDataFile2.LogCategories.Count == 0)
                    {
                        // Switches to two file slots (three in the branch below) before loading,
                        // so the target slot is visible.
                        _nrOfFiles2.IsChecked = true;
                        NrOfFiles2_OnChecked(null, null);
                        _file2._fileSelectionControl.LoadCmdLineArgOrDropFileCommand.Execute(file);
                    }
                    else if (((MainViewModel)DataContext).LogDataFile3.LogCategories.Count == 0)
                    {
                        _nrOfFiles3.IsChecked = true;
                        NrOfFiles3_OnChecked(null, null);
                        _file3._fileSelectionControl.LoadCmdLineArgOrDropFileCommand.Execute(file);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Error occurred !", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Shows only diagram row 1: rows 2 to 6 and their splitters are collapsed and their grid rows
    /// set to zero height. Row 1 of either column is never changed, so it stays visible.
    /// Second-column rows are changed only when _twoColumns is checked; otherwise
    /// TwoColumns_OnUnchecked has already collapsed them.
    /// </summary>
    private void HandleNrOfDiagrams1()
    {
        _diagram2.Visibility   = Visibility.Collapsed;
        _diagram3.Visibility   = Visibility.Collapsed;
        _diagram4.Visibility   = Visibility.Collapsed;
        _diagram5.Visibility   = Visibility.Collapsed;
        _diagram6.Visibility   = Visibility.Collapsed;

        _splitter2.Visibility  = Visibility.Collapsed;
        _splitter3.Visibility  = Visibility.Collapsed;
        _splitter4.Visibility  = Visibility.Collapsed;
        _splitter5.Visibility  = Visibility.Collapsed;
        _splitter6.Visibility  = Visibility.Collapsed;

        _diagram2RowDef.Height = _sHideElement;
        _diagram3RowDef.Height = _sHideElement;
        _diagram4RowDef.Height = _sHideElement;
        _diagram5RowDef.Height = _sHideElement;
        _diagram6RowDef.Height = _sHideElement;

        _splitter2RowDef.Height = _sHideElement;
        _splitter3RowDef.Height = _sHideElement;
        _splitter4RowDef.Height = _sHideElement;
        _splitter5RowDef.Height = _sHideElement;
        _splitter6RowDef.Height = _sHideElement;

        if (_twoColumns.IsChecked == true)
        {
            _diagram22.Visibility   = Visibility.Collapsed;
            _diagram23.Visibility   = Visibility.Collapsed;
            _diagram24.Visibility   = Visibility.Collapsed;
            _diagram25.Visibility   = Visibility.Collapsed;
            _diagram26.Visibility   = Visibility.Collapsed;

            _splitter22.Visibility  = Visibility.Collapsed;
            _splitter23.Visibility  = Visibility.Collapsed;
            _splitter24.Visibility  = Visibility.Collapsed;
            _splitter25.Visibility  = Visibility.Collapsed;
            _splitter26.Visibility  = Visibility.Collapsed;

            _diagram22RowDef.Height = _sHideElement;
            _diagram23RowDef.Height = _sHideElement;
            _diagram24RowDef.Height = _sHideElement;
            _diagram25RowDef.Height = _sHideElement;
            _diagram26RowDef.Height = _sHideElement;

            _splitter22RowDef.Height = _sHideElement;
            _splitter23RowDef.Height = _sHideElement;
            _splitter24RowDef.Height = _sHideElement;
            _splitter25RowDef.Height = _sHideElement;
            _splitter26RowDef.Height = _sHideElement;
        }
    }

    /// <summary>
    /// Shows rows 1 and 2, each visible row below row 1 with its splitter set to five pixels.
    /// Visible rows copy the height of row 1 in the same column, and the remaining rows fold to
    /// zero. HandleNrOfDiagrams3 to 6 follow the same pattern with more rows.
    /// </summary>
    private void HandleNrOfDiagrams2()
    {
        _diagram2.Visibility   = Visibility.Visible;
        _diagram3.Visibility   = Visibility.Collapsed;
        _diagram4.Visibility   = Visibility.Collapsed;
        _diagram5.Visibility   = Visibility.Collapsed;
        _diagram6.Visibility   = Visibility.Collapsed;

        _splitter2.Visibility  = Visibility.Visible;
        _splitter3.Visibility  = Visibility.Collapsed;
        _splitter4.Visibility  = Visibility.Collapsed;
        _splitter5.Visibility  = Visibility.Collapsed;
        _splitter6.Visibility  = Visibility.Collapsed;

        // Copying the GridLength keeps its unit: a pixel height gives equal fixed rows, and a star
        // height such as 1* gives each visible row an equal share.
        _diagram2RowDef.Height = _diagram1RowDef.Height;
        _diagram3RowDef.Height = _sHideElement;
        _diagram4RowDef.Height = _sHideElement;
        _diagram5RowDef.Height = _sHideElement;
        _diagram6RowDef.Height = _sHideElement;

        _splitter2RowDef.Height = _sShowSplitter;
        _splitter3RowDef.Height = _sHideElement;
        _splitter4RowDef.Height = _sHideElement;
        _splitter5RowDef.Height = _sHideElement;
        _splitter6RowDef.Height = _sHideElement;

        // Second-column rows mirror the first column but take their height from _diagram21RowDef.
        if (_twoColumns.IsChecked == true)
        {
            _diagram22.Visibility   = Visibility.Visible;
            _diagram23.Visibility   = Visibility.Collapsed;
            _diagram24.Visibility   = Visibility.Collapsed;
            _diagram25.Visibility   = Visibility.Collapsed;
            _diagram26.Visibility   = Visibility.Collapsed;

            _splitter22.Visibility  = Visibility.Visible;
            _splitter23.Visibility  = Visibility.Collapsed;
            _splitter24.Visibility  = Visibility.Collapsed;
            _splitter25.Visibility  = Visibility.Collapsed;
            _splitter26.Visibility  = Visibility.Collapsed;

            _diagram22RowDef.Height = _diagram21RowDef.Height;
            _diagram23RowDef.Height = _sHideElement;
            _diagram24RowDef.Height = _sHideElement;
            _diagram25RowDef.Height = _sHideElement;
            _diagram26RowDef.Height = _sHideElement;

            _splitter22RowDef.Height = _sShowSplitter;
            _splitter23RowDef.Height = _sHideElement;
            _splitter24RowDef.Height = _sHideElement;
            _splitter25RowDef.Height = _sHideElement;
            _splitter26RowDef.Height = _sHideElement;
        }
    }

    /// <summary>
    /// Shows rows 1 to 3 at row 1's height with splitters 2 and 3 visible; rows 4 to 6 and their
    /// splitters fold to zero.
    /// </summary>
    private void HandleNrOfDiagrams3()
    {
        _diagram2.Visibility   = Visibility.Visible;
        _diagram3.Visibility   = Visibility.Visible;
        _diagram4.Visibility   = Visibility.Collapsed;
        _diagram5.Visibility   = Visibility.Collapsed;
        _diagram6.Visibility   = Visibility.Collapsed;

        _splitter2.Visibility  = Visibility.Visible;
        _splitter3.Visibility  = Visibility.Visible;
        _splitter4.Visibility  = Visibility.Collapsed;
        _splitter5.Visibility  = Visibility.Collapsed;
        _splitter6.Visibility  = Visibility.Collapsed;

        _diagram2RowDef.Height = _diagram1RowDef.Height;
        _diagram3RowDef.Height = _diagram1RowDef.Height;
        _diagram4RowDef.Height = _sHideElement;
        _diagram5RowDef.Height = _sHideElement;
        _diagram6RowDef.Height = _sHideElement;

        _splitter2RowDef.Height = _sShowSplitter;
        _splitter3RowDef.Height = _sShowSplitter;
        _splitter4RowDef.Height = _sHideElement;
        _splitter5RowDef.Height = _sHideElement;
        _splitter6RowDef.Height = _sHideElement;

        if (_twoColumns.IsChecked == true)
        {
            _diagram22.Visibility   = Visibility.Visible;
            _diagram23.Visibility   = Visibility.Visible;
            _diagram24.Visibility   = Visibility.Collapsed;
            _diagram25.Visibility   = Visibility.Collapsed;
            _diagram26.Visibility   = Visibility.Collapsed;

            _splitter22.Visibility  = Visibility.Visible;
            _splitter23.Visibility  = Visibility.Visible;
            _splitter24.Visibility  = Visibility.Collapsed;
            _splitter25.Visibility  = Visibility.Collapsed;
            _splitter26.Visibility  = Visibility.Collapsed;

            _diagram22RowDef.Height = _diagram21RowDef.Height;
            _diagram23RowDef.Height = _diagram21RowDef.Height;
            _diagram24RowDef.Height = _sHideElement;
            _diagram25RowDef.Height = _sHideElement;
            _diagram26RowDef.Height = _sHideElement;

            _splitter22RowDef.Height = _sShowSplitter;
            _splitter23RowDef.Height = _sShowSplitter;
            _splitter24RowDef.Height = _sHideElement;
            _splitter25RowDef.Height = _sHideElement;
            _splitter26RowDef.Height = _sHideElement;
        }
    }

    /// <summary>
    /// Shows rows 1 to 4; rows 5 and 6 and their splitters fold to zero height.
    /// </summary>
    private void HandleNrOfDiagrams4()
    {
        _diagram2.Visibility   = Visibility.Visible;
        _diagram3.Visibility   = Visibility.Visible;
        _diagram4.Visibility   = Visibility.Visible;
        _diagram5.Visibility   = Visibility.Collapsed;
        _diagram6.Visibility   = Visibility.Collapsed;

        _splitter2.Visibility  = Visibility.Visible;
        _splitter3.Visibility  = Visibility.Visible;
        _splitter4.Visibility  = Visibility.Visible;
        _splitter5.Visibility  = Visibility.Collapsed;
        _splitter6.Visibility  = Visibility.Collapsed;

        _diagram2RowDef.Height = _diagram1RowDef.Height;
        _diagram3RowDef.Height = _diagram1RowDef.Height;
        _diagram4RowDef.Height = _diagram1RowDef.Height;
        _diagram5RowDef.Height = _sHideElement;
        _diagram6RowDef.Height = _sHideElement;

        _splitter2RowDef.Height = _sShowSplitter;
        _splitter3RowDef.Height = _sShowSplitter;
        _splitter4RowDef.Height = _sShowSplitter;
        _splitter5RowDef.Height = _sHideElement;
        _splitter6RowDef.Height = _sHideElement;

        if (_twoColumns.IsChecked == true)
        {
            _diagram22.Visibility   = Visibility.Visible;
            _diagram23.Visibility   = Visibility.Visible;
            _diagram24.Visibility   = Visibility.Visible;
            _diagram25.Visibility   = Visibility.Collapsed;
            _diagram26.Visibility   = Visibility.Collapsed;

            _splitter22.Visibility  = Visibility.Visible;
            _splitter23.Visibility  = Visibility.Visible;
            _splitter24.Visibility  = Visibility.Visible;
            _splitter25.Visibility  = Visibility.Collapsed;
            _splitter26.Visibility  = Visibility.Collapsed;

            _diagram22RowDef.Height = _diagram21RowDef.Height;
            _diagram23RowDef.Height = _diagram21RowDef.Height;
            _diagram24RowDef.Height = _diagram21RowDef.Height;
            _diagram25RowDef.Height = _sHideElement;
            _diagram26RowDef.Height = _sHideElement;

            _splitter22RowDef.Height = _sShowSplitter;
            _splitter23RowDef.Height = _sShowSplitter;
            _splitter24RowDef.Height = _sShowSplitter;
            _splitter25RowDef.Height = _sHideElement;
            _splitter26RowDef.Height = _sHideElement;
        }
    }

    /// <summary>
    /// Shows rows 1 to 5; only row 6 and splitter 6 are folded.
    /// </summary>
    private void HandleNrOfDiagrams5()
    {
        _diagram2.Visibility   = Visibility.Visible;
        _diagram3.Visibility   = Visibility.Visible;
        _diagram4.Visibility   = Visibility.Visible;
        _diagram5.Visibility   = Visibility.Visible;
        _diagram6.Visibility   = Visibility.Collapsed;

        _splitter2.Visibility  = Visibility.Visible;
        _splitter3.Visibility  = Visibility.Visible;
        _splitter4.Visibility  = Visibility.Visible;
        _splitter5.Visibility  = Visibility.Visible;
        _splitter6.Visibility  = Visibility.Collapsed;

        _diagram2RowDef.Height = _diagram1RowDef.Height;
        _diagram3RowDef.Height = _diagram1RowDef.Height;
        _diagram4RowDef.Height = _diagram1RowDef.Height;
        _diagram5RowDef.Height = _diagram1RowDef.Height;
        _diagram6RowDef.Height = _sHideElement;

        _splitter2RowDef.Height = _sShowSplitter;
        _splitter3RowDef.Height = _sShowSplitter;
        _splitter4RowDef.Height = _sShowSplitter;
        _splitter5RowDef.Height = _sShowSplitter;
        _splitter6RowDef.Height = _sHideElement;

        if (_twoColumns.IsChecked == true)
        {
            _diagram22.Visibility   = Visibility.Visible;
            _diagram23.Visibility   = Visibility.Visible;
            _diagram24.Visibility   = Visibility.Visible;
            _diagram25.Visibility   = Visibility.Visible;
            _diagram26.Visibility   = Visibility.Collapsed;

            _splitter22.Visibility  = Visibility.Visible;
            _splitter23.Visibility  = Visibility.Visible;
            _splitter24.Visibility  = Visibility.Visible;
            _splitter25.Visibility  = Visibility.Visible;
            _splitter26.Visibility  = Visibility.Collapsed;

            _diagram22RowDef.Height = _diagram21RowDef.Height;
            _diagram23RowDef.Height = _diagram21RowDef.Height;
            _diagram24RowDef.Height = _diagram21RowDef.Height;
            _diagram25RowDef.Height = _diagram21RowDef.Height;
            _diagram26RowDef.Height = _sHideElement;

            _splitter22RowDef.Height = _sShowSplitter;
            _splitter23RowDef.Height = _sShowSplitter;
            _splitter24RowDef.Height = _sShowSplitter;
            _splitter25RowDef.Height = _sShowSplitter;
            _splitter26RowDef.Height = _sHideElement;
        }
    }

    /// <summary>
    /// Shows all six rows and all splitters; no row is set to zero height.
    /// </summary>
    private void HandleNrOfDiagrams6()
    {
        _diagram2.Visibility   = Visibility.Visible;
        _diagram3.Visibility   = Visibility.Visible;
        _diagram4.Visibility   = Visibility.Visible;
        _diagram5.Visibility   = Visibility.Visible;
        _diagram6.Visibility   = Visibility.Visible;

        _splitter2.Visibility  = Visibility.Visible;
        _splitter3.Visibility  = Visibility.Visible;
        _splitter4.Visibility  = Visibility.Visible;
        _splitter5.Visibility  = Visibility.Visible;
        _splitter6.Visibility  = Visibility.Visible;

        _diagram2RowDef.Height = _diagram1RowDef.Height;
        _diagram3RowDef.Height = _diagram1RowDef.Height;
        _diagram4RowDef.Height = _diagram1RowDef.Height;
        _diagram5RowDef.Height = _diagram1RowDef.Height;
        _diagram6RowDef.Height = _diagram1RowDef.Height;

        _splitter2RowDef.Height = _sShowSplitter;
        _splitter3RowDef.Height = _sShowSplitter;
        _splitter4RowDef.Height = _sShowSplitter;
        _splitter5RowDef.Height = _sShowSplitter;
        _splitter6RowDef.Height = _sShowSplitter;

        if (_twoColumns.IsChecked == true)
        {
            _diagram22.Visibility   = Visibility.Visible;
            _diagram23.Visibility   = Visibility.Visible;
            _diagram24.Visibility   = Visibility.Visible;
            _diagram25.Visibility   = Visibility.Visible;
            _diagram26.Visibility   = Visibility.Visible;

            _splitter22.Visibility  = Visibility.Visible;
            _splitter23.Visibility  = Visibility.Visible;
            _splitter24.Visibility  = Visibility.Visible;
            _splitter25.Visibility  = Visibility.Visible;
            _splitter26.Visibility  = Visibility.Visible;

            _diagram22RowDef.Height = _diagram21RowDef.Height;
            _diagram23RowDef.Height = _diagram21RowDef.Height;
            _diagram24RowDef.Height = _diagram21RowDef.Height;
            _diagram25RowDef.Height = _diagram21RowDef.Height;
            _diagram26RowDef.Height = _diagram21RowDef.Height;

            _splitter22RowDef.Height = _sShowSplitter;
            _splitter23RowDef.Height = _sShowSplitter;
            _splitter24RowDef.Height = _sShowSplitter;
            _splitter25RowDef.Height = _sShowSplitter;
            _splitter26RowDef.Height = _sShowSplitter;
        }
    }

    /// <summary>
    /// Reads the row count back from the row-count controls. The first checked control from 1 to 5
    /// wins, and if none of them is checked the result is 6 without _nrOfDiagrams6 being read. The
    /// setup handlers use it to decide how many sections to write or read.
    /// </summary>
    private int GetNrOfDiagrams()
    {
        if (_nrOfDiagrams1.IsChecked == true)
            return 1;
        if (_nrOfDiagrams2.IsChecked == true)
            return 2;
        if (_nrOfDiagrams3.IsChecked == true)
            return 3;
        if (_nrOfDiagrams4.IsChecked == true)
            return 4;
        if (_nrOfDiagrams5.IsChecked == true)
            return 5;

        return 6;
    }

    /// <summary>
    /// Brings the window to the foreground once it has loaded.
    /// </summary>
    private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
    {
        Activate();
    }

    /// <summary>
    /// Accepts only file drops; any other dragged data, or an empty file list, is ignored. Dropped
    /// paths go straight to LoadFiles, so log files, then the first setup file, then the first
    /// style file are handled in that order.
    /// </summary>
    private void MainWindow_OnDrop(object sender, DragEventArgs e)
    {
        if (e.Data.GetData(DataFormats.FileDrop) is not string[] files || files.Length < 1)
            return;

        LoadFiles(new List<string>(files));
    }

    /// <summary>
    /// Each row-count handler applies the grid layout first and then stores the count in the view
    /// model. Handlers 2 to 6 below do the same for their counts.
    /// </summary>
    private void NrOfDiagrams1_OnChecked(object sender, RoutedEventArgs e)
    {
        HandleNrOfDiagrams1();
        ((MainViewModel)DataContext).NrOfDiagrams = 1;
    }

    private void NrOfDiagrams2_OnChecked(object sender, RoutedEventArgs e)
    {
        HandleNrOfDiagrams2();
        ((MainViewModel)DataContext).NrOfDiagrams = 2;
    }

    private void NrOfDiagrams3_OnChecked(object sender, RoutedEventArgs e)
    {
        HandleNrOfDiagrams3();
        ((MainViewModel)DataContext).NrOfDiagrams = 3;
    }

    private void NrOfDiagrams4_OnChecked(object sender, RoutedEventArgs e)
    {
        HandleNrOfDiagrams4();
        ((MainViewModel)DataContext).NrOfDiagrams = 4;
    }

    private void NrOfDiagrams5_OnChecked(object sender, RoutedEventArgs e)
    {
        HandleNrOfDiagrams5();
        ((MainViewModel)DataContext).NrOfDiagrams = 5;
    }

    private void NrOfDiagrams6_OnChecked(object sender, RoutedEventArgs e)
    {
        HandleNrOfDiagrams6();
        ((MainViewModel)DataContext).NrOfDiagrams = 6;
    }

    /// <summary>
    /// Shows the second column at the same width as the first, with a five-pixel splitter column
    /// between them, then applies the current row count to it. While a setup is loading, only the
    /// column and its first diagram are shown. The other rows are set when the row-count control
    /// gets checked, because each HandleNrOfDiagrams method reads _twoColumns when it runs.
    /// </summary>
    private void TwoColumns_OnChecked(object sender, RoutedEventArgs e)
    {
        ((MainViewModel)DataContext).IsTwoColumns = true;

        _gridSecondColumn.Visibility = Visibility.Visible;
        _splitterColumns.Visibility  = Visibility.Visible;

        // Copying the first column's GridLength gives both columns equal shares when that width is
        // a star value.
        _column2ColDef.Width         = _column1ColDef.Width;
        _splitterColDef.Width        = _sShowSplitter;

        _diagram21.Visibility        = Visibility.Visible;

        if (CoreViewModel.IsSetupOngoing)
            return;

        // Same order as GetNrOfDiagrams, but if no row-count control is checked, no row layout is
        // applied.
        if (_nrOfDiagrams1.IsChecked == true)
        {
            HandleNrOfDiagrams1();
            return;
        }

        if (_nrOfDiagrams2.IsChecked == true)
        {
            HandleNrOfDiagrams2();
            return;
        }

        if (_nrOfDiagrams3.IsChecked == true)
        {
            HandleNrOfDiagrams3();
            return;
        }

        if (_nrOfDiagrams4.IsChecked == true)
        {
            HandleNrOfDiagrams4();
            return;
        }

        if (_nrOfDiagrams5.IsChecked == true)
        {
            HandleNrOfDiagrams5();
            return;
        }

        if (_nrOfDiagrams6.IsChecked == true)
        {
            HandleNrOfDiagrams6();
        }
    }

    /// <summary>
    /// Folds the second column and every row and splitter in it to zero, whatever the row count is.
    /// The first column's rows are left alone, so the row count survives the switch. IsTwoColumns
    /// is set only after the layout has changed.
    /// </summary>
    private void TwoColumns_OnUnchecked(object sender, RoutedEventArgs e)
    {
        _gridSecondColumn.Visibility = Visibility.Collapsed;

        _column2ColDef.Width = _sHideElement;
        _splitterColDef.Width = _sHideElement;

        _diagram21.Visibility = Visibility.Collapsed;
        _diagram22.Visibility = Visibility.Collapsed;
        _diagram23.Visibility = Visibility.Collapsed;
        _diagram24.Visibility = Visibility.Collapsed;
        _diagram25.Visibility = Visibility.Collapsed;
        _diagram26.Visibility = Visibility.Collapsed;

        _splitter22.Visibility = Visibility.Collapsed;
        _splitter23.Visibility = Visibility.Collapsed;
        _splitter24.Visibility = Visibility.Collapsed;
        _splitter25.Visibility = Visibility.Collapsed;
        _splitter26.Visibility = Visibility.Collapsed;

        _diagram22RowDef.Height = _sHideElement;
        _diagram23RowDef.Height = _sHideElement;
        _diagram24RowDef.Height = _sHideElement;
        _diagram25RowDef.Height = _sHideElement;
        _diagram26RowDef.Height = _sHideElement;

        _splitter22RowDef.Height = _sHideElement;
        _splitter23RowDef.Height = _sHideElement;
        _splitter24RowDef.Height = _sHideElement;
        _splitter25RowDef.Height = _sHideElement;
        _splitter26RowDef.Height = _sHideElement;

        ((MainViewModel)DataContext).IsTwoColumns = false;
    }

    /// <summary>
    /// One file slot: slots 2 and 3 are hidden, along with all three colour rectangles and the name
    /// labels of files 2 and 3. File 1's colour rectangle is hidden even when file 1 is loaded.
    /// </summary>
    private void NrOfFiles1_OnChecked(object sender, RoutedEventArgs e)
    {
        _file2.Visibility = Visibility.Collapsed;
        _file3.Visibility = Visibility.Collapsed;

        _file1colorRect.Visibility = Visibility.Collapsed;
        _file2colorRect.Visibility = Visibility.Collapsed;
        _file3colorRect.Visibility = Visibility.Collapsed;

        _file2nameOnly.Visibility = Visibility.Collapsed;
        _file3nameOnly.Visibility = Visibility.Collapsed;

        // Every file-count handler also checks the file-area control, so changing the file count
        // never leaves it unchecked.
        _showFileArea.IsChecked = true;

        ((MainViewModel)DataContext).NrOfFiles = 1;
    }

    /// <summary>
    /// Two file slots: slot 2 is shown and slot 3 hidden. Colour rectangles and name labels appear
    /// only for files the view model reports as loaded (FileNIsLoaded equal to Visible); file 1
    /// gets a colour rectangle but no name-only label.
    /// </summary>
    private void NrOfFiles2_OnChecked(object sender, RoutedEventArgs e)
    {
        _file2.Visibility = Visibility.Visible;
        _file3.Visibility = Visibility.Collapsed;

        _file1colorRect.Visibility = ((MainViewModel)DataContext).File1IsLoaded == Visibility.Visible
            ? Visibility.Visible
            : Visibility.Collapsed;

        if (((MainViewModel)DataContext).File2IsLoaded == Visibility.Visible)
        {
            _file2colorRect.Visibility = Visibility.Visible;
            _file2nameOnly.Visibility = Visibility.Visible;
        }
        else
        {
            _file2colorRect.Visibility = Visibility.Collapsed;
            _file2nameOnly.Visibility = Visibility.Collapsed;
        }

        _file3colorRect.Visibility = Visibility.Collapsed;
        _file3nameOnly.Visibility = Visibility.Collapsed;

        _showFileArea.IsChecked = true;

        ((MainViewModel)DataContext).NrOfFiles = 2;
    }

    /// <summary>
    /// Three file slots, handled like NrOfFiles2_OnChecked, except that slot 3 is shown and its
    /// colour rectangle and name label follow File3IsLoaded.
    /// </summary>
    private void NrOfFiles3_OnChecked(object sender, RoutedEventArgs e)
    {
        _file2.Visibility = Visibility.Visible;
        _file3.Visibility = Visibility.Visible;

        _file1colorRect.Visibility = ((MainViewModel)DataContext).File1IsLoaded == Visibility.Visible
            ? Visibility.Visible
            : Visibility.Collapsed;

        if (((MainViewModel)DataContext).File2IsLoaded == Visibility.Visible)
        {
            _file2colorRect.Visibility = Visibility.Visible;
            _file2nameOnly.Visibility = Visibility.Visible;
        }
        else
        {
            _file2colorRect.Visibility = Visibility.Collapsed;
            _file2nameOnly.Visibility = Visibility.Collapsed;
        }

        if (((MainViewModel)DataContext).File3IsLoaded == Visibility.Visible)
        {
            _file3colorRect.Visibility = Visibility.Visible;
            _file3nameOnly.Visibility = Visibility.Visible;
        }
        else
        {
            _file3colorRect.Visibility = Visibility.Collapsed;
            _file3nameOnly.Visibility = Visibility.Collapsed;
        }

        _showFileArea.IsChecked = true;

        ((MainViewModel)DataContext).NrOfFiles = 3;
    }

    /// <summary>
    /// These two handlers keep the file area's visibility and MainViewModel.IsFileAreaShown equal.
    /// </summary>
    private void ShowFileArea_OnChecked(object sender, RoutedEventArgs e)
    {
        _fileArea.Visibility = Visibility.Visible;
        ((MainViewModel)DataContext).IsFileAreaShown = true;
    }

    private void ShowFileArea_OnUnchecked(object sender, RoutedEventArgs e)
    {
        _fileArea.Visibility = Visibility.Collapsed;
        ((MainViewModel)DataContext).IsFileAreaShown = false;
    }

    /// <summary>
    /// Shows a message box with the text, title, buttons and icon that the view model supplies in
    /// the event arguments; the result is discarded.
    /// </summary>
    private void OnShowMessageBox(object sender, CoreViewModel.ShowMessageBoxEventArgs e)
    {
        MessageBox.Show(e.Message, e.Title, e.Button, e.Image);
    }

    /// <summary>
    /// Hides the file area and sets SelfieHeaderIsShown. Nothing happens while file 1 is not
    /// loaded, so the header stays hidden even though the control is checked. Files 2 and 3 get
    /// their colour rectangle and name only if they fall within NrOfFiles and are loaded; for
    /// example, with NrOfFiles 2 and file 3 loaded, file 3 stays hidden.
    /// </summary>
    private void SelfieMode_OnChecked(object sender, RoutedEventArgs e)
    {
        if (((MainViewModel)DataContext).File1IsLoaded == Visibility.Collapsed)
            return;

        _showFileArea.IsChecked = false;

        if (((MainViewModel)DataContext).NrOfFiles >= 2 && ((MainViewModel)DataContext).File2IsLoaded == Visibility.Visible)
        {
            _file2colorRect.Visibility = Visibility.Visible;
            _file2nameOnly.Visibility = Visibility.Visible;
        }
        else
        {
            _file2colorRect.Visibility = Visibility.Collapsed;
            _file2nameOnly.Visibility = Visibility.Collapsed;
        }

        if (((MainViewModel)DataContext).NrOfFiles >= 3 && ((MainViewModel)DataContext).File3IsLoaded == Visibility.Visible)
        {
            _file3colorRect.Visibility = Visibility.Visible;
            _file3nameOnly.Visibility = Visibility.Visible;
        }
        else
        {
            _file3colorRect.Visibility = Visibility.Collapsed;
            _file3nameOnly.Visibility = Visibility.Collapsed;
        }

        ((MainViewModel)DataContext).SelfieHeaderIsShown = Visibility.Visible;
    }

    /// <summary>
    /// Only the header flag is reset; the file area stays hidden until the user shows it again.
    /// </summary>
    private void SelfieMode_OnUnchecked(object sender, RoutedEventArgs e)
    {
        ((MainViewModel)DataContext).SelfieHeaderIsShown = Visibility.Collapsed;
    }

    /// <summary>
    /// Simple mode only unchecks the file-area control.
    /// </summary>
    private void SimpleMode_OnChecked(object sender, RoutedEventArgs e)
    {
        _showFileArea.IsChecked = false;
    }

    /// <summary>
    /// Marker mode only sets the flag here. Marker times arrive through
    /// OnTimelineMarkerTimeChanged, which ignores them while _markerMode is unchecked.
    /// </summary>
    private void MarkerMode_OnChecked(object sender, RoutedEventArgs e)
    {
        ((MainViewModel)DataContext).IsMarkerMode = true;
    }

    /// <summary>
    /// Leaving marker mode clears the marker on all twelve diagrams, hidden ones included. It then
    /// resets the view model flag and the static clicked state, so the next marker starts
    /// unclicked.
    /// </summary>
    private void MarkerMode_OnUnchecked(object sender, RoutedEventArgs e)
    {
        _diagram1.TimelineMarkerTime  = null;
        _diagram2.TimelineMarkerTime  = null;
        _diagram3.TimelineMarkerTime  = null;
        _diagram4.TimelineMarkerTime  = null;
        _diagram5.TimelineMarkerTime  = null;
        _diagram6.TimelineMarkerTime  = null;
        _diagram21.TimelineMarkerTime = null;
        _diagram22.TimelineMarkerTime = null;
        _diagram23.TimelineMarkerTime = null;
        _diagram24.TimelineMarkerTime = null;
        _diagram25.TimelineMarkerTime = null;
        _diagram26.TimelineMarkerTime = null;

        ((MainViewModel)DataContext).IsMarkerMode = false;
        CoreViewModel.TimelineMarkerIsInClickedState = false;
    }

    /// <summary>
    /// Subscribed to the view model's PropertyChanged. While CoreViewModel.IsSetupOngoing is true,
    /// it copies values loaded from a setup into the layout controls by property name, and the
    /// controls' handlers then apply the layout; counts outside 1 to 6 for diagrams or 1 to 3 for
    /// files are ignored. Outside a setup it only acts in selfie mode, showing the colour rectangle
    /// and name of file 2 or 3. Property names are matched as string literals, so renaming a view
    /// model property stops its case from matching.
    /// </summary>
    internal void CheckForAdditionalWorkInCaseOfPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (CoreViewModel.IsSetupOngoing)
        {
            switch (e.PropertyName)
            {
                case "NrOfDiagrams":
                {
                    switch (((MainViewModel)DataContext).NrOfDiagrams)
                    {
                        case 1: _nrOfDiagrams1.IsChecked = true; break;
                        case 2: _nrOfDiagrams2.IsChecked = true; break;
                        case 3: _nrOfDiagrams3.IsChecked = true; break;
                        case 4: _nrOfDiagrams4.IsChecked = true; break;
                        case 5: _nrOfDiagrams5.IsChecked = true; break;
                        case 6: _nrOfDiagrams6.IsChecked = true; break;
                    }

                    break;
                }
                
                case "IsTwoColumns":
                {
                    // Assigning IsChecked raises Checked or Unchecked only when the value changes,
                    // so an unchanged column setting leaves the layout as it is.
                    if (((MainViewModel)DataContext).IsTwoColumns)
                        _twoColumns.IsChecked = true;
                    else
                        _twoColumns.IsChecked = false;

                    break;
                }
                
                case "NrOfFiles":
                {
                    switch (((MainViewModel)DataContext).NrOfFiles)
                    {
                        case 1: _nrOfFiles1.IsChecked = true; break;
                        case 2: _nrOfFiles2.IsChecked = true; break;
                        case 3: _nrOfFiles3.IsChecked = true; break;
                    }

                    break;
                }
                
                case "IsFileAreaShown":
                {
                    if (((MainViewModel)DataContext).IsFileAreaShown)
                        _showFileArea.IsChecked = true;
                    else
                        _showFileArea.IsChecked = false;

                    break;
                }
            }
        }
        else
        {
            switch (e.PropertyName)
            {
                case "File2IsLoaded":
                {
                    // The new value is not inspected: the indicators are made visible on any
                    // change of File2IsLoaded while selfie mode is on, and the same goes for file
                    // 3 below.
                    if (((MainViewModel)DataContext).IsSelfieMode)
                    {
                        _file2colorRect.Visibility = Visibility.Visible;
                        _file2nameOnly.Visibility = Visibility.Visible;
                    }

                    break;
                }
                
                case "File3IsLoaded":
                {
                    if (((MainViewModel)DataContext).IsSelfieMode)
                    {
                        _file3colorRect.Visibility = Visibility.Visible;
                        _file3nameOnly.Visibility = Visibility.Visible;
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Toggles the main header between Visible and Collapsed. Hiding it also unchecks the file
    /// area; showing it again leaves the file area unchecked.
    /// </summary>
    private void OnToggleMainHeaderShown(object sender, EventArgs e)
    {
        if (((MainViewModel)DataContext).MainHeaderIsShown == Visibility.Visible)
        {
            ((MainViewModel)DataContext).MainHeaderIsShown = Visibility.Collapsed;
            _showFileArea.IsChecked = false;
        }
        else
        {
            ((MainViewModel)DataContext).MainHeaderIsShown = Visibility.Visible;
        }
    }

    /// <summary>
    /// Collects the setup text of the visible diagrams into MainViewModel.SetupInfo. Sections are
    /// written row by row, column 1 before column 2, and each one is a header line, the diagram's
    /// own SetupInfo lines and an empty line. For example, two rows with two columns give sections
    /// R1C1, R1C2, R2C1, R2C2. OnSetupInfoSetting finds the sections again by the 'Row r - Column
    /// c' part of these headers, so their wording must stay in step with that search.
    /// </summary>
    private void OnSetupInfoGetting(object sender, EventArgs e)
    {
        int maxDiagrams = GetNrOfDiagrams();
        bool twoColumns = _twoColumns.IsChecked == true;

        var setupInfo = new List<string>
        {
            "# ------------------------------- Diagram - Row 1 - Column 1",
        };
        // Row 1, column 1 is always written, since that diagram is never hidden.
        setupInfo.AddRange(((DiagramViewModel)_diagram1.DataContext).SetupInfo);
        setupInfo.Add("");

        if (twoColumns)
        {
            setupInfo.Add("# ------------------------------- Diagram - Row 1 - Column 2");
            setupInfo.AddRange(((DiagramViewModel)_diagram21.DataContext).SetupInfo);
            setupInfo.Add("");
        }

        // Each deeper row is nested inside the check for the row before it, so rows are written
        // only up to the GetNrOfDiagrams count.
        if (maxDiagrams > 1)
        {
            setupInfo.Add("# ------------------------------- Diagram - Row 2 - Column 1");
            setupInfo.AddRange(((DiagramViewModel)_diagram2.DataContext).SetupInfo);
            setupInfo.Add("");

            if (twoColumns)
            {
                setupInfo.Add("# ------------------------------- Diagram - Row 2 - Column 2");
                setupInfo.AddRange(((DiagramViewModel)_diagram22.DataContext).SetupInfo);
                setupInfo.Add("");
            }

            if (maxDiagrams > 2)
            {
                setupInfo.Add("# ------------------------------- Diagram - Row 3 - Column 1");
                setupInfo.AddRange(((DiagramViewModel)_diagram3.DataContext).SetupInfo);
                setupInfo.Add("");

                if (twoColumns)
                {
                    setupInfo.Add("# ------------------------------- Diagram - Row 3 - Column 2");
                    setupInfo.AddRange(((DiagramViewModel)_diagram23.DataContext).SetupInfo);
                    setupInfo.Add("");
                }

                if (maxDiagrams > 3)
                {
                    setupInfo.Add("# ------------------------------- Diagram - Row 4 - Column 1");
                    setupInfo.AddRange(((DiagramViewModel)_diagram4.DataContext).SetupInfo);
                    setupInfo.Add("");

                    if (twoColumns)
                    {
                        setupInfo.Add("# ------------------------------- Diagram - Row 4 - Column 2");
                        setupInfo.AddRange(((DiagramViewModel)_diagram24.DataContext).SetupInfo);
                        setupInfo.Add("");
                    }

                    if (maxDiagrams > 4)
                    {
                        setupInfo.Add("# ------------------------------- Diagram - Row 5 - Column 1");
                        setupInfo.AddRange(((DiagramViewModel)_diagram5.DataContext).SetupInfo);
                        setupInfo.Add("");

                        if (twoColumns)
                        {
                            setupInfo.Add("# ------------------------------- Diagram - Row 5 - Column 2");
                            setupInfo.AddRange(((DiagramViewModel)_diagram25.DataContext).SetupInfo);
                            setupInfo.Add("");
                        }

                        if (maxDiagrams > 5)
                        {
                            setupInfo.Add("# ------------------------------- Diagram - Row 6 - Column 1");
                            setupInfo.AddRange(((DiagramViewModel)_diagram6.DataContext).SetupInfo);
                            setupInfo.Add("");

                            if (twoColumns)
                            {
                                setupInfo.Add("# ------------------------------- Diagram - Row 6 - Column 2");
                                setupInfo.AddRange(((DiagramViewModel)_diagram26.DataContext).SetupInfo);
                                setupInfo.Add("");
                            }
                        }
                    }
                }
            }
        }

        ((MainViewModel)DataContext).SetupInfo = setupInfo;
    }

    /// <summary>
    /// Splits MainViewModel.SetupInfo back into per-diagram sections and gives each visible diagram
    /// its part. It relies on the row-count and column controls already matching the setup being
    /// loaded, because the section ends come from GetNrOfDiagrams and _twoColumns, not from which
    /// headers were found. Each section starts at its header line and stops one line before the
    /// next header, which drops the empty separator.
    /// </summary>
    private void OnSetupInfoSetting(object sender, EventArgs e)
    {
        List<string> setupInfo = ((MainViewModel)DataContext).SetupInfo;

        // Index of each section header. A header that is never found leaves its index at 0, and if
        // a header occurs more than once, the last occurrence wins.
        int ind11 = 0;
        int ind21 = 0;
        int ind31 = 0;
        int ind41 = 0;
        int ind51 = 0;
        int ind61 = 0;
        int ind12 = 0;
        int ind22 = 0;
        int ind32 = 0;
        int ind42 = 0;
        int ind52 = 0;
        int ind62 = 0;

        // Every line is tested against all twelve headers, so a header is found wherever it sits,
        // not only in the order OnSetupInfoGetting writes.
        for (int cntLines = 0; cntLines < setupInfo.Count; cntLines++)
        {
            string line = setupInfo[cntLines];
            if (line.Contains("Row 1 - Column 1"))
            {
                ind11 = cntLines;
            }
            
            if (line.Contains("Row 1 - Column 2"))
            {
                ind12 = cntLines;
            }
            
            if (line.Contains("Row 2 - Column 1"))
            {
                ind21 = cntLines;
            }
            
            if (line.Contains("Row 2 - Column 2"))
            {
                ind22 = cntLines;
            }
            
            if (line.Contains("Row 3 - Column 1"))
            {
                ind31 = cntLines;
            }
            
            if (line.Contains("Row 3 - Column 2"))
            {
                ind32 = cntLines;
            }
            
            if (line.Contains("Row 4 - Column 1"))
            {
                ind41 = cntLines;
            }
            
            if (line.Contains("Row 4 - Column 2"))
            {
                ind42 = cntLines;
            }
            
            if (line.Contains("Row 5 - Column 1"))
            {
                ind51 = cntLines;
            }
            
            if (line.Contains("Row 5 - Column 2"))
            {
                ind52 = cntLines;
            }
            
            if (line.Contains("Row 6 - Column 1"))
            {
                ind61 = cntLines;
            }
            
            if (line.Contains("Row 6 - Column 2"))
            {
                ind62 = cntLines;
            }
        }

        int max = GetNrOfDiagrams();

        bool twoColumns = _twoColumns.IsChecked == true;

        // Section end is the next header in writing order: column 2 of the same row when two
        // columns are shown, otherwise column 1 of the next row; the last visible row ends at
        // setupInfo.Count. Example with one column, two rows, headers at 0 and 4 and seven lines:
        // row 1 ends at 4 and row 2 ends at 7.
        int toIndex11 = max == 1 ? twoColumns ? ind12 : setupInfo.Count : twoColumns ? ind12 : ind21;
        int toIndex21 = max == 2 ? twoColumns ? ind22 : setupInfo.Count : twoColumns ? ind22 : ind31;
        int toIndex31 = max == 3 ? twoColumns ? ind32 : setupInfo.Count : twoColumns ? ind32 : ind41;
        int toIndex41 = max == 4 ? twoColumns ? ind42 : setupInfo.Count : twoColumns ? ind42 : ind51;
        int toIndex51 = max == 5 ? twoColumns ? ind52 : setupInfo.Count : twoColumns ? ind52 : ind61;
        // Row 6 has no next row, so its column 1 section runs to the end unless two columns are
        // shown.
        int toIndex61 = max == 6 ? twoColumns ? ind62 : setupInfo.Count : setupInfo.Count;

        // A column 2 section ends at the next row's column 1 header, or at setupInfo.Count for the
        // last visible row.
        int toIndex12 = max == 1 ? setupInfo.Count : ind21;
        int toIndex22 = max == 2 ? setupInfo.Count : ind31;
        int toIndex32 = max == 3 ? setupInfo.Count : ind41;
        int toIndex42 = max == 4 ? setupInfo.Count : ind51;
        int toIndex52 = max == 5 ? setupInfo.Count : ind61;
        int toIndex62 = setupInfo.Count;

        // Turns each end into a GetRange count and leaves out the last line before the next
        // header. Continuing the example, row 1 gets 4 - 0 - 1 = 3 lines (0 to 2, header included)
        // and row 2 gets 7 - 4 - 1 = 2 lines (4 and 5).
        toIndex11 = toIndex11 - ind11 - 1;
        toIndex12 = toIndex12 - ind12 - 1;
        toIndex21 = toIndex21 - ind21 - 1;
        toIndex22 = toIndex22 - ind22 - 1;
        toIndex31 = toIndex31 - ind31 - 1;
        toIndex32 = toIndex32 - ind32 - 1;
        toIndex41 = toIndex41 - ind41 - 1;
        toIndex42 = toIndex42 - ind42 - 1;
        toIndex51 = toIndex51 - ind51 - 1;
        toIndex52 = toIndex52 - ind52 - 1;
        toIndex61 = toIndex61 - ind61 - 1;
        toIndex62 = toIndex62 - ind62 - 1;
        
        // All twelve diagrams first receive this same empty list, so every diagram outside the new
        // layout is given an empty setup.
        List<string> dummy = new();

        ((DiagramViewModel)_diagram1.DataContext).SetupInfo = dummy;
        ((DiagramViewModel)_diagram2.DataContext).SetupInfo = dummy;
        ((DiagramViewModel)_diagram3.DataContext).SetupInfo = dummy;
        ((DiagramViewModel)_diagram4.DataContext).SetupInfo = dummy;
        ((DiagramViewModel)_diagram5.DataContext).SetupInfo = dummy;
        ((DiagramViewModel)_diagram6.DataContext).SetupInfo = dummy;

        ((DiagramViewModel)_diagram21.DataContext).SetupInfo = dummy;
        ((DiagramViewModel)_diagram22.DataContext).SetupInfo = dummy;
        ((DiagramViewModel)_diagram23.DataContext).SetupInfo = dummy;
        ((DiagramViewModel)_diagram24.DataContext).SetupInfo = dummy;
        ((DiagramViewModel)_diagram25.DataContext).SetupInfo = dummy;
        ((DiagramViewModel)_diagram26.DataContext).SetupInfo = dummy;

        ((DiagramViewModel)_diagram1.DataContext).SetupInfo = setupInfo.GetRange(ind11, toIndex11);
        // The same nesting as in OnSetupInfoGetting limits the assignments to the visible rows and
        // columns.
        if (twoColumns)
        {
            ((DiagramViewModel)_diagram21.DataContext).SetupInfo = setupInfo.GetRange(ind12, toIndex12);
        }

        if (max > 1)
        {
            ((DiagramViewModel)_diagram2.DataContext).SetupInfo = setupInfo.GetRange(ind21, toIndex21);
            if (twoColumns)
            {
                ((DiagramViewModel)_diagram22.DataContext).SetupInfo = setupInfo.GetRange(ind22, toIndex22);
            }

            if (max > 2)
            {
                ((DiagramViewModel)_diagram3.DataContext).SetupInfo = setupInfo.GetRange(ind31, toIndex31);
                if (twoColumns)
                {
                    ((DiagramViewModel)_diagram23.DataContext).SetupInfo = setupInfo.GetRange(ind32, toIndex32);
                }

                if (max > 3)
                {
                    ((DiagramViewModel)_diagram4.DataContext).SetupInfo = setupInfo.GetRange(ind41, toIndex41);
                    if (twoColumns)
                    {
                        ((DiagramViewModel)_diagram24.DataContext).SetupInfo = setupInfo.GetRange(ind42, toIndex42);
                    }

                    if (max > 4)
                    {
                        ((DiagramViewModel)_diagram5.DataContext).SetupInfo = setupInfo.GetRange(ind51, toIndex51);
                        if (twoColumns)
                        {
                            ((DiagramViewModel)_diagram25.DataContext).SetupInfo = setupInfo.GetRange(ind52, toIndex52);
                        }

                        if (max > 5)
                        {
                            ((DiagramViewModel)_diagram6.DataContext).SetupInfo = setupInfo.GetRange(ind61, toIndex61);
                            if (twoColumns)
                            {
                                ((DiagramViewModel)_diagram26.DataContext).SetupInfo = setupInfo.GetRange(ind62, toIndex62);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Asks for a file name and passes the name the dialog returns to SaveSetupCommand; cancelling
    /// does nothing. Any exception while showing the dialog or saving is shown in a message box.
    /// </summary>
    private void BtnSaveSetupOnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            SaveFileDialog saveDlg = new()
            {
                Title = "Save Setup - Enter Filename (without filetype extension .cfg)",
                
                Filter = "Setup Files|*.cfg|All Files|*.*",
            };

            if (saveDlg.ShowDialog() == true)
            {
                ((MainViewModel)DataContext).SaveSetupCommand.Execute(saveDlg.FileName);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Error occurred !", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Lets the user pick a setup file and loads it through LoadSetupCommand, the same command
    /// LoadFiles uses for setup files from arguments or drops; cancelling does nothing.
    /// </summary>
    private void BtnLoadSetupOnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            OpenFileDialog openDlg = new()
            {
                Title = "Load Setup - Select Setup File",
                
                Filter = "Setup Files|*.cfg|All Files|*.*"
            };

            if (openDlg.ShowDialog() == true)
            {
                ((MainViewModel)DataContext).LoadSetupCommand.Execute(openDlg.FileName);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Error occurred !", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Sends the shared marker time to all twelve diagrams, visible or not, whenever any diagram
    /// reports a change. While marker mode is off the event is ignored, and MarkerMode_OnUnchecked
    /// has already cleared the diagrams.
    /// </summary>
    private void OnTimelineMarkerTimeChanged(object sender, EventArgs e)
    {
        // IsChecked is a nullable bool, so only an explicit false returns here; an indeterminate
        // state still sends the time out.
        if (_markerMode.IsChecked == false)
            return;

        DateTime? timelineTime = CoreViewModel.TimelineMarkerTime;

        _diagram1.TimelineMarkerTime = timelineTime;
        _diagram2.TimelineMarkerTime = timelineTime;
        _diagram3.TimelineMarkerTime = timelineTime;
        _diagram4.TimelineMarkerTime = timelineTime;
        _diagram5.TimelineMarkerTime = timelineTime;
        _diagram6.TimelineMarkerTime = timelineTime;

        _diagram21.TimelineMarkerTime = timelineTime;
        _diagram22.TimelineMarkerTime = timelineTime;
        _diagram23.TimelineMarkerTime = timelineTime;
        _diagram24.TimelineMarkerTime = timelineTime;
        _diagram25.TimelineMarkerTime = timelineTime;
        _diagram26.TimelineMarkerTime = timelineTime;
    }

    /// <summary>
    /// Moves the marker by nrOfValuesToMove samples of the file with the longest duration. If the
    /// target has the same timestamp as the current marker, the step grows by one in the same
    /// direction and is tried again; for example, +1 from index 10 with equal timestamps at 10 and
    /// 11 tries 12 next. The search stops at CoreViewModel.DateTimeReference, at
    /// LogDataDurationMax, or once the counter passes 100, which allows at most 102 tries; the last
    /// time found is then used.
    /// </summary>
    private void OnTimelineMarkerChangingTimeByKeyboard(object sender, int nrOfValuesToMove)
    {
        if (nrOfValuesToMove == 0)
            return;

        var timelineMarkerTimeBackup = CoreViewModel.TimelineMarkerTime;

        // Without a current marker there is nothing to move.
        if (timelineMarkerTimeBackup == null)
            return;

        DateTime newTimelineMarkerTime;
        int counterForPrevention = 0;
        do
        {
            newTimelineMarkerTime = GetNextTimelineMarkerTime(nrOfValuesToMove);

            if (newTimelineMarkerTime == CoreViewModel.DateTimeReference || newTimelineMarkerTime == ((CoreViewModel)DataContext).LogDataDurationMax || counterForPrevention > 100)
                break;

            if (nrOfValuesToMove > 0)
                nrOfValuesToMove += 1;
            else
                nrOfValuesToMove -= 1;

            counterForPrevention += 1;
            
        } while (newTimelineMarkerTime == CoreViewModel.TimelineMarkerTime);

        // The stored sample indexes of all three files are reset to -1. Diagram 1's view model
        // then recomputes the marker data for the new time and raises its change event, which
        // reaches every diagram through OnTimelineMarkerTimeChanged.
        CoreViewModel.TimelineMarkerIndexFile3 =
        CoreViewModel.TimelineMarkerIndexFile2 =
        CoreViewModel.TimelineMarkerIndexFile1 = -1;
        
        ((DiagramViewModel)_diagram1.DataContext).UpdateTimelineMarkerData(newTimelineMarkerTime);
        ((DiagramViewModel)_diagram1.DataContext).InvokeTimelineMarkerTimeChanged();
    }

    /// <summary>
    /// Re-applies the current marker time after the log data has changed. It uses the same index
    /// reset and update steps as the keyboard move, without moving the marker.
    /// </summary>
    private void OnTimelineMarkerChangingLogData(object sender, EventArgs e)
    {
        if (CoreViewModel.TimelineMarkerTime == null)
            return;

        CoreViewModel.TimelineMarkerIndexFile3 =
        CoreViewModel.TimelineMarkerIndexFile2 =
        CoreViewModel.TimelineMarkerIndexFile1 = -1;

        ((DiagramViewModel)_diagram1.DataContext).UpdateTimelineMarkerData(CoreViewModel.TimelineMarkerTime.Value);
        ((DiagramViewModel)_diagram1.DataContext).InvokeTimelineMarkerTimeChanged();
    }

    /// <summary>
    /// Returns the timestamp nrOfValuesToMove samples away from the stored marker index, in
    /// whichever file in use has the greatest SetDuration. Ties keep the lower-numbered file
    /// because the comparisons are strict. The index is clamped to the list: with 50 timestamps,
    /// index 48 and a move of +5, 53 becomes 49; with index -1 and a move of -1, -2 becomes 0.
    /// </summary>
    private DateTime GetNextTimelineMarkerTime(int nrOfValuesToMove)
    {
        var viewModel = (MainViewModel)DataContext;

        CoreViewModel.LogDataFile logDataFile = viewModel.LogDataFile1;
        int index = CoreViewModel.TimelineMarkerIndexFile1;

        // File 2 or 3 is considered only when NrOfFiles includes it, so a loaded slot that is not
        // currently in use takes no part.
        if (viewModel.NrOfFiles > 1 && viewModel.LogDataFile2.FileInfo.SetDuration > logDataFile.FileInfo.SetDuration)
        {
            logDataFile = viewModel.LogDataFile2;
            index = CoreViewModel.TimelineMarkerIndexFile2;
        }

        if (viewModel.NrOfFiles > 2 && viewModel.LogDataFile3.FileInfo.SetDuration > logDataFile.FileInfo.SetDuration)
        {
            logDataFile = viewModel.LogDataFile3;
            index = CoreViewModel.TimelineMarkerIndexFile3;
        }

        List<DateTime> logDataTimestamp = logDataFile.LogDataTimestamp;

        int newIndex = 0;
        if (index + nrOfValuesToMove < 0)
        {
            newIndex = 0;
        }
        else if (index + nrOfValuesToMove > logDataTimestamp.Count - 1)
        {
            newIndex = logDataTimestamp.Count - 1;
        }
        else
        {
            newIndex = index + nrOfValuesToMove;
        }

        return logDataTimestamp[newIndex];
    }
}
