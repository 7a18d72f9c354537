/*
 * Parses a comma- or semicolon-separated log into per-category value series, value histograms and
 * timestamps, and stores the result in the CoreViewModel, either in one of three file slots or as
 * the edit data. Execute either reads the file from disk or, in edit mode or with start and end
 * times set, reuses the raw lines kept in the OpenFileInfo from an earlier read. The working copy
 * then passes through RemoveLogFileHeader, GetLogFileCategories and GetLogFileData in that order.
 * Each step relies on the one before: the name line has to be first, and the delimiter and
 * category count found from it drive the data parsing. ConvertToDateTime shifts the timestamps so
 * the first data line maps to CoreViewModel.DateTimeReference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Input;
using LogViewer.ViewModels;

namespace LogViewer.Commands
{
    internal class OpenFileAfterburnerCommand : ICommand
    {
        private readonly CoreViewModel _viewModel;
        private List<string> _allLogLines;
        /// <summary>
        /// Raw lines as read, kept unchanged so later edit or time-range runs can parse them again;
        /// _allLogLines is the working copy that loses its header.
        /// </summary>
        private List<string> _allLogLinesOrg;
        private List<string> _listCategories = new List<string>();
        private CoreViewModel.OpenFileInfo _openFileInfo;
        /// <summary>
        /// True only when this run read the file from disk; then no time filtering applies and the
        /// file info is filled from the data.
        /// </summary>
        private bool _fileIsRead = false;
        private int _firstCategoryPos;
        /// <summary>
        /// Set on each run by checking how the current culture parses "5.0".
        /// </summary>
        private bool _commaIsDoubleSeparator;
        /// <summary>
        /// Set to ',' on a fresh read and switched to ';' when the name line has no comma.
        /// </summary>
        private char _csvDelimiter;

        /// <summary>
        /// _startTime holds the first converted timestamp and _initDateTime the reference it maps
        /// to; _startTimeInitialized tells ConvertToDateTime whether that first value has been
        /// seen.
        /// </summary>
        private DateTime _startTime;
        private DateTime _initDateTime;
        private bool _startTimeInitialized;

        public OpenFileAfterburnerCommand(CoreViewModel viewModel)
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
            _openFileInfo = parameter as CoreViewModel.OpenFileInfo;

            if (_openFileInfo != null)
            {
                // The kept raw lines are parsed again instead of the file. _csvDelimiter is not
                // reset here, so it keeps the value from this instance's last run.
                if (_openFileInfo.EditMode || _openFileInfo.UseStartEndTimes)
                {
                    _fileIsRead = false;
                    _allLogLinesOrg = _openFileInfo.AllLogLinesOrg;
                }
                else
                {
                    _fileIsRead = true;
                    _allLogLinesOrg = new List<string>();
                    _csvDelimiter = ',';
                    ReadLogFile();
                }
            }
            else
            {
                // This exception is not caught here and goes to the caller.
                throw new Exception("Sorry, something went wrong -> restart application !");
            }

            // A new list, so header removal leaves the kept raw lines intact.
            _allLogLines = new List<string>(_allLogLinesOrg);

            RemoveLogFileHeader();
            GetLogFileCategories();
            GetLogFileData();
        }

        private void ReadLogFile()
        {
            // FileShare.ReadWrite lets the log be opened while another process still has it open
            // for writing; the text is decoded as Windows-1252.
            using (StreamReader sReader = new StreamReader(new FileStream(_openFileInfo.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), 
                Encoding.GetEncoding(1252)))
            {
                while (!sReader.EndOfStream)
                {
                    _allLogLinesOrg.Add(sReader.ReadLine());
                }
            }
        }

        /// <summary>
        /// Everything before the first line starting with "02" is removed, so that line becomes
        /// index 0, the one category names are read from. Without such a line nothing is removed.
        /// </summary>
        private void RemoveLogFileHeader()
        {
            if (_allLogLines.Count < 1)
            {
                return;
            }

            int removeStart = 0;
            for (int i = 0; i < _allLogLines.Count; i++)
            {
                if (!string.IsNullOrEmpty(_allLogLines[i]) && _allLogLines[i].StartsWith("02"))
                {
                    removeStart = i;
                    break;
                }
            }

            _allLogLines.RemoveRange(0, removeStart);
        }

        private void GetLogFileCategories()
        {
            if (_allLogLines.Count <= 1)
            {
                return;
            }

            string line = _allLogLines[0];
            string[] sArr = line.Split(new[] { _csvDelimiter });
            // A line that yields a single field with ',' is split again with ';'.
            if (sArr.Length == 1)
            {
                _csvDelimiter = ';';
                sArr = line.Split(new[] { _csvDelimiter });
            }

            List<string> colUnits = new List<string>();

            int pos = 0;
            do
            {
                line = _allLogLines[pos];
                if (!line.StartsWith("03"))
                {
                    pos++;
                    continue;
                }

                int nrCheck = -1;
                int posBlockStart = pos;
                List<string> colUnitsLocal = new List<string>();

                do
                {
                    if (line.StartsWith("03"))
                    {
                        string[] sArrLocal = line.Split(new[] { _csvDelimiter });

                        // A "03" line with fewer than four fields, or with an index that breaks
                        // the 0, 1, 2 sequence, ends the current run. Other lines inside a run,
                        // and "03" lines whose index is not a number, are skipped without ending
                        // it.
                        if (sArrLocal.Length < 4)
                        {
                            break;
                        }

                        if (int.TryParse(sArrLocal[2].Trim(), out int nr))
                        {
                            if (nr != ++nrCheck)
                            {
                                break;
                            }
                            colUnitsLocal.Add(sArrLocal[3]);
                        }
                    }

                    line = _allLogLines[++pos];
                }
                while (pos < _allLogLines.Count - 1);

                // If the run ended on its first line, pos is advanced here so the outer loop keeps
                // moving forward.
                if (pos == posBlockStart)
                {
                    pos++;
                }

                if (colUnitsLocal.Count > colUnits.Count)
                {
                    colUnits = colUnitsLocal;
                }
            } while (pos < _allLogLines.Count - 1);

            // The first two fields of the name line are not categories, hence the - 2.
            if (sArr.Length - 2 != colUnits.Count)
            {
                throw new Exception("Sorry, log-file seems to be corrupted/manipulated:\r\nnumber of categories doesn't match with number of units\r\n-> try another log-file !");
            }

            _firstCategoryPos = 2;
            _listCategories = new List<string>(sArr.Length - _firstCategoryPos);
            for (int i = _firstCategoryPos; i < sArr.Length; i++)
            {
                _listCategories.Add($"{sArr[i].Trim()} [{colUnits[i - _firstCategoryPos].Trim()}]");
            }
        }

        private void GetLogFileData()
        {
            // Number parsing and Convert.ToDateTime below both use the application's chosen
            // culture.
            Thread.CurrentThread.CurrentCulture = CoreViewModel.UsedCultureInfo;

            // If "5.0" does not parse as 5, '.' is not the decimal separator in this culture, and
            // every value has '.' replaced by ',' before parsing.
            double.TryParse("5.0", out double localValue);
            if (localValue == 5)
            {
                _commaIsDoubleSeparator = false;
            }
            else
            {
                _commaIsDoubleSeparator = true;
            }

            int nrOfCategories = _listCategories.Count;

            List<DateTime> logDataTimestamp = new List<DateTime>(_allLogLines.Count);
            List<List<double>> logDataTimeline = new List<List<double>>(nrOfCategories);
            List<SortedDictionary<double, int>> logDataStatistic = new List<SortedDictionary<double, int>>(nrOfCategories);

            for (int i = 0; i < nrOfCategories; i++)
            {
                logDataTimeline.Add(new List<double>());
                logDataStatistic.Add(new SortedDictionary<double, int>());
            }

            // factor is the chosen duration divided by the file's duration. It stays 1 for a fresh
            // read and for edit mode. With several files loaded, the longest log duration is the
            // divisor unless the chosen span is longer than it. Durations are stored as DateTimes
            // after DateTimeReference, hence the subtraction of its ticks.
            double factor = 1;
            long refTicks = CoreViewModel.DateTimeReference.Ticks;
            long setDurationTicks = _openFileInfo.SetDuration.Ticks - refTicks;
            long fileDurationTicks = _openFileInfo.FileDuration.Ticks - refTicks;

            if (!_fileIsRead && !_openFileInfo.EditMode && !_openFileInfo.ZoomMode)
            {
                if (CoreViewModel.IsOnlyOneLogFile)
                {
                    factor = (double)setDurationTicks / fileDurationTicks;
                }
                else
                {
                    long logDataLongestTimeTicks = _viewModel.LogDataDurationMax.Ticks - refTicks;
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

            // Keeps every line whose index is a multiple of step, so roughly 2000 points cover the
            // shown span. For example, 10000 lines with factor 0.5 give 5000 / 2000 + 1 = 3. The
            // index counts all lines, not only data lines.
            int step = Convert.ToInt32(_allLogLines.Count * factor) / 2000 + 1;

            // Reset on every run, so the start time is taken from this file's first data line.
            _initDateTime = CoreViewModel.DateTimeReference;
            _startTimeInitialized = false;
            if (_allLogLines.Count > 1)
            {
                // get first timeStamp
                int posInitTime = 0;
                // Finds the first line starting with "80". Converting its timestamp once sets
                // _startTime, so the loop's first data line already maps to DateTimeReference.
                for (; posInitTime < _allLogLines.Count && !_allLogLines[posInitTime].StartsWith("80"); posInitTime++)
                {
                }

                string[] sArrInit = _allLogLines[posInitTime].Split(new[] { _csvDelimiter });
                ConvertToDateTime(sArrInit[_firstCategoryPos - 1]);

                DateTime periodStart;
                DateTime periodEnd;
                bool isIncluded = false;

                // A fresh read or edit mode uses a range wide enough for every timestamp;
                // otherwise the chosen start and end limit which entries are kept.
                if (_fileIsRead || _openFileInfo.EditMode)
                {
                    periodStart = new DateTime(1999, 1, 1);
                    periodEnd = new DateTime(2999, 1, 1);
                }
                else
                {
                    periodStart = _openFileInfo.SetStartTime;
                    periodEnd = _openFileInfo.SetEndTime;

                    // isIncluded shifts kept timestamps so the chosen start maps to
                    // DateTimeReference; for example, with the start at reference + 10 s, an entry
                    // at reference + 15 s becomes reference + 5 s.
                    if (!_openFileInfo.ZoomMode && periodStart != CoreViewModel.DateTimeReference)
                    {
                        isIncluded = true;
                    }
                }

                int nrOfLogEntries = 0;

                for (int posLine = 0; posLine < _allLogLines.Count; posLine++)
                {
                    string line = _allLogLines[posLine];
                    if (string.IsNullOrEmpty(line) || !line.StartsWith("80"))
                    {
                        continue;
                    }

                    string[] sArr = line.Split(new[] { _csvDelimiter });
                    // A line with fewer value fields than there are categories is dropped
                    // entirely.
                    if (sArr.Length - _firstCategoryPos < nrOfCategories)
                    {
                        continue;
                    }

                    // addValue only decides what enters the timestamp and timeline lists;
                    // statistics and nrOfLogEntries count every line that passes the checks.
                    bool addValue = posLine % step == 0;
                    bool validTimestamp = logDataTimestamp.Count > 0;

                    // Timestamp
                    DateTime dtLocal = ConvertToDateTime(sArr[_firstCategoryPos - 1]);
                    if (!_fileIsRead)
                    {
                        if (dtLocal < periodStart || dtLocal > periodEnd)
                        {
                            continue;
                        }

                        if (isIncluded)
                        {
                            dtLocal = new DateTime(CoreViewModel.DateTimeReference.Ticks + dtLocal.Ticks - periodStart.Ticks);
                        }
                    }

                    if (addValue)
                    {
                        logDataTimestamp.Add(dtLocal);
                    }
                    nrOfLogEntries++;

                    // now collect values
                    for (int pos = _firstCategoryPos; pos < _firstCategoryPos + nrOfCategories; pos++)
                    {
                        List<double> logDataChart = logDataTimeline[pos - _firstCategoryPos];
                        SortedDictionary<double, int> logDataStat = logDataStatistic[pos - _firstCategoryPos];

                        // An unparsable value repeats that category's last stored timeline value,
                        // or 0 before anything is stored. Timestamps and timeline values are added
                        // together, so the index is valid whenever validTimestamp is true.
                        if (!double.TryParse(_commaIsDoubleSeparator ? sArr[pos].Replace('.', ',') : sArr[pos], out double numValue))
                        {
                            if (validTimestamp)
                            {
                                numValue = logDataChart[logDataChart.Count - 1];
                            }
                            else
                            {
                                numValue = 0;
                            }
                        }

                        if (addValue)
                        {
                            logDataChart.Add(numValue);
                        }

                        // Counts how often each exact value occurs, kept in ascending order of
                        // value.
                        if (logDataStat.ContainsKey(numValue))
                        {
                            logDataStat[numValue]++;
                        }
                        else
                        {
                            logDataStat.Add(numValue, 1);
                        }
                    }
                }

                // On a fresh read the raw lines are stored for later runs, and the last sampled
                // timestamp becomes the end, the chosen duration and the file duration.
                if (_fileIsRead)
                {
                    _openFileInfo.AllLogLinesOrg = _allLogLinesOrg;
                    _openFileInfo.SetStartTime = CoreViewModel.DateTimeReference;
                    _openFileInfo.SetEndTime = logDataTimestamp[logDataTimestamp.Count - 1];
                    _openFileInfo.SetDuration = logDataTimestamp[logDataTimestamp.Count - 1];
                    _openFileInfo.FileDuration = logDataTimestamp[logDataTimestamp.Count - 1];

                    string fileNameOnly = new FileInfo(_openFileInfo.FileName).Name;
                    // The text after the last '.' is removed as an extension, except when that dot
                    // is the first character, so ".log" stays whole.
                    if (fileNameOnly.LastIndexOf('.') > 0)
                    {
                        _openFileInfo.FileNameOnly = fileNameOnly.Substring(0, fileNameOnly.LastIndexOf('.'));
                    }
                    else
                    {
                        _openFileInfo.FileNameOnly = fileNameOnly;
                    }
                }

                // LogCategories and LogCategoriesToShow receive the same list object.
                CoreViewModel.LogDataFile logDataFile = new CoreViewModel.LogDataFile
                {
                    LogDataTimestamp = logDataTimestamp,
                    LogDataTimeline = logDataTimeline,
                    LogDataStatistic = logDataStatistic,
                    LogCategories = _listCategories,
                    LogCategoriesToShow = _listCategories,
                    NrOfLogEntries = nrOfLogEntries,
                    FileInfo = _openFileInfo
                };

                // Edit and zoom results go to LogDataFileEdit and leave the three file slots
                // untouched; a FilePos outside 1 to 3 stores nothing.
                if (_openFileInfo.EditMode || _openFileInfo.ZoomMode)
                {
                    _viewModel.LogDataFileEdit = logDataFile;
                }
                else
                {
                    logDataFile.FileInfo.EditMode = false;

                    switch (_openFileInfo.FilePos)
                    {
                        case 1:
                            // Reloaded is true when the same file name is loaded again into the
                            // slot it already occupies.
                            logDataFile.Reloaded = _openFileInfo.FileName == _viewModel.LogDataFile1.FileInfo.FileName;
                            _viewModel.LogDataFile1 = logDataFile;
                            break;
                        case 2:
                            logDataFile.Reloaded = _openFileInfo.FileName == _viewModel.LogDataFile2.FileInfo.FileName;
                            _viewModel.LogDataFile2 = logDataFile;
                            break;
                        case 3:
                            logDataFile.Reloaded = _openFileInfo.FileName == _viewModel.LogDataFile3.FileInfo.FileName;
                            _viewModel.LogDataFile3 = logDataFile;
                            break;
                    }

                    // Only a reload-button click that reloads the same file puts the timeline
                    // Y-axis scale on the right; every other load puts it on the left.
                    if (logDataFile.FileInfo.IsReloadButtonClick && logDataFile.Reloaded)
                    {
                        ((MainViewModel)_viewModel).TimelineYAxisScaleLocation = AxisLocation.Right;
                    }
                    else
                    {
                        ((MainViewModel)_viewModel).TimelineYAxisScaleLocation = AxisLocation.Left;
                    }
                }
            }
        }

        /// <summary>
        /// The first call only records its timestamp as _startTime and returns it unshifted. Later
        /// calls return _initDateTime plus the time since that first timestamp, so values T and T +
        /// 5 s give the reference and the reference + 5 s.
        /// </summary>
        private DateTime ConvertToDateTime(string timerStr)
        {
            DateTime result = Convert.ToDateTime(timerStr);

            if (_startTimeInitialized)
            {
                result = _initDateTime.Add(result.Subtract(_startTime));
            }
            else
            {
                _startTime = result;
                _startTimeInitialized = true;
            }
            return result;
        }
    }
}
