/*
 * Turns a delimited sensor log into per-column time series and value histograms and stores them in
 * the shared CoreViewModel. Execute either reads the file from disk or reuses the original lines
 * kept on OpenFileInfo for edit and start/end-time runs. It then trims the header and footer,
 * extracts categories and parses data, in that fixed order, on a working copy. Fields carry state
 * between these steps: the detected delimiter, the index of the first category column and the
 * start time used to rebase timestamps. Timestamps are moved so the first data line falls on
 * DateTimeReference, can be cut to a selected window, and are thinned to about 2000 plotted
 * points, while the histograms count every accepted line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Input;
using LogViewer.ViewModels;

namespace LogViewer.Commands
{
    public class OpenFileAidaCommand : ICommand
    {
        private readonly CoreViewModel _viewModel;
        /// <summary>
        /// Working copy that the header, footer and category steps shrink in place; it is rebuilt
        /// from _allLogLinesOrg on each Execute.
        /// </summary>
        private List<string> _allLogLines;
        /// <summary>
        /// Lines exactly as read from the file. After a first read they are kept on OpenFileInfo,
        /// so later edit or window runs parse them again without disk access.
        /// </summary>
        private List<string> _allLogLinesOrg;
        private List<string> _listCategories = new List<string>();
        private CoreViewModel.OpenFileInfo _openFileInfo;
        /// <summary>
        /// True only when Execute read the file itself; then no time-window filtering is applied
        /// and the computed range is written back to OpenFileInfo.
        /// </summary>
        private bool _fileIsRead;
        /// <summary>
        /// Index of the first column whose unit cell is non-empty; the column just before it holds
        /// the timestamp.
        /// </summary>
        private int _firstCategoryPos;
        private bool _commaIsDoubleSeparator;
        /// <summary>
        /// Set to ';' before a disk read and switched to ',' by GetLogFileCategories when the name
        /// line contains no ';'; other runs keep the value already in the field.
        /// </summary>
        private char _csvDelimiter;
        /// <summary>
        /// Parsed time of the first data line; ConvertToDateTime subtracts it from every later
        /// time.
        /// </summary>
        private DateTime _startTime;
        private DateTime _initDateTime;
        /// <summary>
        /// Reset in GetLogFileData so that the first ConvertToDateTime call of each run captures
        /// _startTime instead of rebasing.
        /// </summary>
        private bool _startTimeInitialized;

        public OpenFileAidaCommand(CoreViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Any parameter that is not an OpenFileInfo, including null, ends in the exception
            // below.
            _openFileInfo = parameter as CoreViewModel.OpenFileInfo;
            if (_openFileInfo != null)
            {
                // Edit and start/end-time runs reparse the stored original lines instead of
                // reading the file again.
                if (_openFileInfo.EditMode || _openFileInfo.UseStartEndTimes)
                {
                    _fileIsRead = false;
                    _allLogLinesOrg = _openFileInfo.AllLogLinesOrg;
                }
                else
                {
                    _fileIsRead = true;
                    _allLogLinesOrg = new List<string>();
                    _csvDelimiter = ';';
                    ReadLogFile();
                }
            }
            else
            {
                throw new Exception("Sorry, something went wrong -> restart application !");
            }

            // The list is copied so that removing header, footer and category lines leaves the
            // stored originals complete for later runs.
            _allLogLines = new List<string>(_allLogLinesOrg);
            // Order matters: GetLogFileCategories expects the first two remaining lines to be
            // names and units, and GetLogFileData expects only data and comment lines.
            RemoveLogFileHeader();
            RemoveLogFileFooter();
            GetLogFileCategories();
            GetLogFileData();
        }

        private void ReadLogFile()
        {
            // FileShare.ReadWrite lets the file be opened while another process still has it open
            // for writing; lines are decoded with code page 1252.
            using (var reader = new StreamReader(new FileStream(_openFileInfo.FileName, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite), Encoding.GetEncoding(1252)))
            {
                while (!reader.EndOfStream)
                {
                    _allLogLinesOrg.Add(reader.ReadLine());
                }
            }
        }

        /// <summary>
        /// Removes everything up to and including the first empty line. If no line is empty, pos
        /// stays 0 and only the first line is dropped.
        /// </summary>
        private void RemoveLogFileHeader()
        {
            if (_allLogLines.Count > 0)
            {
                int pos = 0; // header ends with empty line(s)
                for (int lineIdx = 0; lineIdx < _allLogLines.Count; lineIdx++)
                {
                    if (String.IsNullOrEmpty(_allLogLines[lineIdx]))
                    {
                        pos = lineIdx;
                        break;
                    }
                }

                _allLogLines.RemoveRange(0, pos + 1);
            }
        }

        private void RemoveLogFileFooter()
        {
            if (_allLogLines.Count > 0)
            {
                int pos = 0; // footer starts with empty line(s)
                for (int lineIdx = _allLogLines.Count - 1; lineIdx > 0; lineIdx--)
                {
                    if (String.IsNullOrEmpty(_allLogLines[lineIdx]))
                    {
                        pos = lineIdx;
                        break;
                    }
                    if (lineIdx < _allLogLines.Count - 3)
                    {
                        break;
                    }
                }

                // pos stays 0 when none of the checked lines is empty, which leaves the list
                // unchanged.
                if (pos > 0)
                {
                    _allLogLines.RemoveRange(pos, _allLogLines.Count - pos);
                }
            }
        }

        /// <summary>
        /// Pairs names from the first line with units from the second as "name [unit]", starting at
        /// the first column that has a unit, then removes both lines. It throws when the two lines
        /// differ in column count, when the first column already has a unit (no time column), or
        /// when the only time column repeats the same date.
        /// </summary>
        private void GetLogFileCategories()
        {
            if (_allLogLines.Count > 1)
            {
                string[] parts1 = _allLogLines[0].Split(_csvDelimiter);
                // A single part means the name line has no ';', so the file is treated as
                // comma-separated and both lines are split on ','.
                if (parts1.Length == 1)
                {
                    _csvDelimiter = ',';
                    parts1 = _allLogLines[0].Split(_csvDelimiter);
                }
                string[] parts2 = _allLogLines[1].Split(_csvDelimiter);

                if (parts1.Length != parts2.Length)
                {
                    throw new Exception("Sorry, log-file seems to be corrupted/manipulated:\r\nnumber of categories doesn't match with number of units\r\n-> try another log-file !");
                }

                _firstCategoryPos = -1;
                // Leading columns with an empty unit are time columns; the first non-empty unit
                // marks where measured values begin.
                for (int i = 0; i < parts2.Length; i++)
                {
                    if (!String.IsNullOrEmpty(parts2[i]))
                    {
                        _firstCategoryPos = i;
                        break;
                    }
                }
                if (_firstCategoryPos == 0)
                {
                    throw new Exception("Sorry, log-file doesn't contain any timing information\r\n-> make a new log-file and switch on (third) category 'UpTime' !");
                }

                _listCategories = new List<string>(parts1.Length - _firstCategoryPos);
                for (int i = _firstCategoryPos; i < parts1.Length; i++)
                {
                    // Example: name "Fan " and unit " RPM" become "Fan [RPM]".
                    _listCategories.Add(String.Format("{0} [{1}]", parts1[i].Trim(), parts2[i].Trim()));
                }

                _allLogLines.RemoveRange(0, 2);
                // With a single time column, the first three lines holding the delimiter after
                // position 0 are compared. If all three have the same text before the delimiter,
                // the column holds a date that does not advance between lines, and the method
                // throws.
                if (_firstCategoryPos == 1) // check for log-file with 'Date' as only information
                {
                    List<string> logLines = new List<string>();
                    foreach (var logLine in _allLogLines)
                    {
                        if (logLine.IndexOf(_csvDelimiter) > 0)
                        {
                            logLines.Add(logLine);
                        }
                        if (logLines.Count >= 3)
                        {
                            break;
                        }
                    }
                    if (logLines.Count >= 3)
                    {
                        string dateStr0 = logLines[0].Substring(0, logLines[0].IndexOf(_csvDelimiter));
                        string dateStr1 = logLines[1].Substring(0, logLines[1].IndexOf(_csvDelimiter));
                        if (dateStr0 == dateStr1)
                        {
                            string dateStr2 = logLines[2].Substring(0, logLines[2].IndexOf(_csvDelimiter));
                            if (dateStr0 == dateStr2)
                            {
                                throw new Exception("Sorry, log-file contains only 'Date' information\r\n-> make a new log-file and switch on (third) category 'UpTime' !");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses each data line into timestamps plus one value list and one histogram per
        /// category, then publishes them as a LogDataFile. It must run after GetLogFileCategories,
        /// which fixes _listCategories, _firstCategoryPos and _csvDelimiter.
        /// </summary>
        private void GetLogFileData()
        {
            // The culture is set on the current thread, so it also affects any later
            // culture-dependent parsing on this thread.
            System.Threading.Thread.CurrentThread.CurrentCulture = CoreViewModel.UsedCultureInfo;

            double doubleValue;
            // evaluate decimal number delimiter
            Double.TryParse("5.0", out doubleValue);

            // Under a culture with comma decimals, "5.0" does not parse to 5.0, so dots in the
            // data are replaced by commas before parsing.
            if (doubleValue == 5.0)
            {
                _commaIsDoubleSeparator = false;
            }
            else
            {
                _commaIsDoubleSeparator = true;
            }

            int logCategoriesCount = _listCategories.Count;

            List<DateTime> logDataTimestamp = new List<DateTime>(_allLogLines.Count);
            List<List<double>> logDataTimeline = new List<List<double>>(logCategoriesCount);
            List<SortedDictionary<double, int>> logDataStatistic = new List<SortedDictionary<double, int>>(logCategoriesCount);

            for (int i = 0; i < logCategoriesCount; i++)
            {
                logDataTimeline.Add(new List<double>());
                logDataStatistic.Add(new SortedDictionary<double, int>());
            }

            // factor estimates the share of lines that survive the time window and is used only to
            // size the sampling step.
            double factor = 1.0;
            long startTimeTicks = CoreViewModel.DateTimeReference.Ticks;
            long setDurationTicks = _openFileInfo.SetDuration.Ticks - startTimeTicks;
            long fileDurationTicks = _openFileInfo.FileDuration.Ticks - startTimeTicks;
            // For a start/end-time run, factor is the selected duration over the file duration.
            // When several logs are loaded and the longest one is at least as long as the
            // selection, that log's duration is the divisor instead. Example: 30 of 60 minutes
            // selected gives 0.5. Full reads and edit runs keep 1.0.
            if (!_fileIsRead && !_openFileInfo.EditMode && !_openFileInfo.ZoomMode)
            {
                if (CoreViewModel.IsOnlyOneLogFile)
                {
                    factor = (double)setDurationTicks / fileDurationTicks;
                }
                else
                {
                    long logDataLongestTimeTicks = _viewModel.LogDataDurationMax.Ticks - startTimeTicks;
                    if (setDurationTicks > logDataLongestTimeTicks)
                    {
                        factor = (double)setDurationTicks / fileDurationTicks;
                    }
                    else
                    {
                        factor = (double)setDurationTicks / logDataLongestTimeTicks;
                    }
                }
            }
            else if (_openFileInfo.ZoomMode)
            {
                factor = (double)setDurationTicks / fileDurationTicks;
            }

            int step = (Convert.ToInt32(_allLogLines.Count * factor) / 2000) + 1;

            _initDateTime = CoreViewModel.DateTimeReference;
            _startTimeInitialized = false;
            if (_allLogLines.Count > 1)
            {
                // skip initial comment lines
                int idx = 0;
                for (; _allLogLines[idx].StartsWith("* ") && idx < _allLogLines.Count; idx++) ;
                // supposing first data line is exact at start of session
                string[] item1 = _allLogLines[idx].Split(_csvDelimiter);
                // This first call stores the line's time as _startTime. Every later call,
                // including the loop's first, then returns an offset from DateTimeReference.
                ConvertToDateTime(item1[_firstCategoryPos - 1]);

                DateTime startTime, endTime;
                bool moveToDateTimeReference = false;
                // Full reads and edit runs use a range wide enough to accept every line; a
                // start/end-time run uses the selected window.
                if (_fileIsRead || _openFileInfo.EditMode)
                {
                    startTime = new DateTime(1999, 1, 1);
                    endTime = new DateTime(2999, 1, 1);
                }
                else
                {
                    startTime = _openFileInfo.SetStartTime;
                    endTime = _openFileInfo.SetEndTime;
                    // Outside zoom, a window that does not begin at DateTimeReference is shifted
                    // so that its start lands there. Example: a window starting at reference + 10
                    // min moves a line at reference + 12 min to reference + 2 min.
                    if (!_openFileInfo.ZoomMode && startTime != CoreViewModel.DateTimeReference)
                    {
                        moveToDateTimeReference = true;
                    }
                }

                int logLinesCount = 0;
                for (int lineIdx = 0; lineIdx < _allLogLines.Count; lineIdx++)
                {
                    string[] parts = _allLogLines[lineIdx].Split(_csvDelimiter);
                    // Lines without the delimiter are ignored and not counted.
                    if (parts.Length > 1)
                    {
                        // Sampling uses the index over all lines, so lines dropped by the window
                        // still advance it.
                        bool addValue = ((lineIdx % step) == 0);
                        bool isFolgeWert = (logDataTimestamp.Count > 0);
                        DateTime dateTime = ConvertToDateTime(parts[_firstCategoryPos - 1]);
                        if (!_fileIsRead)
                        {
                            if (dateTime < startTime || dateTime > endTime)
                            {
                                continue;
                            }
                            else if (moveToDateTimeReference)
                            {
                                dateTime = new DateTime(CoreViewModel.DateTimeReference.Ticks + dateTime.Ticks - startTime.Ticks);
                            }
                        }
                        if (addValue)
                        {
                            logDataTimestamp.Add(dateTime);
                        }

                        logLinesCount++;
                        // start with first category column
                        for (int partIdx = _firstCategoryPos; partIdx < parts.Length && partIdx - _firstCategoryPos < logCategoriesCount; partIdx++)
                        {
                            // Column partIdx feeds category partIdx - _firstCategoryPos. The loop
                            // stops at the last column or at the category count, whichever comes
                            // first.
                            List<double> timelineValues = logDataTimeline[partIdx - _firstCategoryPos];
                            SortedDictionary<double, int> statisticValues = logDataStatistic[partIdx - _firstCategoryPos];

                            // check timer for using korrect decimal number delimiter
                            if (!Double.TryParse(_commaIsDoubleSeparator ? parts[partIdx].Replace('.', ',') : parts[partIdx], out double value))
                            {
                                // The reused value is the last plotted one, which is several lines
                                // back when step is above 1.
                                if (isFolgeWert)  // when no number use old value from previous index (contains '.' f.e.)
                                {
                                    value = timelineValues[timelineValues.Count - 1];
                                }
                                else
                                {
                                    value = 0d;
                                }
                            }
                            if (addValue)
                            {
                                timelineValues.Add(value);
                            }

                            // The histogram counts every accepted line, plotted or not, keyed by
                            // exact value.
                            if (statisticValues.ContainsKey(value))
                            {
                                statisticValues[value]++;
                            }
                            else
                            {
                                statisticValues.Add(value, 1);
                            }
                        }
                    }
                }

                // After a disk read, the originals and the time range are stored on OpenFileInfo.
                // The start is DateTimeReference; the end and both durations are the last plotted
                // timestamp, which later start/end-time runs use to compute factor.
                if (_fileIsRead)
                {
                    _openFileInfo.AllLogLinesOrg = _allLogLinesOrg;
                    _openFileInfo.SetStartTime = CoreViewModel.DateTimeReference;
                    _openFileInfo.SetEndTime = logDataTimestamp[logDataTimestamp.Count - 1];
                    _openFileInfo.SetDuration = logDataTimestamp[logDataTimestamp.Count - 1];
                    _openFileInfo.FileDuration = logDataTimestamp[logDataTimestamp.Count - 1];

                    string fileName = new FileInfo(_openFileInfo.FileName).Name;
                    // Strips the extension; a name whose last dot is at position 0 stays whole.
                    // Example: "run1.csv" gives "run1".
                    if (fileName.LastIndexOf('.') > 0)
                    {
                        _openFileInfo.FileNameOnly = fileName.Substring(0, fileName.LastIndexOf('.'));
                    }
                    else
                    {
                        _openFileInfo.FileNameOnly = fileName;
                    }
                }

                // LogCategories and LogCategoriesToShow receive the same list instance.
                var logFile = new CoreViewModel.LogDataFile
                {
                    LogDataTimestamp = logDataTimestamp,
                    LogDataTimeline = logDataTimeline,
                    LogDataStatistic = logDataStatistic,
                    LogCategories = _listCategories,
                    LogCategoriesToShow = _listCategories,
                    NrOfLogEntries = logLinesCount,
                    FileInfo = _openFileInfo
                };

                // Edit and zoom results go to LogDataFileEdit. Others replace slot 1, 2 or 3
                // according to FilePos; any other FilePos stores nothing.
                if (_openFileInfo.EditMode || _openFileInfo.ZoomMode)
                {
                    _viewModel.LogDataFileEdit = logFile;
                }
                else
                {
                    logFile.FileInfo.EditMode = false;
                    switch (_openFileInfo.FilePos)
                    {
                        case 1:
                            // Reloaded is true when the slot previously held a file with the same
                            // name.
                            logFile.Reloaded = _openFileInfo.FileName == _viewModel.LogDataFile1.FileInfo.FileName;
                            _viewModel.LogDataFile1 = logFile;
                            break;
                        case 2:
                            logFile.Reloaded = _openFileInfo.FileName == _viewModel.LogDataFile2.FileInfo.FileName;
                            _viewModel.LogDataFile2 = logFile;
                            break;
                        case 3:
                            logFile.Reloaded = _openFileInfo.FileName == _viewModel.LogDataFile3.FileInfo.FileName;
                            _viewModel.LogDataFile3 = logFile;
                            break;
                    }
                    if (logFile.FileInfo.IsReloadButtonClick && logFile.Reloaded)
                    {
                        // scaling on right Y-axis
                        ((MainViewModel)_viewModel).TimelineYAxisScaleLocation = AxisLocation.Right;
                    }
                    else
                    {
                        // scaling on left Y-axis
                        ((MainViewModel)_viewModel).TimelineYAxisScaleLocation = AxisLocation.Left;
                    }
                }
            }
        }

        /// <summary>
        /// Parses a time cell, either plain or with a day count before a space whose trailing unit
        /// letter is cut off and added as days. The first call after a reset stores the result as
        /// _startTime and returns it unchanged. Later calls return _initDateTime plus the time
        /// elapsed since _startTime. Example: start 10:00:00 and cell 10:00:05 give
        /// DateTimeReference + 5 s.
        /// </summary>
        private DateTime ConvertToDateTime(string timerStr)
        {
            DateTime dateTime;
            if (timerStr.Trim().Contains(" "))
            {
                // AIDA64; time based on days ( f.e.: 2d 02:31:30.038 )
                string[] parts = timerStr.Split(' ');
                double days = Convert.ToDouble(parts[0].Substring(0, parts[0].Length - 1));
                dateTime = Convert.ToDateTime(parts[1]).AddDays(days);
            }
            else
            {
                dateTime = Convert.ToDateTime(timerStr);
            }

            if (_startTimeInitialized)
            {
                dateTime = _initDateTime.Add(dateTime.Subtract(_startTime));
            }
            else
            {
                _startTime = dateTime;
                _startTimeInitialized = true;
            }

            return dateTime;
        }
    }
}
