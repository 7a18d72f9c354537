/*
 * Lets the user choose a reload span, either as the last N minutes or by marking start and end on
 * a per-category chart that can be zoomed. Times are kept as DateTime values offset from
 * DateTimeReference, so an offset or a duration is the value's ticks minus the reference ticks. A
 * Set button picks a mode. Pointer moves over the plot area then turn the X position into a time
 * and move that marker line, and a left click fixes it. Zoom runs the main view model's open
 * command for a padded section and redraws from the result. OK leaves the span in SetStartTime,
 * SetEndTime and SetDuration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Input;
using System.Windows.Media;
using LogViewer.Helpers;
using LogViewer.Models;
using LogViewer.ViewModels;
using static LogViewer.ViewModels.CoreViewModel;

namespace LogViewer.Views
{
    public partial class DefineTimePeriodWindow
    {
        private enum SetType { Undefined, StartTime, EndTime }
        /// <summary>
        /// Chooses which marker the next pointer move changes; Undefined makes moves and clicks
        /// over the chart do nothing.
        /// </summary>
        private SetType _setMode;

        private readonly object _dataContext;
        private readonly OpenFileInfo _openFileInfo;
        private readonly LogDataFile _logFileTotal;
        /// <summary>
        /// Starts as the whole file, is replaced by the zoomed data in DoZoom and is put back to
        /// the whole file by DoReset.
        /// </summary>
        private LogDataFile _logFileShown;
        private readonly TimelineModel _timelineModel;
        /// <summary>
        /// Lowest and highest value of the current category; the start and end marker lines are
        /// drawn from _min to _max.
        /// </summary>
        private double _min;
        private double _max;
        private readonly long _timeRefInTicks;
        /// <summary>
        /// Width of the time range across the plot area, and below it the offset of the range's
        /// left edge from the file start; together they map a pointer X position to a time.
        /// </summary>
        private long _actualDiagramDurationInTicks;
        private long _actualDiagramShiftTimeInTicks;

        /// <summary>
        /// A change to either time redraws its marker line through these callbacks, also when the
        /// value is set from code such as the swap in UpdateDuration.
        /// </summary>
        public static readonly DependencyProperty SetStartTimeProperty = DependencyProperty.Register(nameof(SetStartTime), typeof(DateTime), typeof(DefineTimePeriodWindow), new FrameworkPropertyMetadata(OnStartTimePropertyChanged));
        public static readonly DependencyProperty SetEndTimeProperty = DependencyProperty.Register(nameof(SetEndTime), typeof(DateTime), typeof(DefineTimePeriodWindow), new FrameworkPropertyMetadata(OnEndTimePropertyChanged));
        public static readonly DependencyProperty SetDurationProperty = DependencyProperty.Register(nameof(SetDuration), typeof(DateTime), typeof(DefineTimePeriodWindow), new UIPropertyMetadata());
        public static readonly DependencyProperty SetLastMinutesProperty = DependencyProperty.Register(nameof(SetLastMinutes), typeof(int), typeof(DefineTimePeriodWindow), new FrameworkPropertyMetadata(0, OnLastMinutesPropertyChanged));
        public static readonly DependencyProperty TimelineSeriesProperty = DependencyProperty.Register(nameof(TimelineSeries), typeof(IEnumerable), typeof(DefineTimePeriodWindow), new UIPropertyMetadata());
        public static readonly DependencyProperty TimelineStartProperty = DependencyProperty.Register(nameof(TimelineStart), typeof(IEnumerable), typeof(DefineTimePeriodWindow), new UIPropertyMetadata());
        public static readonly DependencyProperty TimelineEndProperty = DependencyProperty.Register(nameof(TimelineEnd), typeof(IEnumerable), typeof(DefineTimePeriodWindow), new UIPropertyMetadata());
        public static readonly DependencyProperty LogCategoriesProperty = DependencyProperty.Register(nameof(LogCategories), typeof(List<string>), typeof(DefineTimePeriodWindow), new UIPropertyMetadata());
        /// <summary>
        /// Indexes LogCategories, not the shown file's own category list, and is bound two-way to
        /// the combo box's SelectedIndex.
        /// </summary>
        public static readonly DependencyProperty LogCategorySelectedProperty = DependencyProperty.Register(nameof(LogCategorySelected), typeof(int), typeof(DefineTimePeriodWindow), new UIPropertyMetadata(0));
        public static readonly DependencyProperty TimelineColorProperty = DependencyProperty.Register(nameof(TimelineColor), typeof(Brush), typeof(DefineTimePeriodWindow), new UIPropertyMetadata());

        public DefineTimePeriodWindow(
            object dataContext,
            OpenFileInfo openFileInfo,
            LogDataFile logFile,
            List<string> logCategories,
            int logCategorySelected
        )
        {
            InitializeComponent();
            _setMode = SetType.Undefined;
            _dataContext = dataContext;
            _openFileInfo = openFileInfo;
            _logFileTotal = logFile;
            _logFileShown = logFile;
            _timelineModel = new TimelineModel();
            _timeRefInTicks = DateTimeReference.Ticks;
            _actualDiagramShiftTimeInTicks = 0;
            // The full file duration as ticks past the reference, so the first mapping spans the
            // whole file with no shift.
            _actualDiagramDurationInTicks = _logFileShown.FileInfo.FileDuration.Ticks - _timeRefInTicks;
            LogCategorySelected = logCategorySelected;
            LogCategories = logCategories;
        }

        public DateTime SetStartTime
        {
            get => (DateTime)GetValue(SetStartTimeProperty);
            set => SetValue(SetStartTimeProperty, value);
        }

        public DateTime SetEndTime
        {
            get => (DateTime)GetValue(SetEndTimeProperty);
            set => SetValue(SetEndTimeProperty, value);
        }

        public DateTime SetDuration
        {
            get => (DateTime)GetValue(SetDurationProperty);
            set => SetValue(SetDurationProperty, value);
        }

        public int SetLastMinutes
        {
            get => (int)GetValue(SetLastMinutesProperty);
            set => SetValue(SetLastMinutesProperty, value);
        }

        public IEnumerable TimelineSeries
        {
            get => (IEnumerable)GetValue(TimelineSeriesProperty);
            set => SetValue(TimelineSeriesProperty, value);
        }

        public IEnumerable TimelineStart
        {
            get => (IEnumerable)GetValue(TimelineStartProperty);
            set => SetValue(TimelineStartProperty, value);
        }

        public IEnumerable TimelineEnd
        {
            get => (IEnumerable)GetValue(TimelineEndProperty);
            set => SetValue(TimelineEndProperty, value);
        }

        public List<string> LogCategories
        {
            get => (List<string>)GetValue(LogCategoriesProperty);
            set => SetValue(LogCategoriesProperty, value);
        }

        public int LogCategorySelected
        {
            get => (int)GetValue(LogCategorySelectedProperty);
            set => SetValue(LogCategorySelectedProperty, value);
        }

        public Brush TimelineColor
        {
            get => (Brush)GetValue(TimelineColorProperty);
            set => SetValue(TimelineColorProperty, value);
        }

        private void OnLastMinutesTextBoxValueChanged(object sender, TextCompositionEventArgs e)
        {
            // Marks as handled any typed input that contains a character other than 0-9, so that
            // input never reaches the minutes box.
            e.Handled = new Regex("[^0-9]+").IsMatch(e.Text);
        }

        private static void OnLastMinutesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnStartTimePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DefineTimePeriodWindow window)
            {
                window.ShowStartLine();
            }
        }

        private static void OnEndTimePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DefineTimePeriodWindow window)
            {
                window.ShowEndLine();
            }
        }

        private void OnSetStartTime(object sender, RoutedEventArgs e)
        {
            _setMode = SetType.StartTime;
        }

        private void OnSetEndTime(object sender, RoutedEventArgs e)
        {
            _setMode = SetType.EndTime;
        }

        private void OnResetTimeWindow(object sender, RoutedEventArgs e)
        {
            DoReset();
        }

        private void OnResetLastMinutes(object sender, RoutedEventArgs e)
        {
            // Unlike the time-window reset, this also clears the minutes count.
            DoReset();
            SetLastMinutes = 0;
        }

        private void OnZoom(object sender, RoutedEventArgs e)
        {
            // A selection equal to the shown file's full duration gives nothing to zoom into.
            if (SetDuration == _logFileShown.FileInfo.FileDuration)
            {
                return;
            }
            DoZoom();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OnExecuteTimeWindow(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void OnExecuteLastMinutes(object sender, RoutedEventArgs e)
        {
            // The last-minutes tab computes its times only here, so the three time properties hold
            // the reload span when the dialog returns true.
            DialogResult = true;
            CalculateReloadTimes();
            Close();
        }

        private void OnLogCategoryDecreased(object sender, RoutedEventArgs e)
        {
            // Wraps around: from index 0 it goes to the last category. The new index updates the
            // bound combo box, whose SelectionChanged handler redraws the chart.
            if (LogCategorySelected > 0)
            {
                LogCategorySelected--;
            }
            else
            {
                LogCategorySelected = LogCategories.Count - 1;
            }
        }

        private void OnLogCategoryIncreased(object sender, RoutedEventArgs e)
        {
            // Wraps around: from the last category it goes back to index 0.
            if (LogCategorySelected < (LogCategories.Count - 1))
            {
                LogCategorySelected++;
            }
            else
            {
                LogCategorySelected = 0;
            }
        }

        private void OnLogCategoriesChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateDiagram();
        }

        private void OnLineSeriesMouseMove(object sender, MouseEventArgs e)
        {
            if (_setMode == SetType.Undefined)
            {
                return;
            }

            // The position is taken relative to the chart's PlotArea element so the axes and
            // legend do not shift the mapping.
            var plotArea = FindDescendantWithName((Chart)sender, "PlotArea");
            if (plotArea == null)
            {
                return;
            }

            var width = plotArea.ActualWidth;
            var pos = Mouse.GetPosition(plotArea);
            var timeTicks = Convert.ToInt64(_actualDiagramDurationInTicks * pos.X / width);
            // Example: with a 10-minute span (6,000,000,000 ticks), a 500-pixel plot and the
            // pointer at x = 250, the step above gives 3,000,000,000. This step takes off about
            // 14,634,146, and the division below gives about 3,000,066,178, which becomes 00:05:00
            // after the whole-second cut.
            timeTicks -= Convert.ToInt64(_actualDiagramDurationInTicks / 410.0);
            timeTicks = Convert.ToInt64(timeTicks / 0.9951);
            // Clamping keeps the marker inside the shown range when the pointer is left or right
            // of the plotted data.
            if (timeTicks < 0)
            {
                timeTicks = 0;
            }
            if (timeTicks > _actualDiagramDurationInTicks)
            {
                timeTicks = _actualDiagramDurationInTicks;
            }
            // Adds the zoom shift so the time counts from the file start, then drops fractions of
            // a second so markers and shown times stay on whole seconds.
            var pointInTime = new DateTime(_timeRefInTicks + _actualDiagramShiftTimeInTicks + timeTicks);
            pointInTime = new DateTime(pointInTime.Year, pointInTime.Month, pointInTime.Day, pointInTime.Hour, pointInTime.Minute, pointInTime.Second);

            switch (_setMode)
            {
                case SetType.StartTime:
                    SetStartTime = pointInTime;
                    break;
                case SetType.EndTime:
                    SetEndTime = pointInTime;
                    break;
            }
            // Passing true computes the duration without reordering the properties, so a marker
            // dragged past the other one keeps following the pointer.
            UpdateDuration(true);
        }

        private void OnLineSeriesMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_setMode == SetType.Undefined)
            {
                return;
            }
            // The click fixes the marker: start and end are swapped if they crossed, and clearing
            // the mode stops later moves from changing it.
            UpdateDuration(false);
            _setMode = SetType.Undefined;
        }

        private static FrameworkElement FindDescendantWithName(DependencyObject root, string name)
        {
            // Depth-first search in visual-tree order; returns the first element with the name, or
            // null when none matches.
            var count = VisualTreeHelper.GetChildrenCount(root);
            for (var i = 0; i < count; i++)
            {
                var child = (FrameworkElement)VisualTreeHelper.GetChild(root, i);
                if (child.Name == name)
                {
                    return child;
                }

                var descendant = FindDescendantWithName(child, name);
                if (descendant != null)
                {
                    return descendant;
                }
            }

            return null;
        }

        private void ShowStartLine()
        {
            // A marker is a two-point vertical line at the chosen time, so it has to be rebuilt
            // whenever _min or _max change.
            TimelineStart = new ChartingCollection<DateTime, double>
            {
                new ChartSet<DateTime, double>(SetStartTime, _min),
                new ChartSet<DateTime, double>(SetStartTime, _max)
            };
        }

        private void ShowEndLine()
        {
            TimelineEnd = new ChartingCollection<DateTime, double>
            {
                new ChartSet<DateTime, double>(SetEndTime, _min),
                new ChartSet<DateTime, double>(SetEndTime, _max)
            };
        }

        private void SetMinMaxValues(int logCategorySelectedInFile)
        {
            var valuesList = _logFileShown.LogDataTimeline[logCategorySelectedInFile];
            _min = valuesList.Min();
            _max = valuesList.Max();

            // A flat series would give a marker line of zero height, so the range is widened by
            // 10% each way; for example, 50 becomes 45 to 55, and a flat 0 becomes -1 to 1.
            if (object.Equals(_min, _max))
            {
                _min = _min == 0 ? -1 : _min - (_min * 0.1);
                _max = _max == 0 ? 1 : _max + (_max * 0.1);
            }
        }

        private void UpdateDuration(bool duringSetting)
        {
            long durationInTicks;
            if (duringSetting)
            {
                var from = SetStartTime;
                var to = SetEndTime;
                // While the marker is being set, the order is fixed only in locals, so the
                // duration is never negative and the markers themselves do not move.
                if (from > to)
                {
                    var temp = from;
                    from = to;
                    to = temp;
                }
                durationInTicks = to.Ticks - from.Ticks;
            }
            else
            {
                // After the click, the properties themselves are swapped, so SetStartTime is never
                // later than SetEndTime; each assignment redraws its line.
                if (SetStartTime > SetEndTime)
                {
                    var temp = SetStartTime;
                    SetStartTime = SetEndTime;
                    SetEndTime = temp;
                }
                durationInTicks = SetEndTime.Ticks - SetStartTime.Ticks;
            }
            // Stored as reference plus duration, like FileDuration; for example, a span from
            // 00:02:00 to 00:05:30 shows as 00:03:30.
            SetDuration = new DateTime(_timeRefInTicks + durationInTicks);
        }

        private void UpdateDiagram()
        {
            // The window's index becomes a name that is looked up in the shown file's category
            // list, because LogDataTimeline is indexed in the file's order.
            var logCategorySelected = LogCategories[LogCategorySelected];
            var logCategorySelectedInFile = _logFileShown.LogCategories.FindIndex(a => a == logCategorySelected);
            TimelineStart = null;
            TimelineEnd = null;
            TimelineSeries = _timelineModel.CalculateShowData(_logFileShown, logCategorySelectedInFile, false);
            // Must run before the marker lines are rebuilt, because their height comes from _min
            // and _max.
            SetMinMaxValues(logCategorySelectedInFile);
            ShowStartLine();
            ShowEndLine();
        }

        private void DoReset()
        {
            // Drops any zoomed data and selects the whole file again: start at the reference, end
            // and duration at the file duration, and no shift.
            _logFileShown = _logFileTotal;
            SetStartTime = DateTimeReference;
            SetEndTime = _logFileShown.FileInfo.FileDuration;
            SetDuration = _logFileShown.FileInfo.FileDuration;
            _actualDiagramShiftTimeInTicks = 0;
            _actualDiagramDurationInTicks = SetDuration.Ticks - _timeRefInTicks;
            UpdateDiagram();
        }

        private void DoZoom()
        {
            // Built from the original open request, not the shown data, so the section times count
            // from the start of the whole file. Start and end keep the original request's values
            // when the padding would run past either end.
            var openFileInfoZoomed = new OpenFileInfo
            {
                FileName = _openFileInfo.FileName,
                AllLogLinesOrg = _openFileInfo.AllLogLinesOrg,
                SetStartTime = _openFileInfo.SetStartTime,
                SetEndTime = _openFileInfo.SetEndTime,
                FileDuration = _openFileInfo.FileDuration,
                ZoomMode = true,
                UseStartEndTimes = true,
            };
            var sectionChanged = false;

            var fromInTicks = SetStartTime.Ticks - _timeRefInTicks;
            var toInTicks = SetEndTime.Ticks - _timeRefInTicks;
            // Pads the selection by a tenth of its duration on each side; for example, 00:02:00 to
            // 00:04:00 gives 12 seconds and a section from 00:01:48 to 00:04:12.
            var deltaInTicks = ((SetDuration.Ticks - _timeRefInTicks) / 10);
            var beginInTicks = fromInTicks - deltaInTicks;
            if (beginInTicks > 0)
            {
                openFileInfoZoomed.SetStartTime = new DateTime(_timeRefInTicks + beginInTicks);
                sectionChanged = true;
            }
            var endInTicks = toInTicks + deltaInTicks;
            if (endInTicks < (_openFileInfo.FileDuration.Ticks - _timeRefInTicks))
            {
                openFileInfoZoomed.SetEndTime = new DateTime(_timeRefInTicks + endInTicks);
                sectionChanged = true;
            }

            // If neither padded bound lies inside the file, nothing is reopened and the chart
            // stays unchanged.
            if (sectionChanged)
            {
                openFileInfoZoomed.SetDuration = new DateTime(_timeRefInTicks + (openFileInfoZoomed.SetEndTime.Ticks - openFileInfoZoomed.SetStartTime.Ticks));
                ((MainViewModel)_dataContext).OpenFileCommand.Execute(openFileInfoZoomed);
                var logFileCurrEdit = ((MainViewModel)_dataContext).LogDataFileEdit;
                // The zoomed data is used only if it has more than two timestamps. The shift then
                // becomes the section's start offset, and the width runs from its first to its
                // last timestamp, so pointer mapping follows the new range.
                if (logFileCurrEdit.LogDataTimestamp.Count > 2)
                {
                    _logFileShown = logFileCurrEdit;
                    _actualDiagramShiftTimeInTicks = openFileInfoZoomed.SetStartTime.Ticks - _timeRefInTicks;
                    _actualDiagramDurationInTicks = _logFileShown.LogDataTimestamp[_logFileShown.LogDataTimestamp.Count - 1].Ticks - _logFileShown.LogDataTimestamp[0].Ticks;
                    UpdateDiagram();
                }
            }
        }

        private void CalculateReloadTimes()
        {
            // Starts from the whole file; if N is above 0, the start moves to N minutes before the
            // end. For example, a 30-minute file with N = 10 gives 00:20:00 to 00:30:00 and a
            // duration of 00:10:00. If N is 0, or N minutes reach to or past the file start, the
            // whole file is kept.
            SetStartTime = DateTimeReference;
            SetEndTime = _logFileShown.FileInfo.FileDuration;
            SetDuration = _logFileShown.FileInfo.FileDuration;
            if (SetLastMinutes > 0)
            {
                var start = SetEndTime.AddMinutes(-SetLastMinutes);
                if (start > SetStartTime)
                {
                    SetStartTime = start;
                    SetDuration = DateTimeReference.AddMinutes(SetLastMinutes);
                }
            }
        }
    }
}
