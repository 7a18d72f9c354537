/*
 * STAND-IN for the charting toolkit assembly System.Windows.Controls.DataVisualization.Toolkit,
 * which no package registry serves. It holds only the members that Generic Log Viewer's code and
 * XAML use, written from those callers. It DRAWS NOTHING: a chart keeps its series as logical
 * children (so they inherit the DataContext and their bindings work) and a value axis that XAML
 * sets on line series maps a position onto the range of their data, but no chart, series or axis
 * is rendered. On Windows
 * the real toolkit assembly takes its place.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Markup;

namespace System.Windows.Controls.DataVisualization
{
    public enum Unit
    {
        Pixels
    }

    public struct UnitValue
    {
        public UnitValue(double value, Unit unit)
        {
            Value = value;
            Unit = unit;
        }

        public double Value { get; }

        public Unit Unit { get; }
    }
}

namespace System.Windows.Controls.DataVisualization.Charting
{
    public enum AxisOrientation
    {
        Y
    }

    public enum AxisLocation
    {
        Left,
        Right
    }

    public interface ISeriesHost
    {
    }

    public interface IRangeAxis
    {
        IComparable GetValueAtPosition(UnitValue position);
    }

    /// <summary>
    /// Value axis of the line series that use it: a position in pixels, counted up from the bottom
    /// of the series, is mapped linearly onto the range from the smallest to the largest dependent
    /// value of all those series.
    /// </summary>
    public class LinearAxis : IRangeAxis
    {
        private readonly List<Series> _series = new List<Series>();

        public AxisOrientation Orientation { get; set; }

        public AxisLocation Location { get; set; }

        internal void Register(Series series)
        {
            _series.Add(series);
        }

        public IComparable GetValueAtPosition(UnitValue position)
        {
            double[] values = _series.SelectMany(series => series.GetDependentValues()).ToArray();
            double height = _series.Select(series => series.ActualHeight).DefaultIfEmpty().Max();
            if (values.Length == 0 || height <= 0)
                return 0.0;

            double min = values.Min();
            double max = values.Max();
            return min + (max - min) * position.Value / height;
        }
    }

    public abstract class Series : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(Series));
        public static readonly DependencyProperty IndependentValuePathProperty =
            DependencyProperty.Register(nameof(IndependentValuePath), typeof(string), typeof(Series));
        public static readonly DependencyProperty DependentValuePathProperty =
            DependencyProperty.Register(nameof(DependentValuePath), typeof(string), typeof(Series));
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(object), typeof(Series));
        public static readonly DependencyProperty DataPointStyleProperty =
            DependencyProperty.Register(nameof(DataPointStyle), typeof(Style), typeof(Series));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string IndependentValuePath
        {
            get => (string)GetValue(IndependentValuePathProperty);
            set => SetValue(IndependentValuePathProperty, value);
        }

        public string DependentValuePath
        {
            get => (string)GetValue(DependentValuePathProperty);
            set => SetValue(DependentValuePathProperty, value);
        }

        public object Title
        {
            get => GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public Style DataPointStyle
        {
            get => (Style)GetValue(DataPointStyleProperty);
            set => SetValue(DataPointStyleProperty, value);
        }

        /// <summary>
        /// The chart the series belongs to; null while the series is taken off its chart.
        /// </summary>
        public ISeriesHost SeriesHost { get; set; }

        /// <summary>
        /// The items' values named by DependentValuePath, as numbers.
        /// </summary>
        internal IEnumerable<double> GetDependentValues()
        {
            if (ItemsSource == null || string.IsNullOrEmpty(DependentValuePath))
                return Enumerable.Empty<double>();

            return ItemsSource.Cast<object>()
                .Select(item => Convert.ToDouble(item.GetType().GetProperty(DependentValuePath).GetValue(item)));
        }
    }

    public class LineSeries : Series
    {
        private IRangeAxis _dependentRangeAxis;

        /// <summary>
        /// Null unless set, from XAML; a LinearAxis set here takes this series' values into its range.
        /// </summary>
        public IRangeAxis DependentRangeAxis
        {
            get => _dependentRangeAxis;
            set
            {
                _dependentRangeAxis = value;
                (value as LinearAxis)?.Register(this);
            }
        }
    }

    public class BarSeries : Series
    {
    }

    /// <summary>
    /// Series written inside a chart in XAML go into Series; each becomes a logical child of the
    /// chart and gets the chart as its SeriesHost.
    /// </summary>
    [ContentProperty(nameof(Series))]
    public class Chart : Control, ISeriesHost
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(object), typeof(Chart));
        public static readonly DependencyProperty PlotAreaStyleProperty =
            DependencyProperty.Register(nameof(PlotAreaStyle), typeof(Style), typeof(Chart));

        private readonly ObservableCollection<Series> _series = new ObservableCollection<Series>();

        public Chart()
        {
            _series.CollectionChanged += OnSeriesChanged;
        }

        public Collection<Series> Series => _series;

        public object Title
        {
            get => GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public Style PlotAreaStyle
        {
            get => (Style)GetValue(PlotAreaStyleProperty);
            set => SetValue(PlotAreaStyleProperty, value);
        }

        protected override IEnumerator LogicalChildren => _series.GetEnumerator();

        private void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (Series series in e.OldItems ?? new Series[0])
            {
                RemoveLogicalChild(series);
                series.SeriesHost = null;
            }

            foreach (Series series in e.NewItems ?? new Series[0])
            {
                AddLogicalChild(series);
                series.SeriesHost = this;
            }
        }
    }
}
