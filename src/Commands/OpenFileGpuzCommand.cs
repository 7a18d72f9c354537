/*
 * Turns a comma-separated sensor log with one header line into per-column time series and value
 * histograms and stores them in the shared CoreViewModel. Execute reads the non-empty lines from
 * disk or reuses the originals kept on OpenFileInfo. It then removes repeated headers identical to
 * the first one, rejects a file whose repeated header differs, and runs GetLogFileCategories and
 * GetLogFileData in that order on a working copy. Timestamps are measured from the first data line
 * and placed from DateTimeReference, can be cut to a selected window, and are thinned to about
 * 2000 plotted points, while the histograms count every accepted line.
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
    public class OpenFileGpuzCommand : ICommand
    {
        private readonly CoreViewModel _viewModel;
        private List<string> _allLogLines;
        /// <summary>
        /// Non-empty lines as read; after a first read they are kept on OpenFileInfo so that edit
        /// and window runs reparse them without disk access.
        /// </summary>
        private List<string> _allLogLinesOrg;
        /// <summary>
        /// Filled from the header by GetLogFileCategories; its count fixes how many columns
        /// GetLogFileData reads from each line.
        /// </summary>
        private List<string> _listCategories = new List<string>();
        private CoreViewModel.OpenFileInfo _openFileInfo;
        /// <summary>
        /// True only when Execute read the file itself; it disables window filtering and makes
        /// GetLogFileData write the time range back.
        /// </summary>
        private bool _fileIsRead;
        private bool _commaIsDoubleSeparator;

        public OpenFileGpuzCommand(CoreViewModel viewModel)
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
                if (_openFileInfo.EditMode || _openFileInfo.UseStartEndTimes)
                {
                    _fileIsRead = false;
                    _allLogLinesOrg = _openFileInfo.AllLogLinesOrg;
                }
                else
                {
                    _fileIsRead = true;
                    _allLogLinesOrg = new List<string>();
                    ReadLogFile();
                }
            }
            else
            {
                throw new Exception("Sorry, something went wrong -> restart application !");
            }

            // The list is copied so that removing headers leaves the stored originals complete;
            // repeated headers are therefore checked again on every run.
            _allLogLines = new List<string>(_allLogLinesOrg);
            if (_allLogLines.Count > 1)
            {
                // search for repeated header
                for (int logLineIndex = 1; logLineIndex < _allLogLines.Count; logLineIndex++)
                {
                    // A line whose first 20 characters contain "Date" is treated as a repeated
                    // header. An exact copy of the first line is removed. Any other header means
                    // the logged device changed, and the message gives logLineIndex + 1 as a
                    // one-based position among the non-empty lines.
                    if (_allLogLines[logLineIndex].Substring(0, Math.Min(20, _allLogLines[logLineIndex].Length)).Contains("Date"))
                    {
                        // same device or different device ?
                        if (_allLogLines[0] == _allLogLines[logLineIndex])
                        {
                            // same device
                            _allLogLines.RemoveAt(logLineIndex);  // remove header
                        }
                        else
                        {
                            // different device
                            throw new Exception(String.Format("{0}\r\n\r\n{1}\r\n{2} {3}\r\n{4}", "Do not change selected graphic device in GPU-Z settings\r\nduring \"Log to file\" is activated!", "You can split this file into two files, one per graphic device.", "Logs of second graphic device start at line", logLineIndex + 1, "(position where you should do the split)."));
                        }
                    }
                }
            }

            GetLogFileCategories();
            GetLogFileData();
        }

        /// <summary>
        /// Empty lines are dropped while reading, so all later indices count only non-empty lines.
        /// </summary>
        private void ReadLogFile()
        {
            using (var reader = new StreamReader(new FileStream(_openFileInfo.FileName, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite), Encoding.GetEncoding(1252)))
            {
                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    if (!String.IsNullOrEmpty(line))
                    {
                        _allLogLinesOrg.Add(line);
                    }
                }
            }
        }

        private void GetLogFileCategories()
        {
            if (_allLogLines.Count > 0)
            {
                string[] items = _allLogLines[0].Split(',');
                _listCategories = new List<string>(items.Length);
                if (items.Length > 1)
                {
                    for (int partIndex = 1; partIndex < items.Length - 1; partIndex++)
                    {
                        _listCategories.Add(items[partIndex].Trim());
                    }
                }
                _allLogLines.RemoveRange(0, 1);
            }
        }

        /// <summary>
        /// Parses each line into timestamps, one value list and one histogram per category, and
        /// publishes a LogDataFile. It must run after GetLogFileCategories, which sets
        /// _listCategories and removes the header.
        /// </summary>
        private void GetLogFileData()
        {
            // The culture is set on the current thread, so it also affects any later
            // culture-dependent parsing on this thread.
            System.Threading.Thread.CurrentThread.CurrentCulture = CoreViewModel.UsedCultureInfo;

            Double doubleValue;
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

            double factor = 1.0;
            long startTimeTicks = CoreViewModel.DateTimeReference.Ticks;
            long setDurationTicks = _openFileInfo.SetDuration.Ticks - startTimeTicks;
            long fileDurationTicks = _openFileInfo.FileDuration.Ticks - startTimeTicks;
            // For a start/end-time run, factor is the selected duration over the file duration, or
            // over the longest loaded log when several are loaded and that one is at least as
            // long. Example: 20 of 80 minutes gives 0.25.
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

            // Example: 12000 lines with factor 0.25 give 3000 / 2000 + 1 = 2, so every second line
            // is plotted; under 2000 lines, every line is.
            int step = (Convert.ToInt32(_allLogLines.Count * factor) / 2000) + 1;

            DateTime initDateTime = CoreViewModel.DateTimeReference;
            if (_allLogLines.Count > 1)
            {
                // supposing first data line is exact at start of session
                DateTime firstFileLogTime = Convert.ToDateTime(_allLogLines[0].Split(',')[0]);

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
                    // Outside zoom, a window not starting at DateTimeReference is shifted so that
                    // its start lands there.
                    if (!_openFileInfo.ZoomMode && startTime != CoreViewModel.DateTimeReference)
                    {
                        moveToDateTimeReference = true;
                    }
                }

                int logLinesCount = 0;
                for (int lineIdx = 0; lineIdx < _allLogLines.Count; lineIdx++)
                {
                    string[] parts = _allLogLines[lineIdx].Split(',');
                    // Lines with fewer than the category count + 2 parts are skipped and not
                    // counted, so columns 1 up to the count always exist below.
                    if (parts.Length - 2 >= logCategoriesCount)
                    {
                        // Sampling uses the index over all lines, so lines dropped by the window
                        // still advance it.
                        bool addValue = ((lineIdx % step) == 0);
                        bool isFolgeWert = (logDataTimestamp.Count > 0);
                        DateTime dateTime = initDateTime.Add(Convert.ToDateTime(parts[0]).Subtract(firstFileLogTime));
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
                        // start with second column!
                        for (int partIdx = 1; partIdx <= logCategoriesCount; partIdx++)
                        {
                            // Column partIdx feeds category partIdx - 1, because column 0 holds
                            // the time.
                            List<double> timelineValues = logDataTimeline[partIdx - 1];
                            SortedDictionary<double, int> statisticValues = logDataStatistic[partIdx - 1];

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

                // After a disk read, the originals and the time range go back to OpenFileInfo; end
                // and both durations are the last plotted timestamp, which later window runs use
                // for factor.
                if (_fileIsRead)
                {
                    _openFileInfo.AllLogLinesOrg = _allLogLinesOrg;
                    _openFileInfo.SetStartTime = CoreViewModel.DateTimeReference;
                    _openFileInfo.SetEndTime = logDataTimestamp[logDataTimestamp.Count - 1];
                    _openFileInfo.SetDuration = logDataTimestamp[logDataTimestamp.Count - 1];
                    _openFileInfo.FileDuration = logDataTimestamp[logDataTimestamp.Count - 1];

                    string fileName = new FileInfo(_openFileInfo.FileName).Name;
                    // Strips the extension; a name whose last dot is at position 0 stays whole.
                    if (fileName.LastIndexOf('.') > 0)
                    {
                        _openFileInfo.FileNameOnly = fileName.Substring(0, fileName.LastIndexOf('.'));
                    }
                    else
                    {
                        _openFileInfo.FileNameOnly = fileName;
                    }
                }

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
                // according to FilePos, and Reloaded marks a slot that held the same file name
                // before.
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
    }
}
