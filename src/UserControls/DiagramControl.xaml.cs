/*
 * Turns dependency properties set by the host, and events from its own DiagramViewModel, into
 * visibility changes across two header layouts and three charts. It also turns mouse input on the
 * timeline chart into a marker time. Series visibility always flows one way: NrOfFiles, the
 * per-file load flags, the same-file category count and the legend check boxes all end in
 * IsFile1Shown to IsFile3Shown, whose callbacks show or hide series 0 to 2 of every chart. Marker
 * time, marker indices and the clicked state are static members of CoreViewModel, so every
 * instance of this control reads and writes the same values. Every handler casts DataContext to
 * DiagramViewModel, so the view model the XAML creates must stay in place.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Input;
using System.Windows.Media;
using LogViewer.ViewModels;

namespace LogViewer.UserControls
{
    // ReSharper disable once PartialTypeWithSinglePart
    public partial class DiagramControl
    {
        /// <summary>
        /// Write-only from code. Its callback copies the new MainViewModel into the view model's
        /// ParentViewModel, so the inner view model receives whatever the host binds here.
        /// </summary>
        public static readonly DependencyProperty ParentViewModelProperty =
            DependencyProperty.Register("ParentViewModel", typeof(MainViewModel), typeof(DiagramControl),
                new UIPropertyMetadata(null, OnParentViewModelPropertyChanged));
        /// <summary>
        /// The default is 1, and WPF runs a property-changed callback only when the value actually
        /// changes. Leaving NrOfFiles at 1 therefore never runs the one-file layout in
        /// OnNrOfFilesPropertyChanged; the constructor's initial visibilities apply instead.
        /// </summary>
        public static readonly DependencyProperty NrOfFilesProperty =
            DependencyProperty.Register("NrOfFiles", typeof(int), typeof(DiagramControl),
                new UIPropertyMetadata(1, OnNrOfFilesPropertyChanged));
        /// <summary>
        /// The load flags start Collapsed. Their callbacks act only on a change to Visible, so
        /// setting a flag back to Collapsed leaves the file's controls and series as they were.
        /// </summary>
        public static readonly DependencyProperty File1IsLoadedProperty =
            DependencyProperty.Register("File1IsLoaded", typeof(Visibility), typeof(DiagramControl),
                new UIPropertyMetadata(Visibility.Collapsed, OnFile1IsLoadedPropertyChanged));
        public static readonly DependencyProperty File2IsLoadedProperty =
            DependencyProperty.Register("File2IsLoaded", typeof(Visibility), typeof(DiagramControl),
                new UIPropertyMetadata(Visibility.Collapsed, OnFile2IsLoadedPropertyChanged));
        public static readonly DependencyProperty File3IsLoadedProperty =
            DependencyProperty.Register("File3IsLoaded", typeof(Visibility), typeof(DiagramControl),
                new UIPropertyMetadata(Visibility.Collapsed, OnFile3IsLoadedPropertyChanged));
        /// <summary>
        /// IsSelfieMode and IsSimpleMode share one layout routine that reads both current values.
        /// Their callbacks give the same result whatever order the two are set in.
        /// </summary>
        public static readonly DependencyProperty IsSelfieModeProperty =
            DependencyProperty.Register("IsSelfieMode", typeof(bool), typeof(DiagramControl),
                new UIPropertyMetadata(false, OnIsSelfieModeChanged));
        public static readonly DependencyProperty IsSimpleModeProperty =
            DependencyProperty.Register("IsSimpleMode", typeof(bool), typeof(DiagramControl),
                new UIPropertyMetadata(false, OnIsSimpleModeChanged));
        /// <summary>
        /// When set to false, the callback hides the marker values in the view model. When set to
        /// true, the callback does nothing; the marker then appears only through the mouse
        /// handlers, which check this flag.
        /// </summary>
        public static readonly DependencyProperty IsMarkerModeProperty =
            DependencyProperty.Register("IsMarkerMode", typeof(bool), typeof(DiagramControl),
                new UIPropertyMetadata(false, OnIsMarkerModeChanged));
        public static readonly DependencyProperty IsDarkModeProperty =
            DependencyProperty.Register("IsDarkMode", typeof(bool), typeof(DiagramControl),
                new UIPropertyMetadata(false, OnIsDarkModeChanged));
        /// <summary>
        /// Forwarded as is to the view model's IsUserMode.
        /// </summary>
        public static readonly DependencyProperty IsUserModeProperty =
            DependencyProperty.Register("IsUserMode", typeof(bool), typeof(DiagramControl),
                new UIPropertyMetadata(false, OnIsUserModeChanged));
        /// <summary>
        /// The default style object is built once, when the property is registered, and serves as
        /// the default for every instance. Any change forwards the new style and also forces the
        /// view model's IsUserMode to true.
        /// </summary>
        public static readonly DependencyProperty UserStyleProperty =
            DependencyProperty.Register("UserStyle", typeof(CoreViewModel.UserModeStyle), typeof(DiagramControl),
                new UIPropertyMetadata(new CoreViewModel.UserModeStyle(), OnUserStyleChanged));
        /// <summary>
        /// The declared type is nullable, but the default is a non-null DateTime equal to
        /// DateTime.MinValue. Setting null is what clears the marker in
        /// OnTimelineMarkerTimeChanged.
        /// </summary>
        public static readonly DependencyProperty TimelineMarkerTimeProperty =
            DependencyProperty.Register("TimelineMarkerTime", typeof(DateTime?), typeof(DiagramControl),
                new UIPropertyMetadata(new DateTime(), OnTimelineMarkerTimeChanged));
        /// <summary>
        /// Defaults to Left. The callback moves the Y axis of every line series in the timeline
        /// chart to the new side.
        /// </summary>
        public static readonly DependencyProperty TimelineYAxisScaleLocationProperty =
            DependencyProperty.Register("TimelineYAxisScaleLocation", typeof(AxisLocation), typeof(DiagramControl),
                new UIPropertyMetadata(AxisLocation.Left, OnTimelineYAxisScaleLocationChanged));
        /// <summary>
        /// The three private IsFileNShown properties are the single switch for series visibility.
        /// Index 0, 1 or 2 in all three charts follows file 1, 2 or 3.
        /// </summary>
        public static readonly DependencyProperty IsFile1ShownProperty =
            DependencyProperty.Register("IsFile1Shown", typeof(Visibility), typeof(DiagramControl),
                new UIPropertyMetadata(Visibility.Collapsed, OnIsFile1ShownPropertyChanged));
        public static readonly DependencyProperty IsFile2ShownProperty =
            DependencyProperty.Register("IsFile2Shown", typeof(Visibility), typeof(DiagramControl),
                new UIPropertyMetadata(Visibility.Collapsed, OnIsFile2ShownPropertyChanged));
        public static readonly DependencyProperty IsFile3ShownProperty =
            DependencyProperty.Register("IsFile3Shown", typeof(Visibility), typeof(DiagramControl),
                new UIPropertyMetadata(Visibility.Collapsed, OnIsFile3ShownPropertyChanged));
        /// <summary>
        /// Static, so it is shared by all instances. Each constructor increments it before use, so
        /// every control gets a different radio-button group name.
        /// </summary>
        private static int _sGroupNamePostfix;
        /// <summary>
        /// Descriptor for this control's own Visibility. The constructor uses it to watch
        /// visibility changes that have no property-changed callback of their own.
        /// </summary>
        private readonly DependencyPropertyDescriptor _visibilityDescr =
            DependencyPropertyDescriptor.FromProperty(VisibilityProperty, typeof(DiagramControl));
        /// <summary>
        /// Each statistic-chart field holds the SeriesHost that series 0, 1 or 2 had the first time
        /// its IsFileNShown changed while a host was present. It is used to reattach the series
        /// after it has been collapsed.
        /// </summary>
        private ISeriesHost? _seriesHostStatisticInit1, _seriesHostStatisticInit2, _seriesHostStatisticInit3;

        /// <summary>
        /// Triple-chart counterparts of the statistic host caches, filled and used the same way by
        /// the IsFileNShown callbacks.
        /// </summary>
        private ISeriesHost? _seriesHostTripleInit1, _seriesHostTripleInit2, _seriesHostTripleInit3;

        /// <summary>
        /// Order matters here: named elements and the XAML-created view model are only available
        /// after InitializeComponent. The event subscriptions must come before any view model
        /// change that the control should react to.
        /// </summary>
        public DiagramControl()
        {
            // Creates every named field and sets DataContext to a new DiagramViewModel. Everything
            // below dereferences those, so nothing may move above this call.
            InitializeComponent();
            // ReSharper disable once StringLiteralTypo
            _rbTimeline.GroupName = $"Something{++_sGroupNamePostfix}";
            // The group name set just above ends in a per-instance number. In WPF, radio buttons
            // with the same GroupName are mutually exclusive across the whole window, so a shared
            // name would let one diagram's mode choice uncheck another's. Timeline is the starting
            // mode.
            _rbTimeline.IsChecked = true;
            // The control starts in the normal header layout. IsSimpleMode defaults to false and
            // its callback runs only on a change, so this line is what hides the compact header at
            // first.
            _headerSimple!.Visibility = Visibility.Collapsed;
            _chartSelection!.Visibility = Visibility.Visible;
            // All second and third category controls start collapsed. Only
            // OnNrOfFilesPropertyChanged and OnNrOfLogCategoriesSameFileChanged reveal them.
            _categoryOfSameFile2comboBox.Visibility = _categoryOfSameFile3comboBox.Visibility =
                _categoryOfSameFile2comboBoxSimple.Visibility = _categoryOfSameFile3comboBoxSimple.Visibility =
                    _categoryOfSameFile2category.Visibility = _categoryOfSameFile3category.Visibility =
                        _categoryOfSameFile2categorySimple.Visibility = _categoryOfSameFile3categorySimple.Visibility =
                            _categoryOfSameFile2color.Visibility =
                                _categoryOfSameFile3color.Visibility =
                                    _categoryOfSameFile2colorSelfie.Visibility =
                                        _categoryOfSameFile3colorSelfie.Visibility =
                                            _categoryOfSameFile2colorSimple.Visibility =
                                                _categoryOfSameFile3colorSimple.Visibility =
                                                    _categoryOfSameFile2colorSimpleSelfie.Visibility =
                                                        _categoryOfSameFile3colorSimpleSelfie.Visibility =
                                                            Visibility.Collapsed;
            // Statistic and Triple join the same per-instance group as Timeline. Checking any one
            // of them unchecks the other two within this control only.
            _rbStatistic.GroupName = _rbTimeline.GroupName;
            _rbTriple.GroupName = _rbTimeline.GroupName;
            ((DiagramViewModel)DataContext).NrOfLogCategoriesSameFileChanged += OnNrOfLogCategoriesSameFileChanged;
            ((DiagramViewModel)DataContext).PropertyChanged += CheckForAdditionalWorkInCaseOfPropertyChanged;
            // The two subscriptions above are made on the view model instance the XAML created. If
            // DataContext were replaced later, they would stay attached to the old instance. The
            // visibility handler mirrors the control's Visibility into the view model on every
            // change.
            if (_visibilityDescr != null)
                _visibilityDescr.AddValueChanged(this, (_, _) =>
                {
                    ((DiagramViewModel)DataContext).ControlVisibility = Visibility;
                    // A full refresh happens only on becoming Visible. Changes to Hidden or
                    // Collapsed are recorded but trigger no work.
                    if (Visibility == Visibility.Visible) ((DiagramViewModel)DataContext).UpdateAll();
                });
        }

        /// <summary>
        /// Most wrappers here are write-only. WPF bindings call SetValue on the dependency property
        /// directly and skip these setters, so any logic in a setter runs only when code assigns
        /// the CLR property.
        /// </summary>
        public MainViewModel ParentViewModel
        {
            set => SetValue(ParentViewModelProperty, value);
        }
        /// <summary>
        /// The getter is read by OnFile1IsLoadedPropertyChanged to decide whether the add-category
        /// buttons belong on screen.
        /// </summary>
        public int NrOfFiles
        {
            get => (int)GetValue(NrOfFilesProperty);
            set => SetValue(NrOfFilesProperty, value);
        }
        public Visibility File1IsLoaded
        {
            set => SetValue(File1IsLoadedProperty, value);
        }
        public Visibility File2IsLoaded
        {
            set => SetValue(File2IsLoadedProperty, value);
        }
        public Visibility File3IsLoaded
        {
            set => SetValue(File3IsLoadedProperty, value);
        }
        /// <summary>
        /// Read together with IsSimpleMode by OnSelfieOrSimpleChanged. The layout always reflects
        /// both current values.
        /// </summary>
        public bool IsSelfieMode
        {
            get => (bool)GetValue(IsSelfieModeProperty);
            set => SetValue(IsSelfieModeProperty, value);
        }
        public bool IsSimpleMode
        {
            get => (bool)GetValue(IsSimpleModeProperty);
            set => SetValue(IsSimpleModeProperty, value);
        }
        /// <summary>
        /// Read by all three timeline mouse handlers. When false, they return without touching the
        /// marker.
        /// </summary>
        public bool IsMarkerMode
        {
            get => (bool)GetValue(IsMarkerModeProperty);
            set => SetValue(IsMarkerModeProperty, value);
        }
        public bool IsDarkMode
        {
            set => SetValue(IsDarkModeProperty, value);
        }
        public bool IsUserMode
        {
            set => SetValue(IsUserModeProperty, value);
        }
        public CoreViewModel.UserModeStyle UserStyle
        {
            set => SetValue(UserStyleProperty, value);
        }
        /// <summary>
        /// The setter clamps the time into the range from CoreViewModel.DateTimeReference to the
        /// view model's LogDataDurationMax before storing it. As with other wrappers, a binding
        /// that sets the dependency property directly is not clamped.
        /// </summary>
        public DateTime? TimelineMarkerTime
        {
            get => (DateTime)GetValue(TimelineMarkerTimeProperty);
            set
            {
                // Lower bound. A time one second before DateTimeReference is stored as
                // DateTimeReference itself.
                if (value < CoreViewModel.DateTimeReference)
                {
                    SetValue(TimelineMarkerTimeProperty, CoreViewModel.DateTimeReference);
                    return;
                }

                // Upper bound. With LogDataDurationMax at reference plus 10 minutes, a value of
                // reference plus 12 minutes is stored as reference plus 10 minutes.
                if (value > ((DiagramViewModel)DataContext).LogDataDurationMax)
                {
                    SetValue(TimelineMarkerTimeProperty, ((DiagramViewModel)DataContext).LogDataDurationMax);
                    return;
                }

                // A null value fails both lifted comparisons above, because any comparison with
                // null is false. It therefore reaches this line unchanged and clears the marker
                // through the callback.
                SetValue(TimelineMarkerTimeProperty, value);
            }
        }
        public AxisLocation TimelineYAxisScaleLocation
        {
            set => SetValue(TimelineYAxisScaleLocationProperty, value);
        }
        /// <summary>
        /// Written only by this class: the legend check-box handlers, the load-flag callbacks and
        /// the two layout methods. Repeating the current value raises no callback.
        /// </summary>
        private Visibility IsFile1Shown
        {
            set => SetValue(IsFile1ShownProperty, value);
        }
        private Visibility IsFile2Shown
        {
            set => SetValue(IsFile2ShownProperty, value);
        }
        private Visibility IsFile3Shown
        {
            set => SetValue(IsFile3ShownProperty, value);
        }

        // Dependency properties
        private static void OnParentViewModelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DiagramViewModel)((DiagramControl)d).DataContext).ParentViewModel = (MainViewModel)e.NewValue;
        }
        /// <summary>
        /// Lays out the header for a new file count. The switch sets legend lengths, ticks the
        /// legend check boxes and shows or hides the same-file category controls. The three load
        /// tests after it then decide per file whether its controls and series stay visible.
        /// </summary>
        private static void OnNrOfFilesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var diagramControl = (DiagramControl)d;
            var nrOfFiles = (int)e.NewValue;
            // Only 1, 2 and 3 have cases. Any other count skips the switch, but the per-file load
            // tests below still run.
            switch (nrOfFiles)
            {
                // With one file, the same-file category feature is offered: only the add buttons
                // are shown, and the category combo boxes, labels and colour swatches stay hidden
                // until the category count changes.
                case 1:
                    // The legend line is 37 long for one or two files and 16 for three.
                    diagramControl._line1Legend!.X2 = 37;
                    diagramControl._line2Legend!.X2 = 37;
                    // Ticking a box that was unticked raises Checked, whose handler sets
                    // IsFile1Shown to Visible. A box already ticked raises nothing.
                    diagramControl._cbFile1!.IsChecked = true;
                    diagramControl._categoryOfSameFileAddButton!.Visibility =
                        diagramControl._categoryOfSameFileAddButtonSimple!.Visibility = Visibility.Visible;
                    diagramControl._categoryOfSameFileSubButton!.Visibility =
                        diagramControl._categoryOfSameFileSubButtonSimple!.Visibility =
                            diagramControl._categoryOfSameFile2comboBox!.Visibility =
                                diagramControl._categoryOfSameFile2comboBoxSimple!.Visibility =
                                    diagramControl._categoryOfSameFile2category!.Visibility =
                                        diagramControl._categoryOfSameFile2categorySimple!.Visibility =
                                            diagramControl._categoryOfSameFile2color!.Visibility =
                                                diagramControl._categoryOfSameFile2colorSelfie!.Visibility =
                                                    diagramControl._categoryOfSameFile2colorSimple!.Visibility =
                                                        diagramControl._categoryOfSameFile2colorSimpleSelfie!.Visibility =
                                                            diagramControl._categoryOfSameFile3comboBox!.Visibility =
                                                                diagramControl._categoryOfSameFile3comboBoxSimple!
                                                                    .Visibility =
                                                                    diagramControl._categoryOfSameFile3category!.Visibility =
                                                                        diagramControl._categoryOfSameFile3categorySimple!
                                                                            .Visibility =
                                                                            diagramControl._categoryOfSameFile3color!
                                                                                .Visibility =
                                                                                diagramControl._categoryOfSameFile3colorSelfie!
                                                                                    .Visibility =
                                                                                    diagramControl
                                                                                        ._categoryOfSameFile3colorSimple!
                                                                                        .Visibility =
                                                                                        diagramControl
                                                                                            ._categoryOfSameFile3colorSimpleSelfie!
                                                                                            .Visibility =
                                                                                            Visibility.Collapsed;
                    // Series 2 and 3 are hidden directly, since their check boxes are not touched
                    // in this case.
                    diagramControl.IsFile2Shown = Visibility.Collapsed;
                    diagramControl.IsFile3Shown = Visibility.Collapsed;
                    break;
                // With two files, every same-file category control is hidden, including the add
                // buttons.
                case 2:
                    diagramControl._line1Legend!.X2 = 37;
                    diagramControl._line2Legend!.X2 = 37;
                    diagramControl._cbFile1!.IsChecked = true;
                    diagramControl._cbFile2!.IsChecked = true;
                    diagramControl._categoryOfSameFileAddButton!.Visibility =
                        diagramControl._categoryOfSameFileSubButton!.Visibility =
                            diagramControl._categoryOfSameFileAddButtonSimple!.Visibility =
                                diagramControl._categoryOfSameFileSubButtonSimple!.Visibility =
                                    diagramControl._categoryOfSameFile2comboBox!.Visibility =
                                        diagramControl._categoryOfSameFile2comboBoxSimple!.Visibility =
                                            diagramControl._categoryOfSameFile2category!.Visibility =
                                                diagramControl._categoryOfSameFile2categorySimple!.Visibility =
                                                    diagramControl._categoryOfSameFile2color!.Visibility =
                                                        diagramControl._categoryOfSameFile2colorSelfie!.Visibility =
                                                            diagramControl._categoryOfSameFile2colorSimple!.Visibility =
                                                                diagramControl._categoryOfSameFile2colorSimpleSelfie!.Visibility =
                                                                    diagramControl._categoryOfSameFile3comboBox!
                                                                        .Visibility =
                                                                        diagramControl._categoryOfSameFile3comboBoxSimple!
                                                                            .Visibility =
                                                                            diagramControl._categoryOfSameFile3category!
                                                                                .Visibility =
                                                                                diagramControl
                                                                                    ._categoryOfSameFile3categorySimple!
                                                                                    .Visibility =
                                                                                    diagramControl
                                                                                        ._categoryOfSameFile3color!
                                                                                        .Visibility =
                                                                                        diagramControl
                                                                                            ._categoryOfSameFile3colorSelfie!
                                                                                            .Visibility =
                                                                                            diagramControl
                                                                                                ._categoryOfSameFile3colorSimple!
                                                                                                .Visibility =
                                                                                                diagramControl
                                                                                                    ._categoryOfSameFile3colorSimpleSelfie!
                                                                                                    .Visibility =
                                                                                                    Visibility.Collapsed;
                    // Only series 3 is forced hidden here. Series 2 follows its check box and the
                    // load test below.
                    diagramControl.IsFile3Shown = Visibility.Collapsed;
                    break;
                // With three files, all category controls are hidden and the legend lines are
                // shortened.
                case 3:
                    diagramControl._line1Legend!.X2 = 16;
                    diagramControl._line2Legend!.X2 = 16;
                    diagramControl._cbFile1!.IsChecked = true;
                    diagramControl._cbFile2!.IsChecked = true;
                    diagramControl._cbFile3!.IsChecked = true;
                    diagramControl._categoryOfSameFileAddButton!.Visibility =
                        diagramControl._categoryOfSameFileAddButtonSimple!.Visibility = Visibility.Collapsed;
                    diagramControl._categoryOfSameFileSubButton!.Visibility =
                        diagramControl._categoryOfSameFileSubButtonSimple!.Visibility =
                            diagramControl._categoryOfSameFile2comboBox!.Visibility =
                                diagramControl._categoryOfSameFile2comboBoxSimple!.Visibility =
                                    diagramControl._categoryOfSameFile2category!.Visibility =
                                        diagramControl._categoryOfSameFile2categorySimple!.Visibility =
                                            diagramControl._categoryOfSameFile2color!.Visibility =
                                                diagramControl._categoryOfSameFile2colorSelfie!.Visibility =
                                                    diagramControl._categoryOfSameFile2colorSimple!.Visibility =
                                                        diagramControl._categoryOfSameFile2colorSimpleSelfie!
                                                            .Visibility =
                                                            diagramControl._categoryOfSameFile3comboBox!.Visibility =
                                                                diagramControl._categoryOfSameFile3comboBoxSimple!.Visibility =
                                                                    diagramControl._categoryOfSameFile3category!.Visibility =
                                                                        diagramControl._categoryOfSameFile3categorySimple!
                                                                            .Visibility =
                                                                            diagramControl._categoryOfSameFile3color!
                                                                                .Visibility =
                                                                                diagramControl
                                                                                    ._categoryOfSameFile3colorSelfie!
                                                                                    .Visibility =
                                                                                    diagramControl
                                                                                        ._categoryOfSameFile3colorSimple!
                                                                                        .Visibility =
                                                                                        diagramControl
                                                                                            ._categoryOfSameFile3colorSimpleSelfie!
                                                                                            .Visibility =
                                                                                            Visibility.Collapsed;
                    break;
            }

            // The null-forgiving operators assume the view model always has LogDataFile1 and its
            // FileInfo. This test runs after the switch, so an unloaded file ends Collapsed even
            // if ticking its box made it Visible a moment earlier.
            if (((DiagramViewModel)diagramControl.DataContext).LogDataFile1!.FileInfo!.FileIsLoaded &&
                nrOfFiles >= 1)
            {
                diagramControl._cbFile1!.Visibility = diagramControl._file1Minimum!.Visibility =
                    diagramControl._file1Average!.Visibility = diagramControl._file1Maximum!.Visibility =
                        diagramControl._file1MinimumSimple!.Visibility =
                            diagramControl._file1AverageSimple!.Visibility =
                                diagramControl._file1MaximumSimple!.Visibility =
                                    diagramControl._file1Marker!.Visibility =
                                        diagramControl._file1MarkerSimple!.Visibility = Visibility.Visible;
                // A loaded file within the count shows its series in all three charts.
                diagramControl.IsFile1Shown = Visibility.Visible;
            }
            else
            {
                diagramControl._cbFile1!.Visibility = diagramControl._file1Minimum!.Visibility =
                    diagramControl._file1Average!.Visibility = diagramControl._file1Maximum!.Visibility =
                        diagramControl._file1MinimumSimple!.Visibility =
                            diagramControl._file1AverageSimple!.Visibility =
                                diagramControl._file1MaximumSimple!.Visibility =
                                    diagramControl._file1Marker!.Visibility =
                                        diagramControl._file1MarkerSimple!.Visibility = Visibility.Collapsed;
                diagramControl.IsFile1Shown = Visibility.Collapsed;
            }

            // File 2 counts only when at least two files are in use. With NrOfFiles 1, a loaded
            // second file stays hidden.
            if (((DiagramViewModel)diagramControl.DataContext).LogDataFile2!.FileInfo!.FileIsLoaded &&
                nrOfFiles >= 2)
            {
                diagramControl._cbFile2!.Visibility = diagramControl._file2Minimum!.Visibility =
                    diagramControl._file2Average!.Visibility = diagramControl._file2Maximum!.Visibility =
                        diagramControl._file2MinimumSimple!.Visibility =
                            diagramControl._file2AverageSimple!.Visibility =
                                diagramControl._file2MaximumSimple!.Visibility =
                                    diagramControl._file2Marker!.Visibility =
                                        diagramControl._file2MarkerSimple!.Visibility = Visibility.Visible;
                diagramControl.IsFile2Shown = Visibility.Visible;
            }
            else
            {
                diagramControl._cbFile2!.Visibility = diagramControl._file2Minimum!.Visibility =
                    diagramControl._file2Average!.Visibility = diagramControl._file2Maximum!.Visibility =
                        diagramControl._file2MinimumSimple!.Visibility =
                            diagramControl._file2AverageSimple!.Visibility =
                                diagramControl._file2MaximumSimple!.Visibility =
                                    diagramControl._file2Marker!.Visibility =
                                        diagramControl._file2MarkerSimple!.Visibility = Visibility.Collapsed;
                diagramControl.IsFile2Shown = Visibility.Collapsed;
            }

            // File 3 needs a count of three and a loaded file. Otherwise its labels, check box and
            // series are collapsed.
            if (((DiagramViewModel)diagramControl.DataContext).LogDataFile3!.FileInfo!.FileIsLoaded && nrOfFiles >= 3)
            {
                diagramControl._cbFile3!.Visibility = diagramControl._file3Minimum!.Visibility =
                    diagramControl._file3Average!.Visibility = diagramControl._file3Maximum!.Visibility =
                        diagramControl._file3MinimumSimple!.Visibility =
                            diagramControl._file3AverageSimple!.Visibility =
                                diagramControl._file3MaximumSimple!.Visibility =
                                    diagramControl._file3Marker!.Visibility =
                                        diagramControl._file3MarkerSimple!.Visibility = Visibility.Visible;
                diagramControl.IsFile3Shown = Visibility.Visible;
            }
            else
            {
                diagramControl._cbFile3!.Visibility = diagramControl._file3Minimum!.Visibility =
                    diagramControl._file3Average!.Visibility = diagramControl._file3Maximum!.Visibility =
                        diagramControl._file3MinimumSimple!.Visibility =
                            diagramControl._file3AverageSimple!.Visibility =
                                diagramControl._file3MaximumSimple!.Visibility =
                                    diagramControl._file3Marker!.Visibility =
                                        diagramControl._file3MarkerSimple!.Visibility = Visibility.Collapsed;
                diagramControl.IsFile3Shown = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Raised by the view model when the number of categories compared within one file changes.
        /// The file 2 and 3 slots then show categories 2 and 3 instead of separate files. Unlike
        /// the file-count path, it does not check whether those files are loaded.
        /// </summary>
        private void OnNrOfLogCategoriesSameFileChanged(object? sender, EventArgs e)
        {
            // Counts other than 1, 2 or 3 leave the layout untouched.
            switch (((DiagramViewModel)DataContext).NrOfLogCategoriesSameFile)
            {
                // Back to a single category: the header looks like the one-file layout, with only
                // the add buttons on offer.
                case 1:
                    _line1Legend!.X2 = 37;
                    _line2Legend!.X2 = 37;
                    // Unticking a box that was ticked raises Unchecked, which already collapses
                    // that series. The IsFileNShown assignments at the end of the case repeat this
                    // and cost nothing when the value is unchanged.
                    _cbFile1!.IsChecked = true;
                    _cbFile2!.IsChecked = false;
                    _cbFile3!.IsChecked = false;
                    // Labels and check boxes of slots 2 and 3 are hidden in both header layouts.
                    _cbFile2!.Visibility = _file2Minimum!.Visibility = _file2Average!.Visibility =
                        _file2Maximum!.Visibility = _file2MinimumSimple!.Visibility = _file2AverageSimple!.Visibility =
                            _file2MaximumSimple!.Visibility = _file2Marker!.Visibility =
                                _file2MarkerSimple!.Visibility = _cbFile3!.Visibility = _file3Minimum!.Visibility =
                                    _file3Average!.Visibility = _file3Maximum!.Visibility =
                                        _file3MinimumSimple!.Visibility = _file3AverageSimple!.Visibility =
                                            _file3MaximumSimple!.Visibility = _file3Marker!.Visibility =
                                                _file3MarkerSimple!.Visibility = Visibility.Collapsed;
                    _categoryOfSameFileAddButton!.Visibility = _categoryOfSameFileAddButtonSimple!.Visibility =
                        Visibility.Visible;
                    _categoryOfSameFileSubButton!.Visibility = _categoryOfSameFileSubButtonSimple!.Visibility =
                        _categoryOfSameFile2comboBox!.Visibility = _categoryOfSameFile2comboBoxSimple!.Visibility =
                            _categoryOfSameFile2category!.Visibility = _categoryOfSameFile2categorySimple!.Visibility =
                                _categoryOfSameFile2color!.Visibility = _categoryOfSameFile2colorSelfie!.Visibility =
                                    _categoryOfSameFile2colorSimple!.Visibility =
                                        _categoryOfSameFile2colorSimpleSelfie!.Visibility =
                                            _categoryOfSameFile3comboBox!.Visibility =
                                                _categoryOfSameFile3comboBoxSimple!.Visibility =
                                                    _categoryOfSameFile3category!.Visibility =
                                                        _categoryOfSameFile3categorySimple!.Visibility =
                                                            _categoryOfSameFile3color!.Visibility =
                                                                _categoryOfSameFile3colorSelfie!.Visibility =
                                                                    _categoryOfSameFile3colorSimple!.Visibility =
                                                                        _categoryOfSameFile3colorSimpleSelfie!
                                                                            .Visibility =
                                                                            Visibility.Collapsed;
                    // Sets all three series explicitly, so the result does not depend on which
                    // Checked or Unchecked events actually fired.
                    IsFile1Shown = Visibility.Visible;
                    IsFile2Shown = Visibility.Collapsed;
                    IsFile3Shown = Visibility.Collapsed;
                    break;
                // Two categories: slot 2 becomes visible with its combo box, label and colour in
                // every header variant. Both add and remove buttons are shown.
                case 2:
                    _line1Legend!.X2 = 37;
                    _line2Legend!.X2 = 37;
                    _cbFile1!.IsChecked = true;
                    _cbFile2!.IsChecked = true;
                    _cbFile3!.IsChecked = false;
                    _cbFile2!.Visibility = _file2Minimum!.Visibility = _file2Average!.Visibility =
                        _file2Maximum!.Visibility = _file2MinimumSimple!.Visibility = _file2AverageSimple!.Visibility =
                            _file2MaximumSimple!.Visibility = _file2Marker!.Visibility =
                                _file2MarkerSimple!.Visibility = Visibility.Visible;
                    // Slot 3 stays hidden until a third category is added.
                    _cbFile3!.Visibility = _file3Minimum!.Visibility = _file3Average!.Visibility =
                        _file3Maximum!.Visibility = _file3MinimumSimple!.Visibility = _file3AverageSimple!.Visibility =
                            _file3MaximumSimple!.Visibility = _file3Marker!.Visibility =
                                _file3MarkerSimple!.Visibility = Visibility.Collapsed;
                    // Add and remove are both offered, since the count can still rise to 3 or fall
                    // to 1.
                    _categoryOfSameFileAddButton!.Visibility = _categoryOfSameFileSubButton!.Visibility =
                        _categoryOfSameFileAddButtonSimple!.Visibility = _categoryOfSameFileSubButtonSimple!.Visibility =
                            _categoryOfSameFile2comboBox!.Visibility = _categoryOfSameFile2comboBoxSimple!.Visibility =
                                _categoryOfSameFile2category!.Visibility = _categoryOfSameFile2categorySimple!.Visibility =
                                    _categoryOfSameFile2color!.Visibility = _categoryOfSameFile2colorSelfie!.Visibility =
                                        _categoryOfSameFile2colorSimple!.Visibility =
                                            _categoryOfSameFile2colorSimpleSelfie!.Visibility =
                                                Visibility.Visible;
                    // Third-category controls stay collapsed at this count.
                    _categoryOfSameFile3comboBox!.Visibility = _categoryOfSameFile3comboBoxSimple!.Visibility =
                        _categoryOfSameFile3category!.Visibility = _categoryOfSameFile3categorySimple!.Visibility =
                            _categoryOfSameFile3color!.Visibility = _categoryOfSameFile3colorSelfie!.Visibility =
                                _categoryOfSameFile3colorSimple!.Visibility =
                                    _categoryOfSameFile3colorSimpleSelfie!.Visibility =
                                        Visibility.Collapsed;
                    IsFile1Shown = Visibility.Visible;
                    IsFile2Shown = Visibility.Visible;
                    IsFile3Shown = Visibility.Collapsed;
                    break;
                // Three categories is the maximum handled here: slots 2 and 3 are both shown and
                // the legend lines are shortened as for three files.
                case 3:
                    _line1Legend!.X2 = 16;
                    _line2Legend!.X2 = 16;
                    _cbFile1!.IsChecked = true;
                    _cbFile2!.IsChecked = true;
                    _cbFile3!.IsChecked = true;
                    _cbFile2!.Visibility = _file2Minimum!.Visibility = _file2Average!.Visibility =
                        _file2Maximum!.Visibility = _file2MinimumSimple!.Visibility = _file2AverageSimple!.Visibility =
                            _file2MaximumSimple!.Visibility = _file2Marker!.Visibility =
                                _file2MarkerSimple!.Visibility = Visibility.Visible;
                    _cbFile3!.Visibility = _file3Minimum!.Visibility = _file3Average!.Visibility =
                        _file3Maximum!.Visibility = _file3MinimumSimple!.Visibility = _file3AverageSimple!.Visibility =
                            _file3MaximumSimple!.Visibility = _file3Marker!.Visibility =
                                _file3MarkerSimple!.Visibility = Visibility.Visible;
                    // The add buttons disappear at three categories, leaving only the remove
                    // buttons, so the count cannot pass 3 from here.
                    _categoryOfSameFileAddButton!.Visibility = _categoryOfSameFileAddButtonSimple!.Visibility =
                        Visibility.Collapsed;
                    _categoryOfSameFileSubButton!.Visibility = _categoryOfSameFileSubButtonSimple!.Visibility =
                        _categoryOfSameFile2comboBox!.Visibility = _categoryOfSameFile2comboBoxSimple!.Visibility =
                            _categoryOfSameFile2category!.Visibility = _categoryOfSameFile2categorySimple!.Visibility =
                                _categoryOfSameFile2color!.Visibility = _categoryOfSameFile2colorSelfie!.Visibility =
                                    _categoryOfSameFile2colorSimple!.Visibility =
                                        _categoryOfSameFile2colorSimpleSelfie!.Visibility =
                                            _categoryOfSameFile3comboBox!.Visibility =
                                                _categoryOfSameFile3comboBoxSimple!.Visibility =
                                                    _categoryOfSameFile3category!.Visibility =
                                                        _categoryOfSameFile3categorySimple!.Visibility =
                                                            _categoryOfSameFile3color!.Visibility =
                                                                _categoryOfSameFile3colorSelfie!.Visibility =
                                                                    _categoryOfSameFile3colorSimple!.Visibility =
                                                                        _categoryOfSameFile3colorSimpleSelfie!
                                                                            .Visibility =
                                                                            Visibility.Visible;
                    // All three series are shown in every chart.
                    IsFile1Shown = Visibility.Visible;
                    IsFile2Shown = Visibility.Visible;
                    IsFile3Shown = Visibility.Visible;
                    break;
            }
        }
        /// <summary>
        /// Runs when the host reports file 1 as loaded. It ticks the legend box and reveals the
        /// file's labels in both headers. A change back to Collapsed is ignored.
        /// </summary>
        private static void OnFile1IsLoadedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var diagramControl = (DiagramControl)d;
            if ((Visibility)e.NewValue == Visibility.Visible)
            {
                diagramControl._cbFile1!.IsChecked = true;
                diagramControl._cbFile1!.Visibility = diagramControl._file1Minimum!.Visibility =
                    diagramControl._file1Average!.Visibility = diagramControl._file1Maximum!.Visibility =
                        diagramControl._file1MinimumSimple!.Visibility =
                            diagramControl._file1AverageSimple!.Visibility =
                                diagramControl._file1MaximumSimple!.Visibility =
                                    diagramControl._file1Marker!.Visibility =
                                        diagramControl._file1MarkerSimple!.Visibility = Visibility.Visible;
                // With a single file loaded, the add button for a second category appears and the
                // remove button is hidden. A freshly loaded file therefore starts at one category.
                if (diagramControl.NrOfFiles == 1)
                {
                    diagramControl._categoryOfSameFileAddButton!.Visibility =
                        diagramControl._categoryOfSameFileAddButtonSimple!.Visibility = Visibility.Visible;
                    diagramControl._categoryOfSameFileSubButton!.Visibility =
                        diagramControl._categoryOfSameFileSubButtonSimple!.Visibility = Visibility.Collapsed;
                }

                // Set explicitly in case the box was already ticked, which would raise no Checked
                // event.
                diagramControl.IsFile1Shown = Visibility.Visible;
            }
        }
        /// <summary>
        /// Same as file 1 but without the category buttons, which belong only to the single-file
        /// case.
        /// </summary>
        private static void OnFile2IsLoadedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var diagramControl = (DiagramControl)d;
            if ((Visibility)e.NewValue == Visibility.Visible)
            {
                diagramControl._cbFile2!.IsChecked = true;
                diagramControl._cbFile2!.Visibility = diagramControl._file2Minimum!.Visibility =
                    diagramControl._file2Average!.Visibility = diagramControl._file2Maximum!.Visibility =
                        diagramControl._file2MinimumSimple!.Visibility =
                            diagramControl._file2AverageSimple!.Visibility =
                                diagramControl._file2MaximumSimple!.Visibility =
                                    diagramControl._file2Marker!.Visibility =
                                        diagramControl._file2MarkerSimple!.Visibility = Visibility.Visible;
                diagramControl.IsFile2Shown = Visibility.Visible;
            }
        }
        /// <summary>
        /// Same as file 2, for the third slot.
        /// </summary>
        private static void OnFile3IsLoadedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var diagramControl = (DiagramControl)d;
            if ((Visibility)e.NewValue == Visibility.Visible)
            {
                diagramControl._cbFile3!.IsChecked = true;
                diagramControl._cbFile3!.Visibility = diagramControl._file3Minimum!.Visibility =
                    diagramControl._file3Average!.Visibility = diagramControl._file3Maximum!.Visibility =
                        diagramControl._file3MinimumSimple!.Visibility =
                            diagramControl._file3AverageSimple!.Visibility =
                                diagramControl._file3MaximumSimple!.Visibility =
                                    diagramControl._file3Marker!.Visibility =
                                        diagramControl._file3MarkerSimple!.Visibility = Visibility.Visible;
                diagramControl.IsFile3Shown = Visibility.Visible;
            }
        }
        /// <summary>
        /// Picks which header and which right-hand panel are visible from IsSimpleMode and
        /// IsSelfieMode. Simple plus selfie shows the compact header with category labels. Simple
        /// alone shows the compact header with category pickers. Normal plus selfie hides the
        /// legends and pickers and shows the labels. Normal alone shows legends and pickers.
        /// </summary>
        private static void OnSelfieOrSimpleChanged(DependencyObject d)
        {
            var diagramControl = (DiagramControl)d;
            // Both flags are read from the current property values rather than from the event
            // arguments, so whichever property changed, the layout matches both.
            var selfieIsTrue = diagramControl.IsSelfieMode;
            // The compact header's legend panel is not touched here; only the right-hand panels
            // are switched.
            if (diagramControl.IsSimpleMode)
            {
                diagramControl._headerNormal!.Visibility = Visibility.Collapsed;
                diagramControl._headerSimple!.Visibility = Visibility.Visible;
                // In selfie mode the category pickers are swapped for read-only category labels.
                if (selfieIsTrue)
                {
                    diagramControl._headerSimpleRight!.Visibility = Visibility.Collapsed;
                    diagramControl._headerSimpleRightSelfie!.Visibility = Visibility.Visible;
                }
                else
                {
                    diagramControl._headerSimpleRight!.Visibility = Visibility.Visible;
                    diagramControl._headerSimpleRightSelfie!.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                diagramControl._headerNormal!.Visibility = Visibility.Visible;
                diagramControl._headerSimple!.Visibility = Visibility.Collapsed;
                // In the normal layout, selfie mode also hides the legend check boxes, so series
                // toggling is unavailable there.
                if (selfieIsTrue)
                {
                    diagramControl._lineLegends!.Visibility = Visibility.Collapsed;
                    diagramControl._headerNormalRight!.Visibility = Visibility.Collapsed;
                    diagramControl._headerNormalRightSelfie!.Visibility = Visibility.Visible;
                }
                else
                {
                    diagramControl._lineLegends!.Visibility = Visibility.Visible;
                    diagramControl._headerNormalRight!.Visibility = Visibility.Visible;
                    diagramControl._headerNormalRightSelfie!.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Both mode callbacks ignore the new value and recompute the whole header layout.
        /// </summary>
        private static void OnIsSelfieModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OnSelfieOrSimpleChanged(d);
        }
        private static void OnIsSimpleModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OnSelfieOrSimpleChanged(d);
        }
        /// <summary>
        /// Turning marker mode off hides the marker values at once. The marker line and shared time
        /// are left for the view model to handle.
        /// </summary>
        private static void OnIsMarkerModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var diagramControl = (DiagramControl)d;
            if ((bool)e.NewValue == false)
                ((DiagramViewModel)diagramControl.DataContext).TimelineMarkerValuesVisibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Only the compact header's bottom margin depends on dark mode: 0 in dark mode, -3
        /// otherwise. The right margin stays 20.
        /// </summary>
        private static void OnIsDarkModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var diagramControl = (DiagramControl)d;
            if ((bool)e.NewValue)
                diagramControl._headerSimple!.Margin = new Thickness(0, 0, 20, 0);
            else
                diagramControl._headerSimple!.Margin = new Thickness(0, 0, 20, -3);
        }
        /// <summary>
        /// Forwards the flag to the view model without changing the layout.
        /// </summary>
        private static void OnIsUserModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DiagramViewModel)((DiagramControl)d).DataContext).IsUserMode = (bool)e.NewValue;
        }
        private static void OnUserStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var diagramControl = (DiagramControl)d;
            // Any new style also switches the view model into user mode, whatever IsUserMode holds
            // on this control.
            ((DiagramViewModel)diagramControl.DataContext).UserStyle = (CoreViewModel.UserModeStyle)e.NewValue;
            ((DiagramViewModel)diagramControl.DataContext).IsUserMode = true;
        }
        /// <summary>
        /// Reacts to a new marker time. Null clears the shared time, the marker line and the value
        /// display. A non-null time redraws the marker, but only on the timeline chart and only
        /// when it has data.
        /// </summary>
        private static void OnTimelineMarkerTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = (DiagramViewModel)((DiagramControl)d).DataContext;
            // The shared static time is cleared too, so every instance sees no marker.
            if (e.NewValue == null)
            {
                CoreViewModel.TimelineMarkerTime = null;
                viewModel.TimelineMarkerLine = null;
                viewModel.TimelineMarkerValuesVisibility = Visibility.Collapsed;
            }
            else
            {
                // Statistic and triple charts have no time axis, so a non-null time is ignored
                // there.
                if (viewModel.ChartMode != CoreViewModel.ChartModeType.Timeline) return;
                // Without a timeline series source there is nothing to place a marker on, and the
                // values stay as they were.
                if (viewModel.ItemsSourceTimelineSeries != null)
                {
                    // The line is rebuilt before the values are updated. The displayed time is
                    // then taken from the shared static time rather than from the value that
                    // triggered this callback.
                    viewModel.TimelineMarkerLine = viewModel.CreateMarkerLine();
                    viewModel.UpdateTimelineMarkerValues();
                    if (CoreViewModel.TimelineMarkerTime != null)
                        viewModel.TimelineMarkerValueTime = (DateTime)CoreViewModel.TimelineMarkerTime;
                    // The values are made visible last, after the line, the values and the time
                    // have all been filled in.
                    viewModel.TimelineMarkerValuesVisibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Moves the Y axis of each timeline line series to the requested side.
        /// </summary>
        private static void OnTimelineYAxisScaleLocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var diagramControl = (DiagramControl)d;
            // Before the named chart exists there is nothing to move.
            if (diagramControl._timelineChart == null) return;
            var seriesCollection = diagramControl._timelineChart.Series;
            // Entries that are not line series, or have no dependent range axis yet, are skipped
            // in the loop.
            if (seriesCollection.Count <= 0) return;
            foreach (var t in seriesCollection)
            {
                var lineSeries = t as LineSeries;
                if (lineSeries == null) continue;
                // A direct cast, so the dependent axis is expected to be a LinearAxis.
                var axisY1 = (LinearAxis)lineSeries.DependentRangeAxis;
                if (axisY1 == null) continue;
                // Assigned only on a real change, which avoids needless axis relayout.
                if (axisY1.Location != (AxisLocation)e.NewValue)
                    axisY1.Location = (AxisLocation)e.NewValue;
            }
        }
        /// <summary>
        /// Shows or hides series 0 in all three charts. Bar series are also taken off their chart
        /// while collapsed and put back on the host recorded at the first change.
        /// </summary>
        private static void OnIsFile1ShownPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var diagramControl = (DiagramControl)d;
            // Each chart is handled on its own, so a chart that has fewer series is skipped
            // without affecting the others.
            if (diagramControl._timelineChart != null)
            {
                var seriesCollection = diagramControl._timelineChart.Series;
                if (seriesCollection.Count > 0)
                {
                    // The timeline line series only has its visibility set; its host is never
                    // touched.
                    var series0 = seriesCollection[0] as LineSeries;
                    if (series0 != null) series0.Visibility = (Visibility)e.NewValue;
                }
            }

            // Statistic chart: visibility first, then the host detach or reattach, which reads the
            // visibility just set.
            if (diagramControl._statisticChart != null)
            {
                var seriesCollection = diagramControl._statisticChart.Series;
                if (seriesCollection.Count > 0)
                {
                    var series0 = seriesCollection[0] as BarSeries;
                    if (series0 != null)
                    {
                        series0.Visibility = (Visibility)e.NewValue;
                        // The host is cached only while the field is still empty, so the first
                        // host seen is kept for good. If the series had no host at that first
                        // change, the cache stays empty and the detach logic below is skipped.
                        if (diagramControl._seriesHostStatisticInit1 == null)
                            diagramControl._seriesHostStatisticInit1 = series0.SeriesHost;
                        // Collapsing clears SeriesHost; showing again restores the cached host
                        // only when the series has none. Repeated calls with the same visibility
                        // therefore change nothing.
                        if (diagramControl._seriesHostStatisticInit1 != null)
                        {
                            if (series0.Visibility == Visibility.Collapsed)
                                // ReSharper disable once RedundantCheckBeforeAssignment
                            {
                                if (series0.SeriesHost != null) series0.SeriesHost = null;
                            }
                            else if (series0.SeriesHost == null)
                            {
                                // Reattaching to the first recorded host puts the series back on
                                // this control's statistic chart after a collapse.
                                series0.SeriesHost = diagramControl._seriesHostStatisticInit1;
                            }
                        }
                    }
                }
            }

            // Triple chart: the same pattern with its own host cache, so the two bar charts never
            // share a host.
            if (diagramControl._tripleChart != null)
            {
                var seriesCollection = diagramControl._tripleChart.Series;
                if (seriesCollection.Count > 0)
                {
                    var series0 = seriesCollection[0] as BarSeries;
                    if (series0 != null)
                    {
                        series0.Visibility = (Visibility)e.NewValue;
                        // Caches the triple chart's first host for series 0, following the same
                        // first-host rule as the statistic chart.
                        if (diagramControl._seriesHostTripleInit1 == null)
                            diagramControl._seriesHostTripleInit1 = series0.SeriesHost;
                        if (diagramControl._seriesHostTripleInit1 != null)
                        {
                            if (series0.Visibility == Visibility.Collapsed)
                            {
                                if (series0.SeriesHost != null) series0.SeriesHost = null;
                            }
                            else if (series0.SeriesHost == null)
                            {
                                series0.SeriesHost = diagramControl._seriesHostTripleInit1;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same as the file 1 callback for series index 1 in each chart. The count check needs at
        /// least two series.
        /// </summary>
        private static void OnIsFile2ShownPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var diagramControl = (DiagramControl)d;
            if (diagramControl._timelineChart != null)
            {
                var seriesCollection = diagramControl._timelineChart.Series;
                if (seriesCollection.Count > 1)
                {
                    var series1 = seriesCollection[1] as LineSeries;
                    if (series1 != null) series1.Visibility = (Visibility)e.NewValue;
                }
            }

            if (diagramControl._statisticChart != null)
            {
                var seriesCollection = diagramControl._statisticChart.Series;
                if (seriesCollection.Count > 1)
                {
                    var series1 = seriesCollection[1] as BarSeries;
                    if (series1 != null)
                    {
                        series1.Visibility = (Visibility)e.NewValue;
                        if (diagramControl._seriesHostStatisticInit2 == null)
                            diagramControl._seriesHostStatisticInit2 = series1.SeriesHost;
                        if (diagramControl._seriesHostStatisticInit2 != null)
                        {
                            if (series1.Visibility == Visibility.Collapsed)
                            {
                                if (series1.SeriesHost != null) series1.SeriesHost = null;
                            }
                            else if (series1.SeriesHost == null)
                            {
                                series1.SeriesHost = diagramControl._seriesHostStatisticInit2;
                            }
                        }
                    }
                }
            }

            if (diagramControl._tripleChart != null)
            {
                var seriesCollection = diagramControl._tripleChart.Series;
                if (seriesCollection.Count > 1)
                {
                    var series1 = seriesCollection[1] as BarSeries;
                    if (series1 != null)
                    {
                        series1.Visibility = (Visibility)e.NewValue;
                        if (diagramControl._seriesHostTripleInit2 == null)
                            diagramControl._seriesHostTripleInit2 = series1.SeriesHost;
                        if (diagramControl._seriesHostTripleInit2 != null)
                        {
                            if (series1.Visibility == Visibility.Collapsed)
                            {
                                if (series1.SeriesHost != null) series1.SeriesHost = null;
                            }
                            else if (series1.SeriesHost == null)
                            {
                                series1.SeriesHost = diagramControl._seriesHostTripleInit2;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same as the file 1 callback for series index 2 in each chart. The count check needs at
        /// least three series.
        /// </summary>
        private static void OnIsFile3ShownPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var diagramControl = (DiagramControl)d;
            if (diagramControl._timelineChart != null)
            {
                var seriesCollection = diagramControl._timelineChart.Series;
                if (seriesCollection.Count > 2)
                {
                    var series2 = seriesCollection[2] as LineSeries;
                    if (series2 != null) series2.Visibility = (Visibility)e.NewValue;
                }
            }

            if (diagramControl._statisticChart != null)
            {
                var seriesCollection = diagramControl._statisticChart.Series;
                if (seriesCollection.Count > 2)
                {
                    var series2 = seriesCollection[2] as BarSeries;
                    if (series2 != null)
                    {
                        series2.Visibility = (Visibility)e.NewValue;
                        if (diagramControl._seriesHostStatisticInit3 == null)
                            diagramControl._seriesHostStatisticInit3 = series2.SeriesHost;
                        if (diagramControl._seriesHostStatisticInit3 != null)
                        {
                            if (series2.Visibility == Visibility.Collapsed)
                            {
                                if (series2.SeriesHost != null) series2.SeriesHost = null;
                            }
                            else if (series2.SeriesHost == null)
                            {
                                series2.SeriesHost = diagramControl._seriesHostStatisticInit3;
                            }
                        }
                    }
                }
            }

            if (diagramControl._tripleChart != null)
            {
                var seriesCollection = diagramControl._tripleChart.Series;
                if (seriesCollection.Count > 2)
                {
                    var series2 = seriesCollection[2] as BarSeries;
                    if (series2 != null)
                    {
                        series2.Visibility = (Visibility)e.NewValue;
                        if (diagramControl._seriesHostTripleInit3 == null)
                            diagramControl._seriesHostTripleInit3 = series2.SeriesHost;
                        if (diagramControl._seriesHostTripleInit3 != null)
                        {
                            if (series2.Visibility == Visibility.Collapsed)
                            {
                                if (series2.SeriesHost != null) series2.SeriesHost = null;
                            }
                            else if (series2.SeriesHost == null)
                            {
                                series2.SeriesHost = diagramControl._seriesHostTripleInit3;
                            }
                        }
                    }
                }
            }
        }

        // Event Handlers
        private void DiagramControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width-only changes are ignored. The height is stored as an int with the fraction
            // dropped, so 312.7 becomes 312.
            if (!e.HeightChanged) return;
            ((DiagramViewModel)((DiagramControl)sender).DataContext).ControlHeight = (int)e.NewSize.Height;
        }

        /// <summary>
        /// A right click anywhere on the control toggles arrow-key use for this diagram. It swaps
        /// which of the two key indicators is visible and reports the new locked state for this
        /// diagram's position to CoreViewModel.
        /// </summary>
        private void DiagramControl_OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var diagramControl = (DiagramControl)sender;
            ((DiagramViewModel)diagramControl.DataContext).ArrowKeysAreEnabled =
                !((DiagramViewModel)diagramControl.DataContext).ArrowKeysAreEnabled;
            // Read after the toggle, so this branch handles the newly enabled state.
            if (((DiagramViewModel)diagramControl.DataContext).ArrowKeysAreEnabled)
            {
                ((DiagramViewModel)diagramControl.DataContext).ArrowKeysAreVisible = Visibility.Visible;
                ((DiagramViewModel)diagramControl.DataContext).LockedKeysAreVisible = Visibility.Collapsed;
                // Enabled arrow keys mean this diagram is reported as not locked.
                CoreViewModel.SetWhichDiagramIsLocked(((DiagramViewModel)diagramControl.DataContext).ControlPosition,
                    false);
            }
            else
            {
                ((DiagramViewModel)diagramControl.DataContext).ArrowKeysAreVisible = Visibility.Collapsed;
                ((DiagramViewModel)diagramControl.DataContext).LockedKeysAreVisible = Visibility.Visible;
                // Disabled arrow keys mean this diagram is reported as locked.
                CoreViewModel.SetWhichDiagramIsLocked(((DiagramViewModel)diagramControl.DataContext).ControlPosition,
                    true);
            }
        }

        /// <summary>
        /// Before a line series tooltip opens, works out the Y axis value under the mouse and
        /// stores it as the view model's hover point. Only Y carries a value; X is always 0.
        /// </summary>
        private void LineSeries_OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            var lineSeries = (LineSeries)sender;
            var axisY1 = lineSeries.DependentRangeAxis;
            // The plot area is found by name in the series' visual subtree. If it is not there,
            // the hover point is left unchanged.
            var plotArea = FindDescendantWithName(lineSeries, "PlotArea");
            if (plotArea == null) return;
            var actualPosition = Mouse.GetPosition(plotArea);
            // Mouse Y grows downward from the top, while the axis position is taken from the
            // bottom. With a plot height of 200 and the mouse at Y 50, the axis is asked for the
            // value 150 pixels up.
            var axisPosition = plotArea.ActualHeight - actualPosition.Y;
            // The cast to double expects a numeric axis, as with the linear timeline axis.
            var axisValue = (double)axisY1.GetValueAtPosition(new UnitValue(axisPosition, Unit.Pixels));
            var viewModel = (DiagramViewModel)DataContext;
            // A new HoverPoint object is assigned each time, rather than the previous one being
            // changed in place.
            viewModel.ToolTipHoverPoint = new DiagramViewModel.HoverPoint
            {
                Position = new Point(0, axisValue)
            };
        }

        /// <summary>
        /// Maps the mouse X in the chart's plot area to a time between DateTimeReference and
        /// LogDataDurationMax. It hands that time, cut to whole seconds, to the view model. Returns
        /// false only when the plot area cannot be found, so callers skip their follow-up work.
        /// </summary>
        private bool UpdateActualTimeOfMousePointer(object sender)
        {
            // The sender is cast to Chart, so this is only called from the timeline chart's mouse
            // handlers.
            var plotArea = FindDescendantWithName((Chart)sender, "PlotArea");
            if (plotArea == null) return false;
            // ActualWidth is the rendered width, which the X position is divided by below.
            var actualWidth = plotArea.ActualWidth;
            var actualPosition = Mouse.GetPosition(plotArea);
            var viewModel = (DiagramViewModel)DataContext;
            var tRef = CoreViewModel.DateTimeReference.Ticks;
            var tMax = viewModel.LogDataDurationMax.Ticks - tRef;
            // tMax is the timeline span in ticks. The position is scaled by the width: with tMax
            // 1,000,000, a 500-pixel plot and the mouse at X 250, deltaT is 500,000.
            var deltaT = Convert.ToInt64(tMax * actualPosition.X / actualWidth);
            // The correction depends on the main window's state, so a maximized window uses a
            // different offset and scale than any other state.
            if (Application.Current.MainWindow!.WindowState == WindowState.Maximized)
            {
                // Maximized: from 500,000 subtract 1,000,000/500 = 2,000, giving 498,000; dividing
                // by 0.996 returns exactly 500,000.
                deltaT -= Convert.ToInt64(tMax / 500.0);
                deltaT = Convert.ToInt64(deltaT / 0.996);
            }
            else
            {
                // Other states: 1,000,000/410 rounds to 2,439, so 500,000 becomes 497,561;
                // dividing by 0.9951 gives 500,011 after rounding.
                deltaT -= Convert.ToInt64(tMax / 410.0);
                deltaT = Convert.ToInt64(deltaT / 0.9951);
            }

            // The mouse can sit left of or beyond the plot area, so the result is clamped into the
            // span. At X 0 in a maximized window, -2,000/0.996 gives -2,008, which becomes 0.
            if (deltaT < 0) deltaT = 0;
            if (deltaT > tMax) deltaT = tMax;
            var time1 = new DateTime(tRef + deltaT);
            // Drops the fraction of a second, so reference plus 12.7 seconds becomes reference
            // plus 12 seconds.
            time1 = new DateTime(time1.Year, time1.Month, time1.Day, time1.Hour, time1.Minute, time1.Second);
            // Resets all three shared per-file marker indices to -1 before the view model
            // recomputes the marker for the new time.
            CoreViewModel.TimelineMarkerIndexFile3 = CoreViewModel.TimelineMarkerIndexFile2 =
                CoreViewModel.TimelineMarkerIndexFile1 = -1;
            // The view model receives the computed time. How it stores the time and which values
            // it finds is up to UpdateTimelineMarkerData.
            viewModel.UpdateTimelineMarkerData(time1);
            return true;
        }

        /// <summary>
        /// A left click in marker mode on the timeline fixes the marker at the clicked time. It
        /// raises the view model's marker event and puts the shared state into clicked mode. A
        /// further click still repositions the marker, since this handler does not check the
        /// clicked state.
        /// </summary>
        private void TimelineChart_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Ignored outside marker mode and outside the timeline chart mode.
            if (IsMarkerMode == false ||
                ((DiagramViewModel)DataContext).ChartMode != CoreViewModel.ChartModeType.Timeline) return;
            // If the plot area is missing, nothing is raised and the clicked state is not set.
            if (UpdateActualTimeOfMousePointer(sender) == false) return;
            ((DiagramViewModel)DataContext).InvokeTimelineMarkerTimeChanged();
            // Set after the event is raised. While it stays true, the move and leave handlers
            // below return early, so they no longer move or clear the marker.
            CoreViewModel.TimelineMarkerIsInClickedState = true;
        }

        /// <summary>
        /// Makes the marker follow the mouse while marker mode is on, the chart shows the timeline
        /// and no click has fixed the marker.
        /// </summary>
        private void TimelineChart_OnMouseMove(object sender, MouseEventArgs e)
        {
            // The clicked state is shared by all instances, so a click on any diagram stops hover
            // tracking here too.
            if (IsMarkerMode == false || CoreViewModel.TimelineMarkerIsInClickedState ||
                ((DiagramViewModel)DataContext).ChartMode != CoreViewModel.ChartModeType.Timeline) return;
            if (UpdateActualTimeOfMousePointer(sender) == false) return;
            // Copies the shared time into the dependency property through the clamping setter.
            // OnTimelineMarkerTimeChanged then runs only if the clamped value differs from the
            // stored one.
            TimelineMarkerTime = CoreViewModel.TimelineMarkerTime;
        }

        /// <summary>
        /// Leaving the chart clears the hover marker, but only under the same conditions as hover
        /// tracking. A clicked marker therefore survives the mouse leaving.
        /// </summary>
        private void TimelineChart_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Same guard as the move handler, so a fixed marker is never cleared here.
            if (IsMarkerMode == false || CoreViewModel.TimelineMarkerIsInClickedState ||
                ((DiagramViewModel)DataContext).ChartMode != CoreViewModel.ChartModeType.Timeline) return;
            // Clears only the shared static time and indices and then raises the view model's
            // event. This control's TimelineMarkerTime property is not set here.
            CoreViewModel.TimelineMarkerTime = null;
            // The indices go back to -1, the same value UpdateActualTimeOfMousePointer uses before
            // a new marker is computed.
            CoreViewModel.TimelineMarkerIndexFile3 = CoreViewModel.TimelineMarkerIndexFile2 =
                CoreViewModel.TimelineMarkerIndexFile1 = -1;
            ((DiagramViewModel)DataContext).InvokeTimelineMarkerTimeChanged();
        }

        /// <summary>
        /// The six legend check-box handlers map ticked and unticked to Visible and Collapsed on
        /// the matching IsFileNShown. The actual series changes happen in those properties'
        /// callbacks.
        /// </summary>
        private void CbFile1Checked(object sender, RoutedEventArgs e)
        {
            IsFile1Shown = Visibility.Visible;
        }
        private void CbFile1Unchecked(object sender, RoutedEventArgs e)
        {
            IsFile1Shown = Visibility.Collapsed;
        }
        private void CbFile2Checked(object sender, RoutedEventArgs e)
        {
            IsFile2Shown = Visibility.Visible;
        }
        private void CbFile2Unchecked(object sender, RoutedEventArgs e)
        {
            IsFile2Shown = Visibility.Collapsed;
        }
        private void CbFile3Checked(object sender, RoutedEventArgs e)
        {
            IsFile3Shown = Visibility.Visible;
        }
        private void CbFile3Unchecked(object sender, RoutedEventArgs e)
        {
            IsFile3Shown = Visibility.Collapsed;
        }

        /// <summary>
        /// Mirrors view model changes back onto the mode radio buttons and option check boxes. This
        /// only happens while CoreViewModel reports a setup in progress; at all other times the
        /// method returns at once.
        /// </summary>
        internal void CheckForAdditionalWorkInCaseOfPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Outside setup, view model changes never reach these controls through this path.
            if (CoreViewModel.IsSetupOngoing == false) return;
            switch (e.PropertyName)
            {
                case nameof(DiagramViewModel.ChartMode):
                    // Ticking one radio button unchecks the other two, because all three share
                    // this control's own group name.
                    switch (((DiagramViewModel)DataContext).ChartMode)
                    {
                        case CoreViewModel.ChartModeType.Timeline:
                            _rbTimeline.IsChecked = true;
                            break;
                        case CoreViewModel.ChartModeType.Statistic:
                            _rbStatistic.IsChecked = true;
                            break;
                        case CoreViewModel.ChartModeType.Triple:
                            _rbTriple.IsChecked = true;
                            break;
                    }

                    break;
                case nameof(DiagramViewModel.QuantizationIsEnabled):
                    // Property names other than the five handled here fall through the switch and
                    // are ignored.
                    _cbQuantIsEnabled.IsChecked = ((DiagramViewModel)DataContext).QuantizationIsEnabled;
                    break;
                case nameof(DiagramViewModel.TripleMinimumIsEnabled):
                    _cbTripleShowMin.IsChecked = ((DiagramViewModel)DataContext).TripleMinimumIsEnabled;
                    break;
                case nameof(DiagramViewModel.TripleAverageIsEnabled):
                    _cbTripleShowAve.IsChecked = ((DiagramViewModel)DataContext).TripleAverageIsEnabled;
                    break;
                case nameof(DiagramViewModel.TripleMaximumIsEnabled):
                    _cbTripleShowMax.IsChecked = ((DiagramViewModel)DataContext).TripleMaximumIsEnabled;
                    break;
            }
        }

        // Helper methods
        private static FrameworkElement? FindDescendantWithName(DependencyObject root, string name)
        {
            // Depth-first, pre-order search of the visual tree below root. The first element whose
            // Name matches is returned, checked before its own children. If no element matches, or
            // the template has not been applied yet, the result is null.
            var count = VisualTreeHelper.GetChildrenCount(root);
            for (var i = 0; i < count; i++)
            {
                // Each visual child is cast to FrameworkElement before its Name is read.
                var child = (FrameworkElement)VisualTreeHelper.GetChild(root, i);
                if (child.Name == name) return child;

                // Searches a child's whole subtree before moving on to the next sibling, so a
                // match deep in an earlier branch wins over one in a later sibling.
                var found = FindDescendantWithName(child, name);
                if (found != null) return found;
            }

            // Reached when no descendant matches. Callers check for null and then skip their work.
            return null;
        }
    }
}
