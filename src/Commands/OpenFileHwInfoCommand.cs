/*
 * Loads a comma-separated sensor log, either read fresh from disk or taken from lines kept by an
 * earlier load, and turns it into per-column time series plus per-value counts on the shared view
 * model. Execute picks the source and copies the raw lines into a working list.
 * GetLogFileCategories then strips the header, an optional sensor footer and an optional trailing
 * header line, and records which of three timestamp layouts is in use. GetLogFileData parses every
 * remaining row. The fields carry state between these steps, so they must run in that order within
 * one Execute call, and the result lands in the edit slot or in file slot 1, 2 or 3.
 */
using LogViewer.ViewModels;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Input;

namespace LogViewer.Commands
  {
  public class OpenFileHwInfoCommand : ICommand
    {
    #region Private Members
    /// <summary>
    /// Receives the parsed result; its LogDataDurationMax also scales the thinning factor when
    /// several files are open.
    /// </summary>
    private readonly CoreViewModel _viewModel;
    /// <summary>
    /// Working copy that loses its header and footer rows; _allLogLinesOrg stays intact so edit and
    /// range reloads can parse the same lines again without touching the disk.
    /// </summary>
    private List<string> _allLogLines;
    private List<string> _allLogLinesOrg;
    /// <summary>
    /// Value-column names after the timestamp columns; the last field of the header is excluded as
    /// the comment column.
    /// </summary>
    private List<string> _listCategories = new List<string>();
    /// <summary>
    /// Sensor name per value column, taken from a footer row or from "sensor|column" headers; null
    /// when neither exists, in which case MakeCategoriesUnique falls back to numbering.
    /// </summary>
    private List<string> _listSensors;
    private CoreViewModel.OpenFileInfo _openFileInfo;
    /// <summary>
    /// True only when this Execute read from disk; then no time-range filter applies and the
    /// results are written back into _openFileInfo.
    /// </summary>
    private bool _fileIsRead;
    /// <summary>
    /// Number of value columns each row is expected to carry; shorter rows are padded up to it.
    /// </summary>
    private int _nrOfCategories;
    /// <summary>
    /// Timestamp columns plus the trailing comment column, so 3 for split date/time layouts and 2
    /// for the single Date/Time layout.
    /// </summary>
    private int _nrOfNonCategories;
    /// <summary>
    /// Index of the first value field: 2 when date and time are separate fields, 1 for one combined
    /// Date/Time field.
    /// </summary>
    private int _firstCategoryPos;
    private bool _commaIsDoubleSeparator;
    /// <summary>
    /// After GetLogFileCategories runs on a log of more than one line, exactly one of these three
    /// flags is true, or an exception has been thrown.
    /// </summary>
    private bool _isOldDateTimeFormat;
    private bool _isNewDateTimeFormat;
    private bool _isNewOnlyOneHeaderAndNoFooterFormat;
    #endregion

    #region Constructors
    public OpenFileHwInfoCommand(CoreViewModel viewModel)
      {
      _viewModel = viewModel;
      }
    #endregion

    #region ICommand Members
    public bool CanExecute(object parameter)
      {
      return true;
      }

    public event EventHandler CanExecuteChanged;

    /// <summary>
    /// Edit and start/end-time runs reuse the lines stored by an earlier read; any other run reads
    /// the file again from disk.
    /// </summary>
    public void Execute(object parameter)
      {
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
        // A parameter of any other type is treated as fatal; callers must pass an OpenFileInfo.
        throw new Exception("Sorry, something went wrong -> restart application !");
        }

      // Copying here keeps the stored original lines unchanged while the header and footer rows
      // are removed below.
      _allLogLines = new List<string>(_allLogLinesOrg);
      GetLogFileCategories();
      GetLogFileData();
      }
    #endregion

    #region Methods
    private void ReadLogFile()
      {
      // FileShare.ReadWrite lets the log be opened while another process still has it open for
      // writing; lines are decoded with the Windows-1252 code page and stored untrimmed.
      using (StreamReader streamReader = new StreamReader(new FileStream(_openFileInfo.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.GetEncoding(1252)))
        {
        while (!streamReader.EndOfStream)
          {
          _allLogLinesOrg.Add(streamReader.ReadLine());
          }
        }
      }

    /// <summary>
    /// Example: header "Date,Time,A,B," splits into five fields, the last one empty; this is the
    /// old layout, value columns start at 2, and the categories become A and B.
    /// </summary>
    private void GetLogFileCategories()
      {
      // categories, delimited by comma
      // can be in file (1st line) or as last line added at end of file
      if (_allLogLines.Count > 1)
        {
        List<string> listCategories = SplitLogFileCategories(_allLogLines[0]);
        _isOldDateTimeFormat = false;
        _isNewDateTimeFormat = false;
        _isNewOnlyOneHeaderAndNoFooterFormat = false;
        int listCategoriesCount = listCategories.Count;
        // Old layout needs at least four fields so that at least one value column sits between the
        // two timestamp fields and the comment field.
        if (listCategoriesCount > 3 && listCategories[0].Equals("Date") && listCategories[1].Equals("Time"))
          {
          // old format has two columns (with quotation marks) for timestamp entries
          _isOldDateTimeFormat = true;
          // When both the first and the second-to-last value headers contain '|', the headers are
          // taken to be "sensor|column" pairs in a single header with no footer.
          if (listCategories[2].Contains("|") && listCategories[listCategoriesCount - 2].Contains("|"))
            {
            _isNewOnlyOneHeaderAndNoFooterFormat = true;
            _isOldDateTimeFormat = false;
            }
          }

        if (!_isOldDateTimeFormat && !_isNewOnlyOneHeaderAndNoFooterFormat && listCategoriesCount > 2 && listCategories[0].Equals("Date/Time"))
          {
          // new format HWINFO has two columns (without quotation marks) for timestamp entries
          _isNewDateTimeFormat = true;
          }

        if (!_isOldDateTimeFormat && !_isNewDateTimeFormat && !_isNewOnlyOneHeaderAndNoFooterFormat)
          {
          throw new Exception("Sorry, log-file doesn't contain any timing information"
                             + "\r\n-> check your HWINFO logging configuration !"
                             + "\r\n\r\nEspecially check the following configuration values:"
                             + "\r\n - HWINFO64 Sensor Settings"
                             + "\r\n -- General"
                             + "\r\n --- Decimal  Separator           -> must be set to point ."
                             + "\r\n --- Logging Separator (CSV) -> must be set to comma ,");
          }

        _firstCategoryPos = _isOldDateTimeFormat || _isNewOnlyOneHeaderAndNoFooterFormat ? 2 : 1;
        // Reached when the header holds nothing beyond its timestamp fields.
        if (listCategoriesCount <= _firstCategoryPos)
          {
          throw new Exception("Sorry, log-file doesn't contain any logging information"
                             + "\r\n-> check your HWINFO logging configuration !"
                             + "\r\n\r\nEspecially check the following configuration values:"
                             + "\r\n - HWINFO64 Sensor Settings"
                             + "\r\n -- General"
                             + "\r\n --- Decimal  Separator           -> must be set to point ."
                             + "\r\n --- Logging Separator (CSV) -> must be set to comma ,");
          }

        _listCategories = new List<string>();
        // The loop stops before the last field, which is the comment column; quotes and
        // surrounding spaces are removed from each name.
        for (int i = _firstCategoryPos; i < listCategoriesCount - 1; i++)
          {
          _listCategories.Add(listCategories[i].Replace("\"", "").Trim());
          }

        _allLogLines.RemoveRange(0, 1);

        _listSensors = null;
        // '&&' binds tighter than '||', so each footer test is paired with its layout: the old
        // layout's footer starts with two empty fields, the new layout's with one, keeping sensor
        // names aligned with the header positions.
        if (_allLogLines[_allLogLines.Count - 1].StartsWith(",,") && _isOldDateTimeFormat
            || _allLogLines[_allLogLines.Count - 1].StartsWith(",") && _isNewDateTimeFormat)
          {
          List<string> listSensors = SplitLogFileCategories(_allLogLines[_allLogLines.Count - 1]);
          _listSensors = new List<string>();
          for (int i = _firstCategoryPos; i < listSensors.Count - 1; i++)
            {
            _listSensors.Add(listSensors[i].Replace("\"", "").Trim());
            }

          _allLogLines.RemoveRange(_allLogLines.Count - 1, 1);
          }
        else if (_isNewOnlyOneHeaderAndNoFooterFormat)
          {
          _listSensors = new List<string>();
          List<string> listCategoriesNew = new List<string>();
          foreach (string category in _listCategories)
            {
            string[] values = category.Split('|');
            _listSensors.Add(values[0].Trim());
            listCategoriesNew.Add(values[1].Trim());
            }

          _listCategories = listCategoriesNew;
          }

        // Runs before _nrOfCategories is taken; the renaming changes names but never the count.
        MakeCategoriesUnique();
        _nrOfCategories = _listCategories.Count;
        if (_allLogLines[_allLogLines.Count - 1].StartsWith("Date,Time") && _isOldDateTimeFormat
            || _allLogLines[_allLogLines.Count - 1].StartsWith("Date/Time") && _isNewDateTimeFormat)
          {
          List<string> listCategoriesWithComment = SplitLogFileCategories(_allLogLines[_allLogLines.Count - 1]);
          if (listCategoriesWithComment.Count > listCategoriesCount)
            {
            for (int i = listCategoriesCount; i < listCategoriesWithComment.Count; i++)
              {
              _listCategories.Add(listCategoriesWithComment[i - 1].Replace("\"", "").Trim());
              }

            _nrOfCategories = _listCategories.Count;
            }

          _allLogLines.RemoveRange(_allLogLines.Count - 1, 1);
          }

        // For example, the old layout gives 2 + 1 = 3, so a full row has 3 + _nrOfCategories
        // fields.
        _nrOfNonCategories = _firstCategoryPos + 1; // 2 or +1 entries before categories + last comment
        }
      }

    /// <summary>
    /// Renames repeated column names in place. Example: ["Temp","Temp","Load"] with sensors
    /// ["CPU","GPU","CPU"] becomes "Temp @ CPU", "Temp @ GPU", "Load". With no sensors it becomes
    /// "Temp - Data 1", "Temp - Data 2", "Load".
    /// </summary>
    private void MakeCategoriesUnique()
      {
      HashSet<string> categoryNames = new HashSet<string>();
      HashSet<string> categoryNamesDouble = new HashSet<string>();

      foreach (string categoryName in _listCategories)
        {
        if (categoryNames.Contains(categoryName))
          {
          categoryNamesDouble.Add(categoryName);
          }

        categoryNames.Add(categoryName);
        }

      if (categoryNamesDouble.Count == 0)
        {
        // OK, everything is unique
        return;
        }

      if (_listSensors != null)
        {
        for (int i = 0; i < _listCategories.Count; i++)
          {
          // Columns past the end of a shorter sensor list keep their name and fall through to
          // numbering if still repeated.
          if (categoryNamesDouble.Contains(_listCategories[i]) && _listSensors.Count > i)
            {
            _listCategories[i] = _listCategories[i] + " @ " + _listSensors[i];
            }
          }

        // Checks the names again, because adding sensor names may still leave repeats, e.g. two
        // columns of the same sensor.
        categoryNames.Clear();
        categoryNamesDouble.Clear();
        foreach (string categoryName in _listCategories)
          {
          if (categoryNames.Contains(categoryName))
            {
            categoryNamesDouble.Add(categoryName);
            }

          categoryNames.Add(categoryName);
          }

        // OK, everything is unique
        if (categoryNamesDouble.Count == 0)
          {
          return;
          }
        }

      // Problem: We have doubles in stored categories
      // solution (for all doubles):
      // -> add ' - Data x' to double category entries
      // -> log-file: 2 numbers for same NAME of category
      // -> so solution (in diagram): 2 (or more) different diagrams for 1 category (as sub-parts with ' - Data x' added)
      //    1 diagram (for each different category - name)
      //    with 2 (or more) parts to render (PlotSeries) diagram above another
      Dictionary<string, int> doubleCategories = new Dictionary<string, int>();
      // Numbers repeats in file order, counting separately for each name; names that occur only
      // once are left unchanged.
      for (int i = 0; i < _listCategories.Count; i++)
        {
        string doubleName = _listCategories[i];
        if (categoryNamesDouble.Contains(doubleName))
          {
          if (doubleCategories.ContainsKey(doubleName))
            {
            int newCount = doubleCategories[doubleName] + 1;
            _listCategories[i] = _listCategories[i] + " - Data " + newCount.ToString();
            doubleCategories[doubleName] = newCount;
            }
          else
            {
            _listCategories[i] = _listCategories[i] + " - Data 1";
            doubleCategories.Add(doubleName, 1);
            }
          }
        }
      }

    private List<string> SplitLogFileCategories(string lineWithCategories)
      {
      // Each match is one field: either the text between quotes that is followed by a comma or
      // line end, or an unquoted run between commas. Empty fields yield empty strings, so ",,A"
      // gives "", "", "A" and positions stay aligned with the header.
      var matches = new Regex("((?<=\")[^\"]*(?=\"(,|$)+)|(?<=,|^)[^,\"]*(?=,|$))").Matches(lineWithCategories).Cast<object>();
      return new List<string>(matches.Select(match => match.ToString()));
      }

    private void GetLogFileData()
      {
      // necessary for .Net double parsing
      Thread.CurrentThread.CurrentCulture = CoreViewModel.UsedCultureInfo;

      double valueTest;
      // Parsing "5.0" with the culture just set shows whether that culture uses a point decimal
      // separator; if not, points in the values are turned into commas before parsing.
      double.TryParse("5.0", out valueTest);
      if (valueTest == 5.0)
        {
        _commaIsDoubleSeparator = false;
        }
      else
        {
        _commaIsDoubleSeparator = true;
        }

      int listCategoriesCount = _listCategories.Count;
      List<DateTime> timestamps = new List<DateTime>(_allLogLines.Count);
      List<List<double>> logDataTimeline = new List<List<double>>(listCategoriesCount);
      List<SortedDictionary<double, int>> statisticValues = new List<SortedDictionary<double, int>>(listCategoriesCount);
      for (int i = 0; i < listCategoriesCount; i++)
        {
        logDataTimeline.Add(new List<double>());
        statisticValues.Add(new SortedDictionary<double, int>());
        }

      // Ticks are measured from DateTimeReference, so durations are stored as DateTime offsets
      // from that reference; the factor is the share of the full timeline being loaded, and 1.0
      // means all of it.
      double factorSetToDurationTime = 1.0;
      long ticksReference = CoreViewModel.DateTimeReference.Ticks;
      long setTicks = _openFileInfo.SetDuration.Ticks - ticksReference;
      long maxTicks = _openFileInfo.FileDuration.Ticks - ticksReference;
      // A range reload with a single file compares the set duration to this file's duration; with
      // several files it compares to the longest file, unless the set duration exceeds that.
      if (!_fileIsRead && !_openFileInfo.EditMode && !_openFileInfo.ZoomMode)
        {
        if (CoreViewModel.IsOnlyOneLogFile)
          {
          factorSetToDurationTime = (double)setTicks / maxTicks;
          }
        else
          {
          long maxTicksAllFiles = _viewModel.LogDataDurationMax.Ticks - ticksReference;
          if (setTicks > maxTicksAllFiles)
            {
            factorSetToDurationTime = (double)setTicks / maxTicks;
            }
          else
            {
            factorSetToDurationTime = (double)setTicks / maxTicksAllFiles;
            }
          }
        }
      else if (_openFileInfo.ZoomMode)
        {
        factorSetToDurationTime = (double)setTicks / maxTicks;
        }

      // Keeps about 2000 points on the timeline. Example: 10000 lines at factor 1.0 give 10000 /
      // 2000 + 1 = 6, so rows 0, 6, 12, and so on are kept; at factor 0.1 the integer division
      // gives 0 + 1 = 1, so every row is kept.
      int fineFactor = (Convert.ToInt32(_allLogLines.Count * factorSetToDurationTime) / 2000) + 1;

      // performance reason: to re-use reference time parametered in a loop (for each log file)
      DateTime timestampReference = CoreViewModel.DateTimeReference;
      // With one row or none, nothing is parsed and no slot on the view model is updated.
      if (_allLogLines.Count > 1)
        {
        // 'DateTime.ParseExact()' doesn't work with culture info passed and .Net (4.6.1) -> seems to be a bug in .Net ?
        string[] firstSplit = _allLogLines[0].Split(',');
        DateTime firstTimeStamp;
        if (_isOldDateTimeFormat || _isNewOnlyOneHeaderAndNoFooterFormat)
          {
          firstTimeStamp = Convert.ToDateTime(string.Format("{0} {1}", firstSplit[0], firstSplit[1]));
          }
        else
          {
          firstTimeStamp = Convert.ToDateTime(firstSplit[0]);
          }

        // new log files have also unit names like 'MHz', 'C', '%V' (after values) in log data -> remove them before parsing into double
        bool hasUnitNames = false;
        // The check uses only the first row's first value field, e.g. "3600 MHz"; when it finds a
        // space, every value in the file is cut at its first space.
        if (firstSplit[_firstCategoryPos].Trim().Contains(" "))
          {
          hasUnitNames = true;
          }

        DateTime startTimeRange;
        DateTime endTimeRange;
        bool cutRangeNeeded = false;
        // Fresh reads and edits use bounds wide enough that no row is filtered out.
        if (_fileIsRead || _openFileInfo.EditMode)
          {
          startTimeRange = new DateTime(1999, 1, 1);
          endTimeRange = new DateTime(2999, 1, 1);
          }
        else
          {
          startTimeRange = _openFileInfo.SetStartTime;
          endTimeRange = _openFileInfo.SetEndTime;
          // Example: when the start is reference + 5 min, a row at reference + 7 min is moved to
          // reference + 2 min, so the cut range begins at the reference.
          if (!_openFileInfo.ZoomMode && startTimeRange != CoreViewModel.DateTimeReference)
            {
            // we need to re-calculate timestamp values
            cutRangeNeeded = true;
            }
          }

        int nrOfLogEntries = 0;
        for (int nrLine = 0; nrLine < _allLogLines.Count; nrLine++)
          {
          List<string> valuesPerLine = new List<string>(_allLogLines[nrLine].Split(','));
          // HWINFO strange behaviour: sometimes it only writes timestamp and 1 value -> so we need to add some values
          if (valuesPerLine.Count - _nrOfNonCategories < _nrOfCategories)
            {
            // make last one to value '0' instead of ''
            valuesPerLine[valuesPerLine.Count - 1] = "0";
            for (int i = valuesPerLine.Count - _nrOfNonCategories + 1; i < _nrOfCategories; i++)
              {
              // add missing entries with '0' value
              valuesPerLine.Add("0");
              }

            // add missing comment entry
            valuesPerLine.Add("");
            }

          // Rows without any value field are skipped entirely, so they add no timestamp, count or
          // statistic.
          if (valuesPerLine.Count > _firstCategoryPos)
            {
            // Thinning is based on the row's position in the file, so filtered-out rows still take
            // part in the spacing.
            bool doFineFactor = nrLine % fineFactor == 0;
            // This is read before the current row is added, so it tells whether an earlier value
            // exists to fall back on.
            bool timestampsHaveEntries = timestamps.Count > 0;
            DateTime timestamp;
            if (_isOldDateTimeFormat || _isNewOnlyOneHeaderAndNoFooterFormat)
              {
              timestamp = timestampReference.Add(Convert.ToDateTime(string.Format("{0} {1}", valuesPerLine[0], valuesPerLine[1])).Subtract(firstTimeStamp));
              }
            else
              {
              timestamp = timestampReference.Add(Convert.ToDateTime(valuesPerLine[0]).Subtract(firstTimeStamp));
              }

            if (!_fileIsRead)
              {
              // Rows outside the set range are dropped before they reach the counts and
              // statistics.
              if (timestamp < startTimeRange || timestamp > endTimeRange)
                {
                continue;
                }

              if (cutRangeNeeded)
                {
                timestamp = new DateTime(CoreViewModel.DateTimeReference.Ticks + timestamp.Ticks - startTimeRange.Ticks);
                }
              }

            // we use fine factor because we have too much data (in GUI shows like black screen) and so need to have less data
            if (doFineFactor)
              {
              // Timestamps and every timeline list are added under the same condition, so their
              // lengths always match.
              timestamps.Add(timestamp);
              }

            // Counts every row in range, including rows left off the timeline by thinning.
            nrOfLogEntries++;
            for (int catPos = _firstCategoryPos; catPos < _nrOfCategories + _firstCategoryPos; catPos++)
              {
              List<double> timelineValues = logDataTimeline[catPos - _firstCategoryPos];
              SortedDictionary<double, int> statisticValue = statisticValues[catPos - _firstCategoryPos];
              string valueToParse = valuesPerLine[catPos].Trim();
              double value;
              if (hasUnitNames)
                {
                int cutPos = valueToParse.IndexOf(' ');
                if (cutPos > 0)
                  {
                  valueToParse = valueToParse.Substring(0, cutPos);
                  }
                }

              // e.g. convert GPU-Z log files 'no/yes' values to 0 and 1
              if (!double.TryParse(_commaIsDoubleSeparator ? valueToParse.Replace('.', ',') : valueToParse, out value))
                {
                if (valueToParse.ToLower() == "no")
                  {
                  value = 0.0;
                  }
                else if (valueToParse.ToLower() == "yes")
                  {
                  value = 1.0;
                  }
                else if (timestampsHaveEntries)
                  {
                  // for HWINFO Min/Max and other values
                  value = timelineValues[timelineValues.Count - 1];
                  }
                else
                  {
                  value = 0.0;
                  }
                }

              // we use fine factor because we have too much data (in GUI shows like black screen) and so need to have less data
              if (doFineFactor)
                {
                timelineValues.Add(value);
                }

              // for min, max, average
              if (statisticValue.ContainsKey(value))
                {
                statisticValue[value]++;
                }
              else
                {
                statisticValue.Add(value, 1);
                }
              }
            }
          }

        if (_fileIsRead)
          {
          // difference between read log file and new set editor log file
          _openFileInfo.AllLogLinesOrg = _allLogLinesOrg;
          _openFileInfo.SetStartTime = CoreViewModel.DateTimeReference;
          _openFileInfo.SetEndTime = timestamps[timestamps.Count - 1];
          _openFileInfo.SetDuration = timestamps[timestamps.Count - 1];
          _openFileInfo.FileDuration = timestamps[timestamps.Count - 1];
          string fileName = new FileInfo(_openFileInfo.FileName).Name;
          // Strips only the last extension; a name whose only dot is its first character is kept
          // whole.
          if (fileName.LastIndexOf('.') > 0)
            {
            _openFileInfo.FileNameOnly = fileName.Substring(0, fileName.LastIndexOf('.'));
            }
          else
            {
            _openFileInfo.FileNameOnly = fileName;
            }
          }

        // Sorted copy for display; _listCategories keeps file order, which is the order the
        // timeline and statistic lists follow.
        List<string> listCategoriesToShow = new List<string>(_listCategories.ToArray());
        listCategoriesToShow.Sort();
        CoreViewModel.LogDataFile logDataFile = new CoreViewModel.LogDataFile
          {
          LogDataTimestamp = timestamps,
          LogDataTimeline = logDataTimeline,
          LogDataStatistic = statisticValues,
          LogCategories = _listCategories,
          LogCategoriesToShow = listCategoriesToShow,
          NrOfLogEntries = nrOfLogEntries,
          FileInfo = _openFileInfo
          };
        // difference between read log file and new set editor log file
        if (_openFileInfo.EditMode || _openFileInfo.ZoomMode)
          {
          // Edit and zoom results go only to the edit slot and leave the file slots unchanged.
          _viewModel.LogDataFileEdit = logDataFile;
          }
        else
          {
          logDataFile.FileInfo.EditMode = false;
          // Reloaded is true when the slot already held the same file name; a FilePos outside 1 to
          // 3 leaves the result unassigned.
          switch (_openFileInfo.FilePos)
            {
            case 1:
              logDataFile.Reloaded = _openFileInfo.FileName == _viewModel.LogDataFile1.FileInfo.FileName;
              _viewModel.LogDataFile1 = logDataFile;
              break;
            case 2:
              logDataFile.Reloaded = _openFileInfo.FileName == _viewModel.LogDataFile2.FileInfo.FileName;
              _viewModel.LogDataFile2 = logDataFile;
              break;
            case 3: // max
              logDataFile.Reloaded = _openFileInfo.FileName == _viewModel.LogDataFile3.FileInfo.FileName;
              _viewModel.LogDataFile3 = logDataFile;
              break;
            }

          // Workaround for XAML to recognize new diagram (due to reload)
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
    #endregion
    }
  }
