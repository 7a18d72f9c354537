/*
 * Drives one chart panel of the log viewer: for the diagram at ControlPosition it picks up to
 * three log data series and computes their minimum, average and maximum. It publishes timeline,
 * statistic or triple chart data through change-notifying properties. Bound commands and the
 * parent view model's events feed into UpdateAll, which maps the file count and same-file category
 * count to series slots for UpdateShownData. That method computes inline, or via an asynchronous
 * delegate call after a global change; both paths serialize on _lock. Setup text is written as
 * "Key: value" lines and replayed in a fixed order, and UpdateTimelineMarkerData resolves a mouse
 * time to per-file sample indices for the marker values.
 */
using LogViewer.Commands;
using LogViewer.Contracts;
using LogViewer.Helpers;
using LogViewer.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Input;

namespace LogViewer.ViewModels
{
  /// <summary>
  /// ParentViewModel is cast to MainViewModel in the update, setup, marker and parent-event code,
  /// so the parent must be a MainViewModel before any of them runs.
  /// </summary>
  public class DiagramViewModel : CoreViewModel
  {
    #region Public Class HoverPoint
    /// <summary>
    /// Carries the mouse position for the hover tooltip; ToolTipHoverPoint compares only Position,
    /// so assigning a new instance at the same point is ignored.
    /// </summary>
    public class HoverPoint
    {
      public Point Position { get; set; }
    }
    #endregion Public Class HoverPoint

    #region Private Fields
    /// <summary>
    /// Serializes the three selection setters with UpdateShownDataAsync. Monitor locks are
    /// re-entrant, so a setter whose redraw runs inline on the same thread re-enters this lock,
    /// while a redraw started through BeginInvoke waits until the setter has returned.
    /// </summary>
    private readonly object _lock = new object();
    /// <summary>
    /// Starts as Undefined so the public constructor's assignment of Timeline passes the change
    /// check and sets the chart visibilities; the internal constructor never assigns it.
    /// </summary>
    private ChartModeType _chartMode = ChartModeType.Undefined;
    private Visibility _controlVisibility;
    /// <summary>
    /// Stays collapsed until UpdateAll sees a loaded file; Triple mode copies this value into
    /// TripleControlVisibility.
    /// </summary>
    private Visibility _chartModeVisibility = Visibility.Collapsed;
    private Visibility _timelineChartVisibility;
    private Visibility _timelineHorizontalLineVisibility = Visibility.Collapsed;
    private Visibility _statisticChartVisibility;
    private Visibility _quantizationControlVisibility = Visibility.Collapsed;
    private Visibility _tripleChartVisibility;
    private Visibility _tripleControlVisibility = Visibility.Collapsed;
    private Visibility _logCategorySameFileAddButtonVisibility = Visibility.Collapsed;
    private Visibility _logCategorySameFileSubButtonVisibility = Visibility.Collapsed;
    private Visibility _logCategorySameFile2comboBoxVisibility = Visibility.Collapsed;
    private Visibility _logCategorySameFile3comboBoxVisibility = Visibility.Collapsed;
    private Visibility _categoryColorVisibility = Visibility.Collapsed;
    private Visibility _timelineMarkerValuesVisibility = Visibility.Collapsed;
    private bool _quantizationIsEnabled;
    private bool _quantizationDecreaseEnabled = true;
    private bool _quantizationIncreaseEnabled = true;
    private bool _tripleMinimumIsEnabled = true;
    private bool _tripleAverageIsEnabled = true;
    private bool _tripleMaximumIsEnabled = true;
    private CoreViewModel _parentViewModel;
    private List<string> _setupInfo;
    private int _controlPosition;
    private readonly ITimelineModel _timelineModel;
    private readonly IStatisticModel _statisticModel;
    private TimelineSeries _itemsSourceTimelineSeries;
    private StatisticSeries _itemsSourceStatisticSeries;
    private TripleSeries _itemsSourceTripleSeries;
    private IEnumerable _itemsSourceTimelineHorizontalLine;
    private IEnumerable _timelineMarkerLine;
    private decimal _arithmeticMinimumFile1;
    private decimal _arithmeticMinimumFile2;
    private decimal _arithmeticMinimumFile3;
    private decimal _arithmeticAverageFile1;
    private decimal _arithmeticAverageFile2;
    private decimal _arithmeticAverageFile3;
    private decimal _arithmeticMaximumFile1;
    private decimal _arithmeticMaximumFile2;
    private decimal _arithmeticMaximumFile3;
    private decimal _timelineMarkerValueFile1;
    private decimal _timelineMarkerValueFile2;
    private decimal _timelineMarkerValueFile3;
    private DateTime _timelineMarkerValueTime = DateTimeReference;
    private string _nrOfRangesStatistic;
    private string _titleDiagram;
    private string _titleLogCategory1;
    private string _titleLogCategory2;
    private string _titleLogCategory3;
    private HoverPoint _toolTipHoverPoint;
    private int _logCategorySelected;
    private int _logCategorySelected2;
    private int _logCategorySelected3;
    private int _controlHeight;
    /// <summary>
    /// Lets the first LogCategorySelected assignment pass without hiding the hover line or
    /// redrawing; every later assignment does both.
    /// </summary>
    private bool _firstInitDone;
    /// <summary>
    /// Read only by ControlHeight: while set, the next height assignment redraws and clears it.
    /// </summary>
    private bool _nrOfDiagramsHasChanged;
    /// <summary>
    /// Set when files, the file count, the column layout, parent-driven steps or setup change; the
    /// next UpdateShownData that finds data runs the computation through the asynchronous delegate
    /// instead of inline and then clears it.
    /// </summary>
    private bool _somethingGlobalChanged;
    /// <summary>
    /// How many categories of File1 are charted together; only used when exactly one file is
    /// loaded.
    /// </summary>
    private int _nrOfLogCategoriesSameFile = 1;
    private bool _isUserMode = false;
    private UserModeStyle _userStyle = new UserModeStyle();
    private bool _arrowKeysAreEnabled = true;
    private Visibility _arrowKeysAreVisible = Visibility.Visible;
    private Visibility _lockedKeysAreVisible = Visibility.Collapsed;
    /// <summary>
    /// Holds UpdateShownDataAsync as a delegate so UpdateShownData can start it with BeginInvoke
    /// and OnUpdateShownDataCompleted can end it.
    /// </summary>
    private readonly UpdateShownDataDelegate _updateShownDataDelegate;
    #endregion Private Fields

    #region Eventhandling
    /// <summary>
    /// Raised by the NrOfLogCategoriesSameFile setter only when the count actually changes; the
    /// NrOfFiles handler writes the backing field directly and so does not raise it.
    /// </summary>
    public event EventHandler NrOfLogCategoriesSameFileChanged;
    public void InvokeNrOfLogCategoriesSameFileChanged()
    {
      NrOfLogCategoriesSameFileChanged?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler TimelineMarkerTimeChanged;
    public void InvokeTimelineMarkerTimeChanged()
    {
      TimelineMarkerTimeChanged?.Invoke(this, EventArgs.Empty);
    }
    #endregion

    /// <summary>
    /// Assigns ChartMode first so the timeline chart becomes visible at once; ControlPosition is
    /// still 0 when the setter reports the mode. Both constructors wire the same commands and the
    /// same update delegate.
    /// </summary>
    public DiagramViewModel()
    {
      ChartMode = ChartModeType.Timeline; // Default is Timeline

      _timelineModel = new TimelineModel();
      _statisticModel = new StatisticModel(this);
      _toolTipHoverPoint = new HoverPoint() {Position = new Point()};

      ChangeChartModeCommand = new ActionCommand(OnChangeChartModeExecuted);
      DecreaseSelectedLogCategoryCommand = new ActionCommand(OnDecreaseSelectedLogCategoryExecuted);
      IncreaseSelectedLogCategoryCommand = new ActionCommand(OnIncreaseSelectedLogCategoryExecuted);

      DecreaseQuantizationCommand = new ActionCommand(OnDecreaseQuantizationExecuted);
      IncreaseQuantizationCommand = new ActionCommand(OnIncreaseQuantizationExecuted);
      UseQuantizationChangedCommand = new ActionCommand(OnUseQuantizationChangedExecuted);

      TripleMinimumChangedCommand = new ActionCommand(OnTripleMinimumChangedExecuted);
      TripleAverageChangedCommand = new ActionCommand(OnTripleAverageChangedExecuted);
      TripleMaximumChangedCommand = new ActionCommand(OnTripleMaximumChangedExecuted);

      IncreaseNrOfLogCategoriesSameFileCommand = new ActionCommand(OnIncreaseNrOfLogCategoriesSameFileExecuted);
      DecreaseNrOfLogCategoriesSameFileCommand = new ActionCommand(OnDecreaseNrOfLogCategoriesSameFileExecuted);

      _updateShownDataDelegate = UpdateShownDataAsync;
    }

    /// <summary>
    /// Takes the timeline and statistic models from the caller and, unlike the public constructor,
    /// does not set ChartMode, so it stays Undefined and no chart visibility is set until a mode is
    /// chosen.
    /// </summary>
    internal DiagramViewModel(ITimelineModel timelineModel, IStatisticModel statisticModel)
    {
      _timelineModel = timelineModel;
      _statisticModel = statisticModel;
      _toolTipHoverPoint = new HoverPoint() {Position = new Point()};

      ChangeChartModeCommand = new ActionCommand(OnChangeChartModeExecuted);
      DecreaseSelectedLogCategoryCommand = new ActionCommand(OnDecreaseSelectedLogCategoryExecuted);
      IncreaseSelectedLogCategoryCommand = new ActionCommand(OnIncreaseSelectedLogCategoryExecuted);

      DecreaseQuantizationCommand = new ActionCommand(OnDecreaseQuantizationExecuted);
      IncreaseQuantizationCommand = new ActionCommand(OnIncreaseQuantizationExecuted);
      UseQuantizationChangedCommand = new ActionCommand(OnUseQuantizationChangedExecuted);

      TripleMinimumChangedCommand = new ActionCommand(OnTripleMinimumChangedExecuted);
      TripleAverageChangedCommand = new ActionCommand(OnTripleAverageChangedExecuted);
      TripleMaximumChangedCommand = new ActionCommand(OnTripleMaximumChangedExecuted);

      IncreaseNrOfLogCategoriesSameFileCommand = new ActionCommand(OnIncreaseNrOfLogCategoriesSameFileExecuted);
      DecreaseNrOfLogCategoriesSameFileCommand = new ActionCommand(OnDecreaseNrOfLogCategoriesSameFileExecuted);

      _updateShownDataDelegate = UpdateShownDataAsync;
    }

    public ICommand ChangeChartModeCommand { get; private set; }
    public ICommand DecreaseSelectedLogCategoryCommand { get; private set; }
    public ICommand IncreaseSelectedLogCategoryCommand { get; private set; }

    public ICommand DecreaseQuantizationCommand { get; private set; }
    public ICommand IncreaseQuantizationCommand { get; private set; }
    public ICommand UseQuantizationChangedCommand { get; private set; }

    public ICommand TripleMinimumChangedCommand { get; private set; }
    public ICommand TripleAverageChangedCommand { get; private set; }
    public ICommand TripleMaximumChangedCommand { get; private set; }

    public ICommand IncreaseNrOfLogCategoriesSameFileCommand { get; private set; }
    public ICommand DecreaseNrOfLogCategoriesSameFileCommand { get; private set; }

    /// <summary>
    /// Storing the height redraws only while _nrOfDiagramsHasChanged is set, and clearing the flag
    /// afterwards keeps later height changes from redrawing again.
    /// </summary>
    internal int ControlHeight
    {
      get { return _controlHeight; }
      set
      {
        _controlHeight = value;
        if (_nrOfDiagramsHasChanged)
        {
          UpdateAll();
          _nrOfDiagramsHasChanged = false;
        }
      }
    }

    #region ChartMode
    /// <summary>
    /// Only a real change reaches the branches. Each mode shows its own chart and hides the other
    /// two; Statistic leaves QuantizationControlVisibility untouched because UpdateShownDataAsync
    /// sets it from the statistic model, and Triple shows its controls only if ChartModeVisibility
    /// is already visible. The mode is also reported per ControlPosition.
    /// </summary>
    internal ChartModeType ChartMode
    {
      get { return _chartMode; }
      set
      {
        if (value != _chartMode)
        {
          _chartMode = value;
          SetDiagramChartModeType(ControlPosition, _chartMode);

          if (_chartMode == ChartModeType.Timeline)
          {
            TripleChartVisibility = Visibility.Collapsed;
            StatisticChartVisibility = Visibility.Collapsed;
            TimelineChartVisibility = Visibility.Visible;
            QuantizationControlVisibility = Visibility.Collapsed;
            TripleControlVisibility = Visibility.Collapsed;
          }
          else if (_chartMode == ChartModeType.Statistic)
          {
            TripleChartVisibility = Visibility.Collapsed;
            TimelineChartVisibility = Visibility.Collapsed;
            StatisticChartVisibility = Visibility.Visible;
            TripleControlVisibility = Visibility.Collapsed;
          }
          else if (_chartMode == ChartModeType.Triple)
          {
            TimelineChartVisibility = Visibility.Collapsed;
            StatisticChartVisibility = Visibility.Collapsed;
            TripleChartVisibility = Visibility.Visible;
            QuantizationControlVisibility = Visibility.Collapsed;
            TripleControlVisibility = ChartModeVisibility;
          }
          OnPropertyChanged(nameof(ChartMode));
        }
      }
    }
    #endregion ChartMode

    #region ParentViewModel
    /// <summary>
    /// value must not be null, since handlers are attached to it without a check. Removing each
    /// handler before adding it keeps a parent that is set again later from receiving the same
    /// handler twice; the old parent's handlers are not touched here.
    /// </summary>
    public CoreViewModel ParentViewModel
    {
      private get { return _parentViewModel; }
      set
      {
        if (value != _parentViewModel)
        {
          _parentViewModel = value;

          _parentViewModel.PropertyChanged -= OnCheckForAdditionalWorkInCaseOfParentViewModelPropertyChanged;
          _parentViewModel.PropertyChanged += OnCheckForAdditionalWorkInCaseOfParentViewModelPropertyChanged;

          _parentViewModel.LogCategorySelectedDecreasing -= OnLogCategorySelectedDecreasing;
          _parentViewModel.LogCategorySelectedDecreasing += OnLogCategorySelectedDecreasing;

          _parentViewModel.LogCategorySelectedIncreasing -= OnLogCategorySelectedIncreasing;
          _parentViewModel.LogCategorySelectedIncreasing += OnLogCategorySelectedIncreasing;

          _parentViewModel.SetupInfoGettingDiagram -= OnSetupInfoGetting;
          _parentViewModel.SetupInfoGettingDiagram += OnSetupInfoGetting;

          _parentViewModel.SetupInfoSettingDiagram -= OnSetupInfoSetting;
          _parentViewModel.SetupInfoSettingDiagram += OnSetupInfoSetting;
        }
      }
    }
    #endregion ParentViewModel

    #region SetupInfo
    /// <summary>
    /// Exchange buffer for the setup text: OnSetupInfoGetting fills it when the parent raises
    /// SetupInfoGettingDiagram, and OnSetupInfoSetting reads it, so the lines must be stored before
    /// SetupInfoSettingDiagram is raised.
    /// </summary>
    public List<string> SetupInfo
    {
      get { return _setupInfo; }
      set
      {
        if (value != _setupInfo)
        {
          _setupInfo = value;
        }
      }
    }
    #endregion SetupInfo

    /// <summary>
    /// Key passed to SetDiagramChartModeType, SetDiagramLogCategorySelected and
    /// SetWhichDiagramIsLocked and used to index ListDiagramChangeAllChange; changing it raises no
    /// notification.
    /// </summary>
    public int ControlPosition
    {
      get { return _controlPosition; }
      set
      {
        if (value != _controlPosition)
        {
          _controlPosition = value;
        }
      }
    }

    /// <summary>
    /// Smallest and largest statistic key over all series drawn in the last timeline update;
    /// CreateMarkerLine uses them as the vertical extent of the marker line.
    /// </summary>
    public double ArithmeticMinimumTotal { get; set; }
    public double ArithmeticMaximumTotal { get; set; }

    public Visibility ControlVisibility
    {
      internal get { return _controlVisibility; }
      set
      {
        if (value != _controlVisibility)
        {
          _controlVisibility = value;
          OnPropertyChanged(nameof(ControlVisibility));
        }
      }
    }

    public Visibility ChartModeVisibility
    {
      internal get { return _chartModeVisibility; }
      set
      {
        if (value != _chartModeVisibility)
        {
          _chartModeVisibility = value;
          OnPropertyChanged(nameof(ChartModeVisibility));
        }
      }
    }

    public Visibility TimelineChartVisibility
    {
      get { return _timelineChartVisibility; }
      set
      {
        if (value != _timelineChartVisibility)
        {
          _timelineChartVisibility = value;
          OnPropertyChanged(nameof(TimelineChartVisibility));
        }
      }
    }

    public Visibility StatisticChartVisibility
    {
      get { return _statisticChartVisibility; }
      set
      {
        if (value != _statisticChartVisibility)
        {
          _statisticChartVisibility = value;
          OnPropertyChanged(nameof(StatisticChartVisibility));
        }
      }
    }

    public Visibility TripleChartVisibility
    {
      get { return _tripleChartVisibility; }
      set
      {
        if (value != _tripleChartVisibility)
        {
          _tripleChartVisibility = value;
          OnPropertyChanged(nameof(TripleChartVisibility));
        }
      }
    }

    /// <summary>
    /// value must not be null. A new position rebuilds the horizontal line from the new Y before
    /// making it visible, so the line never appears at the previous height.
    /// </summary>
    public HoverPoint ToolTipHoverPoint
    {
      internal get { return _toolTipHoverPoint; }
      set
      {
        if (value.Position != _toolTipHoverPoint.Position)
        {
          _toolTipHoverPoint = value;

          UpdateHorizontalLine();
          TimelineHorizontalLineVisibility = Visibility.Visible;
          OnPropertyChanged(nameof(ToolTipHoverPoint));
        }
      }
    }

    public Visibility TimelineHorizontalLineVisibility
    {
      get { return _timelineHorizontalLineVisibility; }
      set
      {
        if (value != _timelineHorizontalLineVisibility)
        {
          _timelineHorizontalLineVisibility = value;
          OnPropertyChanged(nameof(TimelineHorizontalLineVisibility));
        }
      }
    }

    /// <summary>
    /// No equality check: every assignment, even of the same index, reports the selection, notifies
    /// and, after the first one, hides the hover line and redraws unless setup is in progress.
    /// Setup stores -1 for a category it could not find.
    /// </summary>
    public int LogCategorySelected
    {
      get { return _logCategorySelected; }
      set
      {
        lock (_lock)
        {
          _logCategorySelected = value;

          SetDiagramLogCategorySelected(ControlPosition, _logCategorySelected);
          OnPropertyChanged(nameof(LogCategorySelected));
          LogCategorySelectedLast = _logCategorySelected;

          if (!_firstInitDone)
          {
            _firstInitDone = true;
          }
          else
          {
            TimelineHorizontalLineVisibility = Visibility.Collapsed;
            ItemsSourceTimelineHorizontalLine = null;

            if (!IsSetupOngoing)
              UpdateAll();
          }
        }
      }
    }

    /// <summary>
    /// Second File1 category when two or three same-file categories are shown; every assignment
    /// outside setup redraws, under the same lock as the first selection.
    /// </summary>
    public int LogCategorySelected2
    {
      get { return _logCategorySelected2; }
      set
      {
        lock (_lock)
        {
          _logCategorySelected2 = value;
          OnPropertyChanged(nameof(LogCategorySelected2));

          if (!IsSetupOngoing)
            UpdateAll();
        }
      }
    }

    /// <summary>
    /// Third File1 category, used only when NrOfLogCategoriesSameFile is 3; same locking and redraw
    /// rule as the second.
    /// </summary>
    public int LogCategorySelected3
    {
      get { return _logCategorySelected3; }
      set
      {
        lock (_lock)
        {
          _logCategorySelected3 = value;
          OnPropertyChanged(nameof(LogCategorySelected3));

          if (!IsSetupOngoing)
            UpdateAll();
        }
      }
    }

    #region Visibility
    public Visibility LogCategorySameFileAddButtonVisibility
    {
      get { return _logCategorySameFileAddButtonVisibility; }
      set
      {
        if (value != _logCategorySameFileAddButtonVisibility)
        {
          _logCategorySameFileAddButtonVisibility = value;
          OnPropertyChanged(nameof(LogCategorySameFileAddButtonVisibility));
        }
      }
    }

    public Visibility LogCategorySameFileSubButtonVisibility
    {
      get { return _logCategorySameFileSubButtonVisibility; }
      set
      {
        if (value != _logCategorySameFileSubButtonVisibility)
        {
          _logCategorySameFileSubButtonVisibility = value;
          OnPropertyChanged(nameof(LogCategorySameFileSubButtonVisibility));
        }
      }
    }

    public Visibility LogCategorySameFile2comboBoxVisibility
    {
      get { return _logCategorySameFile2comboBoxVisibility; }
      set
      {
        if (value != _logCategorySameFile2comboBoxVisibility)
        {
          _logCategorySameFile2comboBoxVisibility = value;
          OnPropertyChanged(nameof(LogCategorySameFile2comboBoxVisibility));
        }
      }
    }

    public Visibility LogCategorySameFile3comboBoxVisibility
    {
      get { return _logCategorySameFile3comboBoxVisibility; }
      set
      {
        if (value != _logCategorySameFile3comboBoxVisibility)
        {
          _logCategorySameFile3comboBoxVisibility = value;
          OnPropertyChanged(nameof(LogCategorySameFile3comboBoxVisibility));
        }
      }
    }

    public Visibility CategoryColorVisibility
    {
      get { return _categoryColorVisibility; }
      set
      {
        if (value != _categoryColorVisibility)
        {
          _categoryColorVisibility = value;
          OnPropertyChanged(nameof(CategoryColorVisibility));
        }
      }
    }

    public Visibility TimelineMarkerValuesVisibility
    {
      get { return _timelineMarkerValuesVisibility; }
      set
      {
        if (value != _timelineMarkerValuesVisibility)
        {
          _timelineMarkerValuesVisibility = value;
          OnPropertyChanged(nameof(TimelineMarkerValuesVisibility));
        }
      }
    }
    #endregion Visibility

    #region LogCategoriesSameFile
    /// <summary>
    /// Not range-checked here: the commands keep it between 1 and 3, the setup reader assigns
    /// whatever integer it parses, and UpdateAll treats any value other than 1 or 2 like 3.
    /// </summary>
    public int NrOfLogCategoriesSameFile
    {
      get { return _nrOfLogCategoriesSameFile; }
      set
      {
        if (value != _nrOfLogCategoriesSameFile)
        {
          _nrOfLogCategoriesSameFile = value;
          InvokeNrOfLogCategoriesSameFileChanged();
        }
      }
    }
    #endregion LogCategoriesSameFile

    #region Quantization
    public Visibility QuantizationControlVisibility
    {
      get { return _quantizationControlVisibility; }
      set
      {
        if (value != _quantizationControlVisibility)
        {
          _quantizationControlVisibility = value;
          OnPropertyChanged(nameof(QuantizationControlVisibility));
        }
      }
    }

    public bool QuantizationIsEnabled
    {
      get { return _quantizationIsEnabled; }
      set
      {
        if (value != _quantizationIsEnabled)
        {
          _quantizationIsEnabled = value;
          OnPropertyChanged(nameof(QuantizationIsEnabled));
        }
      }
    }

    public bool QuantizationDecreaseEnabled
    {
      get { return _quantizationDecreaseEnabled; }
      set
      {
        if (value != _quantizationDecreaseEnabled)
        {
          _quantizationDecreaseEnabled = value;
          OnPropertyChanged(nameof(QuantizationDecreaseEnabled));
        }
      }
    }

    public bool QuantizationIncreaseEnabled
    {
      get { return _quantizationIncreaseEnabled; }
      set
      {
        if (value != _quantizationIncreaseEnabled)
        {
          _quantizationIncreaseEnabled = value;
          OnPropertyChanged(nameof(QuantizationIncreaseEnabled));
        }
      }
    }
    #endregion Quantization

    #region Triple
    public Visibility TripleControlVisibility
    {
      get { return _tripleControlVisibility; }
      set
      {
        if (value != _tripleControlVisibility)
        {
          _tripleControlVisibility = value;
          OnPropertyChanged(nameof(TripleControlVisibility));
        }
      }
    }

    public bool TripleMinimumIsEnabled
    {
      get { return _tripleMinimumIsEnabled; }
      set
      {
        if (value != _tripleMinimumIsEnabled)
        {
          _tripleMinimumIsEnabled = value;
          OnPropertyChanged(nameof(TripleMinimumIsEnabled));
        }
      }
    }

    public bool TripleAverageIsEnabled
    {
      get { return _tripleAverageIsEnabled; }
      set
      {
        if (value != _tripleAverageIsEnabled)
        {
          _tripleAverageIsEnabled = value;
          OnPropertyChanged(nameof(TripleAverageIsEnabled));
        }
      }
    }

    public bool TripleMaximumIsEnabled
    {
      get { return _tripleMaximumIsEnabled; }
      set
      {
        if (value != _tripleMaximumIsEnabled)
        {
          _tripleMaximumIsEnabled = value;
          OnPropertyChanged(nameof(TripleMaximumIsEnabled));
        }
      }
    }
    #endregion Triple

    #region Statistical Values
    public decimal ArithmeticMinimumFile1
    {
      get { return _arithmeticMinimumFile1; }
      set
      {
        if (_arithmeticMinimumFile1 != value)
        {
          _arithmeticMinimumFile1 = value;
          OnPropertyChanged(nameof(ArithmeticMinimumFile1));
        }
      }
    }

    public decimal ArithmeticMinimumFile2
    {
      get { return _arithmeticMinimumFile2; }
      set
      {
        if (_arithmeticMinimumFile2 != value)
        {
          _arithmeticMinimumFile2 = value;
          OnPropertyChanged(nameof(ArithmeticMinimumFile2));
        }
      }
    }

    public decimal ArithmeticMinimumFile3
    {
      get { return _arithmeticMinimumFile3; }
      set
      {
        if (_arithmeticMinimumFile3 != value)
        {
          _arithmeticMinimumFile3 = value;
          OnPropertyChanged(nameof(ArithmeticMinimumFile3));
        }
      }
    }

    public decimal ArithmeticAverageFile1
    {
      get { return _arithmeticAverageFile1; }
      set
      {
        if (_arithmeticAverageFile1 != value)
        {
          _arithmeticAverageFile1 = value;
          OnPropertyChanged(nameof(ArithmeticAverageFile1));
        }
      }
    }

    public decimal ArithmeticAverageFile2
    {
      get { return _arithmeticAverageFile2; }
      set
      {
        if (_arithmeticAverageFile2 != value)
        {
          _arithmeticAverageFile2 = value;
          OnPropertyChanged(nameof(ArithmeticAverageFile2));
        }
      }
    }

    public decimal ArithmeticAverageFile3
    {
      get { return _arithmeticAverageFile3; }
      set
      {
        if (_arithmeticAverageFile3 != value)
        {
          _arithmeticAverageFile3 = value;
          OnPropertyChanged(nameof(ArithmeticAverageFile3));
        }
      }
    }

    public decimal ArithmeticMaximumFile1
    {
      get { return _arithmeticMaximumFile1; }
      set
      {
        if (_arithmeticMaximumFile1 != value)
        {
          _arithmeticMaximumFile1 = value;
          OnPropertyChanged(nameof(ArithmeticMaximumFile1));
        }
      }
    }

    public decimal ArithmeticMaximumFile2
    {
      get { return _arithmeticMaximumFile2; }
      set
      {
        if (_arithmeticMaximumFile2 != value)
        {
          _arithmeticMaximumFile2 = value;
          OnPropertyChanged(nameof(ArithmeticMaximumFile2));
        }
      }
    }

    public decimal ArithmeticMaximumFile3
    {
      get { return _arithmeticMaximumFile3; }
      set
      {
        if (_arithmeticMaximumFile3 != value)
        {
          _arithmeticMaximumFile3 = value;
          OnPropertyChanged(nameof(ArithmeticMaximumFile3));
        }
      }
    }
    #endregion Statistical Values

    #region Timeline Marker Values
    public decimal TimelineMarkerValueFile1
    {
      get { return _timelineMarkerValueFile1; }
      set
      {
        if (_timelineMarkerValueFile1 != value)
        {
          _timelineMarkerValueFile1 = value;
          OnPropertyChanged(nameof(TimelineMarkerValueFile1));
        }
      }
    }

    public decimal TimelineMarkerValueFile2
    {
      get { return _timelineMarkerValueFile2; }
      set
      {
        if (_timelineMarkerValueFile2 != value)
        {
          _timelineMarkerValueFile2 = value;
          OnPropertyChanged(nameof(TimelineMarkerValueFile2));
        }
      }
    }

    public decimal TimelineMarkerValueFile3
    {
      get { return _timelineMarkerValueFile3; }
      set
      {
        if (_timelineMarkerValueFile3 != value)
        {
          _timelineMarkerValueFile3 = value;
          OnPropertyChanged(nameof(TimelineMarkerValueFile3));
        }
      }
    }

    public DateTime TimelineMarkerValueTime
    {
      get { return _timelineMarkerValueTime; }
      set
      {
        if (_timelineMarkerValueTime != value)
        {
          _timelineMarkerValueTime = value;
          OnPropertyChanged(nameof(TimelineMarkerValueTime));
        }
      }
    }
    #endregion Timeline Marker Values

    #region NrOfRanges
    /// <summary>
    /// Holds the statistic model's range text of the form "N Ranges"; GetActualNrOfRanges and
    /// OnSetupInfoGetting both read the number before the first space.
    /// </summary>
    public string NrOfRangesStatistic
    {
      get { return _nrOfRangesStatistic; }
      set
      {
        if (_nrOfRangesStatistic != value)
        {
          // 0 and 1 ranges are shown as an empty string; GetActualNrOfRanges then reports 2 and
          // the setup writer reports 0.
          if (value.Equals("0 Ranges") || value.Equals("1 Ranges"))
            _nrOfRangesStatistic = "";
          else
            _nrOfRangesStatistic = value;
          
          OnPropertyChanged(nameof(NrOfRangesStatistic));
        }
      }
    }
    #endregion NrOfRanges

    #region Titles
    public string TitleDiagram
    {
      get { return _titleDiagram; }
      set
      {
        if (_titleDiagram != value)
        {
          _titleDiagram = value;
          OnPropertyChanged(nameof(TitleDiagram));
        }
      }
    }

    public string TitleLogCategory1
    {
      get { return _titleLogCategory1; }
      set
      {
        if (_titleLogCategory1 != value)
        {
          _titleLogCategory1 = value;
          OnPropertyChanged(nameof(TitleLogCategory1));
        }
      }
    }

    public string TitleLogCategory2
    {
      get { return _titleLogCategory2; }
      set
      {
        if (_titleLogCategory2 != value)
        {
          _titleLogCategory2 = value;
          OnPropertyChanged(nameof(TitleLogCategory2));
        }
      }
    }

    public string TitleLogCategory3
    {
      get { return _titleLogCategory3; }
      set
      {
        if (_titleLogCategory3 != value)
        {
          _titleLogCategory3 = value;
          OnPropertyChanged(nameof(TitleLogCategory3));
        }
      }
    }
    #endregion Titles

    #region ItemsSource
    /// <summary>
    /// TimelineSeries does not override Equals, so this is a reference comparison;
    /// UpdateShownDataAsync builds a new instance on every timeline run, so each run raises the
    /// notification.
    /// </summary>
    public TimelineSeries ItemsSourceTimelineSeries
    {
      get { return _itemsSourceTimelineSeries; }
      set
      {
        if (!Equals(value, _itemsSourceTimelineSeries))
        {
          _itemsSourceTimelineSeries = value;
          OnPropertyChanged(nameof(ItemsSourceTimelineSeries));
        }
      }
    }

    /// <summary>
    /// Filled from the statistic model's result and also handed back to it when quantization is
    /// stepped.
    /// </summary>
    public StatisticSeries ItemsSourceStatisticSeries
    {
      get { return _itemsSourceStatisticSeries; }
      set
      {
        if (!Equals(value, _itemsSourceStatisticSeries))
        {
          _itemsSourceStatisticSeries = value;
          OnPropertyChanged(nameof(ItemsSourceStatisticSeries));
        }
      }
    }

    /// <summary>
    /// TripleSeries does not override Equals either, so every triple run with a new instance
    /// notifies.
    /// </summary>
    public TripleSeries ItemsSourceTripleSeries
    {
      get { return _itemsSourceTripleSeries; }
      set
      {
        if (!Equals(value, _itemsSourceTripleSeries))
        {
          _itemsSourceTripleSeries = value;
          OnPropertyChanged(nameof(ItemsSourceTripleSeries));
        }
      }
    }

    /// <summary>
    /// LogCategorySelected sets this to null to remove the line, and the LogDataDurationMax handler
    /// only rebuilds it while it is non-null.
    /// </summary>
    public IEnumerable ItemsSourceTimelineHorizontalLine
    {
      get { return _itemsSourceTimelineHorizontalLine; }
      set 
      {
        if (!Equals(value, _itemsSourceTimelineHorizontalLine))
        {
          _itemsSourceTimelineHorizontalLine = value;
          OnPropertyChanged(nameof(ItemsSourceTimelineHorizontalLine));
        }
      }
    }

    /// <summary>
    /// Two points at the marker time, built by CreateMarkerLine; null when no marker time is set.
    /// </summary>
    public IEnumerable TimelineMarkerLine
    {
      get { return _timelineMarkerLine; }
      set
      {
        if (!Equals(value, _timelineMarkerLine))
        {
          _timelineMarkerLine = value;
          OnPropertyChanged(nameof(TimelineMarkerLine));
        }
      }
    }
    #endregion ItemsSource

    public bool IsUserMode
    {
      get { return _isUserMode; }
      set
      {
        if (_isUserMode != value)
        {
          _isUserMode = value;
          OnPropertyChanged(nameof(IsUserMode));
        }
      }
    }

    public UserModeStyle UserStyle
    {
      get { return _userStyle; }
      set
      {
        if (!Equals(value, _userStyle))
        {
          _userStyle = value;
          OnPropertyChanged(nameof(UserStyle));
        }
      }
    }

    /// <summary>
    /// False when setup marks this diagram as locked; both category step methods then return
    /// without changing anything.
    /// </summary>
    public bool ArrowKeysAreEnabled
    {
      get { return _arrowKeysAreEnabled; }
      set
      {
        if (_arrowKeysAreEnabled != value)
        {
          _arrowKeysAreEnabled = value;
          OnPropertyChanged(nameof(ArrowKeysAreEnabled));
        }
      }
    }

    public Visibility ArrowKeysAreVisible
    {
      get { return _arrowKeysAreVisible; }
      set
      {
        if (_arrowKeysAreVisible != value)
        {
          _arrowKeysAreVisible = value;
          OnPropertyChanged(nameof(ArrowKeysAreVisible));
        }
      }
    }

    public Visibility LockedKeysAreVisible
    {
      get { return _lockedKeysAreVisible; }
      set
      {
        if (_lockedKeysAreVisible != value)
        {
          _lockedKeysAreVisible = value;
          OnPropertyChanged(nameof(LockedKeysAreVisible));
        }
      }
    }

    /// <summary>
    /// Reacts to the parent's property changes by resetting quantization, selections or the
    /// same-file count as each case needs, and redrawing where the change affects the chart.
    /// </summary>
    internal void OnCheckForAdditionalWorkInCaseOfParentViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        // A new category list invalidates quantization and every index. Each selection setter
        // redraws on its own unless setup is ongoing, so this can redraw up to three times; the
        // very first assignment of LogCategorySelected does not.
        case nameof(LogCategories):
          _statisticModel.ResetQuantization();
          OnPropertyChanged(nameof(LogCategories));
          LogCategorySelected = 0;
          LogCategorySelected2 = 0;
          LogCategorySelected3 = 0;

          break;

        case nameof(MainViewModel.File1IsLoaded):
          // The category colour legend is shown only when File1 is loaded and it is the only file.
          CategoryColorVisibility = (((MainViewModel) ParentViewModel).File1IsLoaded == Visibility.Visible && ((MainViewModel) ParentViewModel).NrOfFiles == 1 ? Visibility.Visible : Visibility.Collapsed);

          break;

        case "NrOfDiagrams":
          break;

        // Writes the field rather than the property, so falling back to one category per file
        // raises no NrOfLogCategoriesSameFileChanged.
        case nameof(MainViewModel.NrOfFiles):
          _somethingGlobalChanged = true;
          _nrOfLogCategoriesSameFile = 1;
          _statisticModel.ResetQuantization();

          CategoryColorVisibility = (((MainViewModel) ParentViewModel).File1IsLoaded == Visibility.Visible && ((MainViewModel) ParentViewModel).NrOfFiles == 1 ? Visibility.Visible : Visibility.Collapsed);

          if (!IsSetupOngoing)
            UpdateAll();
          break;

        // New data in a file redraws even while setup is in progress, unlike the other cases, and
        // because of the flag the redraw takes the asynchronous path.
        case nameof(LogDataFile1):
          _somethingGlobalChanged = true;
          _statisticModel.ResetQuantization();

          UpdateAll();
          break;

        case nameof(LogDataFile2):
          _somethingGlobalChanged = true;
          _statisticModel.ResetQuantization();

          UpdateAll();
          break;

        case nameof(LogDataFile3):
          _somethingGlobalChanged = true;
          _statisticModel.ResetQuantization();

          UpdateAll();
          break;

        // Only an existing hover line is stretched to the new maximum duration.
        case nameof(LogDataDurationMax):
          if (ItemsSourceTimelineHorizontalLine != null)
            UpdateHorizontalLine();

          break;

        // The column layout only affects the timeline, so hidden diagrams and other modes skip the
        // redraw.
        case nameof(MainViewModel.IsTwoColumns):
          if (ControlVisibility == Visibility.Visible && ChartMode == ChartModeType.Timeline)
          {
            _somethingGlobalChanged = true;
            if (!IsSetupOngoing)
              UpdateAll();
          }

          break;
      }
    }

    /// <summary>
    /// obj is the command parameter and must not be null; its text picks the mode, any other text
    /// keeps the current one, and the redraw runs in every case unless setup is in progress.
    /// </summary>
    private void OnChangeChartModeExecuted(object obj)
    {
      var keyValue = obj.ToString();

      if (keyValue.Equals("Timeline"))
        ChartMode = ChartModeType.Timeline;
      else if (keyValue.Equals("Statistic"))
        ChartMode = ChartModeType.Statistic;
      else if (keyValue.Equals("Triple"))
        ChartMode = ChartModeType.Triple;

      if (!IsSetupOngoing)
        UpdateAll();
    }

    /// <summary>
    /// A step requested by the parent counts as a global change, so the redraw it causes runs
    /// asynchronously. The event args are passed on as the command parameter, so any non-null args
    /// take the multi-diagram branch with the per-position step size.
    /// </summary>
    private void OnLogCategorySelectedDecreasing(object sender, EventArgs eventArgs)
    {
      _somethingGlobalChanged = true;
      OnDecreaseSelectedLogCategoryExecuted(eventArgs);
    }

    private void OnLogCategorySelectedIncreasing(object sender, EventArgs eventArgs)
    {
      _somethingGlobalChanged = true;
      OnIncreaseSelectedLogCategoryExecuted(eventArgs);
    }

    /// <summary>
    /// Steps the first category backwards. A null parameter moves by one and wraps from 0 to the
    /// last category; otherwise the step comes from ListDiagramChangeAllChange for this position.
    /// </summary>
    internal void OnDecreaseSelectedLogCategoryExecuted(object obj)
    {
      if (!ArrowKeysAreEnabled)
        return;

      if (obj == null) // Only one diagram in DockedWindow
      {
        if (LogCategorySelected > 0)
          LogCategorySelected--;
        else
          LogCategorySelected = LogCategories.Count - 1;
      }
      else  // At least two diagrams in DockedWindow
      {
        int changeAllValue = ListDiagramChangeAllChange[ControlPosition];

        // A step size of 0 leaves the selection unchanged.
        if (changeAllValue == 0)
          return;

        if (LogCategorySelected - changeAllValue >= 0)
          LogCategorySelected -= changeAllValue;
        else
        {
          // Adds whole list lengths until the result is not negative: with 5 categories, index 1
          // and step 3, temp becomes 5 and the new index is 5 + 1 - 3 = 3.
          int temp = 0;
          do
          {
            temp += LogCategories.Count;
          }
          while ((temp + LogCategorySelected - changeAllValue) < 0);

          LogCategorySelected = temp + LogCategorySelected - changeAllValue;
        }
      }
    }

    /// <summary>
    /// The new slot starts at the first category. Its setter already redraws outside setup while
    /// the count is still the old one, then the count rises and UpdateAll draws again with the
    /// extra series.
    /// </summary>
    private void OnIncreaseNrOfLogCategoriesSameFileExecuted(object obj)
    {
      if (NrOfLogCategoriesSameFile < 3)
      {
        switch (NrOfLogCategoriesSameFile)
        {
          case 1:
            LogCategorySelected2 = LogCategorySelected;
            break;

          case 2:
            LogCategorySelected3 = LogCategorySelected;
            break;
        }

        NrOfLogCategoriesSameFile++;
        UpdateAll();
      }
    }

    /// <summary>
    /// Lowering the count leaves LogCategorySelected2 and 3 as they were; UpdateAll simply stops
    /// including the dropped slot.
    /// </summary>
    private void OnDecreaseNrOfLogCategoriesSameFileExecuted(object obj)
    {
      if (NrOfLogCategoriesSameFile > 1)
      {
        NrOfLogCategoriesSameFile--;
        UpdateAll();
      }
    }

    /// <summary>
    /// Steps the first category forwards, wrapping past the end. With 5 categories, index 3 and
    /// step 4, 3 + 4 = 7 exceeds 4, so the index becomes 7 % 5 = 2.
    /// </summary>
    internal void OnIncreaseSelectedLogCategoryExecuted(object obj)
    {
      if (!ArrowKeysAreEnabled)
        return;

      if (obj == null) // Only one diagram in DockedWindow
      {
        if (LogCategorySelected < (LogCategories.Count - 1))
          LogCategorySelected++;
        else
          LogCategorySelected = 0;
      }
      else  // At least two diagrams in DockedWindow
      {
        var changeAllValue = ListDiagramChangeAllChange[ControlPosition];

        if (changeAllValue == 0)
          return;

        if (LogCategorySelected + changeAllValue <= LogCategories.Count - 1)
          LogCategorySelected += changeAllValue;
        else
          LogCategorySelected = (LogCategorySelected + changeAllValue) % LogCategories.Count;
      }
    }

    /// <summary>
    /// The statistic model changes its range count from the statistic series currently shown; the
    /// redraw then copies its new range text and enable flags back into the bound properties.
    /// </summary>
    private void OnDecreaseQuantizationExecuted(object obj)
    {
      _statisticModel.ChangeQuantization(QuantizationChangeDirection.Decrease, ItemsSourceStatisticSeries);

      UpdateAll();
    }

    private void OnIncreaseQuantizationExecuted(object obj)
    {
      _statisticModel.ChangeQuantization(QuantizationChangeDirection.Increase, ItemsSourceStatisticSeries);

      UpdateAll();
    }

    /// <summary>
    /// Pushes the bound check box state into the statistic model before redrawing.
    /// </summary>
    private void OnUseQuantizationChangedExecuted(object obj)
    {
      _statisticModel.SetQuantizationIsEnabled(QuantizationIsEnabled);

      UpdateAll();
    }

    /// <summary>
    /// The triple flags are read while the triple series are rebuilt, so a redraw is all these
    /// commands need.
    /// </summary>
    private void OnTripleMinimumChangedExecuted(object obj)
    {
      UpdateAll();
    }

    private void OnTripleAverageChangedExecuted(object obj)
    {
      UpdateAll();
    }

    private void OnTripleMaximumChangedExecuted(object obj)
    {
      UpdateAll();
    }

    /// <summary>
    /// Matches UpdateShownDataAsync so it can be started with BeginInvoke.
    /// </summary>
    private delegate void UpdateShownDataDelegate(List<LogDataFile> listLogData, List<int> listSeriesIndexes, List<int> listLogCategorySelected);

    /// <summary>
    /// Completion callback for the asynchronous update: EndInvoke finishes the call, and any
    /// exception raised by UpdateShownDataAsync on that path surfaces here and is caught without
    /// further handling.
    /// </summary>
    private void OnUpdateShownDataCompleted(IAsyncResult asyncResult)
    {
      try
      {
        var ar = (AsyncResult)asyncResult;
        var caller = (UpdateShownDataDelegate)ar.AsyncDelegate;

        caller.EndInvoke(asyncResult);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Writes the same "Key: value" lines that SetConfigValue parses, e.g. "Diagram type: Triple
    /// (locked)"; a category index below zero is written as N/A.
    /// </summary>
    private void OnSetupInfoGetting(object sender, EventArgs e)
    {
      var setupList = new List<string>();
      var entry = "Diagram type: " + ChartMode;

      if (!ArrowKeysAreEnabled)
        entry += " (locked)";

      setupList.Add(entry);

      // The same-file count and per-slot category lines are written only for a single file,
      // matching the conditions OnSetupInfoSetting uses to read them back. The reader looks for
      // the prefix "Number of categories same file:", so this line round-trips only if the static
      // string starts with it.
      if (((MainViewModel) ParentViewModel).NrOfFiles == 1)
        setupList.Add(string.Format("{0} {1}", StaticSetupStrings.NrOfLogCategoriesSameFile, NrOfLogCategoriesSameFile));

      if (((MainViewModel) ParentViewModel).NrOfFiles == 1 && NrOfLogCategoriesSameFile > 1)
      {
        setupList.Add("Log category 1: " + (LogCategorySelected < 0 ? "N/A" : LogCategories[LogCategorySelected]));
        setupList.Add("Log category 2: " + (LogCategorySelected2 < 0 ? "N/A" : LogCategories[LogCategorySelected2]));

        if (NrOfLogCategoriesSameFile > 2)
          setupList.Add("Log category 3: " + (LogCategorySelected3 < 0 ? "N/A" : LogCategories[LogCategorySelected3]));
      }
      else
        setupList.Add("Log category: " + (LogCategorySelected < 0 ? "N/A" : LogCategories[LogCategorySelected]));

      if (ChartMode == ChartModeType.Statistic)
      {
        setupList.Add("Quantization is used: " + QuantizationIsEnabled);

        if (QuantizationIsEnabled)
        {
          // Keeps the number before the first space, so "4 Ranges" is written as 4; an empty text
          // is written as 0.
          var entryNr = (string.IsNullOrEmpty(NrOfRangesStatistic) ? "0" : NrOfRangesStatistic.Substring(0, NrOfRangesStatistic.IndexOf(' ')));

          setupList.Add("Number of ranges: " + entryNr);
        }
      }
      else if (ChartMode == ChartModeType.Triple)
      {
        setupList.Add("Triple minimum is shown: " + TripleMinimumIsEnabled);
        setupList.Add("Triple average is shown: " + TripleAverageIsEnabled);
        setupList.Add("Triple maximum is shown: " + TripleMaximumIsEnabled);
      }

      SetupInfo = setupList;
    }

    private void OnSetupInfoSetting(object sender, EventArgs e)
    {
      var lines = SetupInfo;

      // Order matters: the diagram type sets ChartMode and the lock first; the category count must
      // be in place before the condition below picks which category lines to read; categories must
      // be set before the quantization line, which checks UnknownCategoryIsSelected and redraws;
      // and the range count is applied after quantization is switched on.
      SetConfigValue("Diagram type:", lines);
      if (((MainViewModel) ParentViewModel).NrOfFiles == 1)
        SetConfigValue("Number of categories same file:", lines);
      if (((MainViewModel) ParentViewModel).NrOfFiles == 1 && NrOfLogCategoriesSameFile > 1)
      {
        SetConfigValue("Log category 1:", lines);
        SetConfigValue("Log category 2:", lines);

        if (NrOfLogCategoriesSameFile > 2)
          SetConfigValue("Log category 3:", lines);
      }
      else
        SetConfigValue("Log category:", lines);

      // Read in every mode; a missing line changes nothing, because SetConfigValue returns when it
      // finds no value.
      SetConfigValue("Quantization is used:", lines);
      SetConfigValue("Number of ranges:", lines);

      SetConfigValue("Triple minimum is shown:", lines);
      SetConfigValue("Triple average is shown:", lines);
      SetConfigValue("Triple maximum is shown:", lines);

      // Ends with a full redraw that runs asynchronously because of the flag.
      _somethingGlobalChanged = true;
      UpdateAll();
    }

    /// <summary>
    /// Turns the current file count and same-file category count into parallel lists of file
    /// numbers and category indices, plus whether the slots are categories of one file, and passes
    /// them to UpdateShownData.
    /// </summary>
    public void UpdateAll()
    {
      // The mode selector appears once any of the three files is loaded and is not hidden again
      // here.
      if (ChartModeVisibility == Visibility.Collapsed)
      {
        if (LogDataFile1.FileInfo.FileIsLoaded || LogDataFile2.FileInfo.FileIsLoaded || LogDataFile3.FileInfo.FileIsLoaded)
        {
          ChartModeVisibility = Visibility.Visible;
        }
      }

      List<int> seriesIndexList;
      List<int> listLogCategorySelectedNew;

      const bool ADDITIONAL_FILE_CASE = false;
      const bool SAME_FILE_CASE = true;
      bool sameFileCase = false;

      // One file with three same-file categories gives files {1, 1, 1}, categories {first, second,
      // third} and sameFileCase true; one file with one category gives {1} and false.
      switch (((MainViewModel) ParentViewModel).NrOfFiles)
      {
        case 1:
          switch (NrOfLogCategoriesSameFile)
          {
            case 1:
              seriesIndexList = new List<int>(1) { 1 }; // Always File1
              listLogCategorySelectedNew = new List<int>(1) { LogCategorySelected };

              sameFileCase = ADDITIONAL_FILE_CASE;
              break;
            case 2:
              seriesIndexList = new List<int>(2) { 1, 1 }; // Always File1
              listLogCategorySelectedNew = new List<int>(2) { LogCategorySelected, LogCategorySelected2 };

              sameFileCase = SAME_FILE_CASE;
              break;

            default: // 3
              seriesIndexList = new List<int>(3) { 1, 1, 1 }; // Always File1
              listLogCategorySelectedNew = new List<int>(3) { LogCategorySelected, LogCategorySelected2, LogCategorySelected3 };

              sameFileCase = SAME_FILE_CASE;
              break;
          }
          break;

        // Several files: one series per file, every one showing the first category index, with
        // sameFileCase false.
        case 2:
          seriesIndexList = new List<int>(2) { 1, 2 }; // File1 and File2
          listLogCategorySelectedNew = new List<int>(2) { LogCategorySelected, LogCategorySelected };
          break;

        case 3:
          seriesIndexList = new List<int>(3) { 1, 2, 3 }; // File1, File2 and File3
          listLogCategorySelectedNew = new List<int>(3) { LogCategorySelected, LogCategorySelected, LogCategorySelected };
          break;

        // Any other file count gives empty lists, and UpdateShownData finds no data and returns.
        default:
          seriesIndexList = new List<int>();
          listLogCategorySelectedNew = new List<int>();
          break;
      }

      UpdateShownData(seriesIndexList, listLogCategorySelectedNew, sameFileCase);
    }

    /// <summary>
    /// Resolves file numbers to LogDataFile objects, drops files without entries and assigns each
    /// kept series a chart slot before starting the computation.
    /// </summary>
    internal void UpdateShownData(IEnumerable<int> listSeriesIndexes, List<int> listLogCategorySelected, bool sameFileCase)
    {
      // Hidden diagrams are not computed; early returns leave _somethingGlobalChanged set, so the
      // next call that finds data still takes the asynchronous path.
      if (ControlVisibility == Visibility.Collapsed)
        return;

      // listLogCategorySelected is passed unfiltered while listLogData and addIndex skip empty
      // files; they stay aligned because UpdateAll either uses File1 for every slot, so all are
      // kept or all dropped, or uses the same category for every file.
      var listLogData = new List<LogDataFile>(3);
      var addIndex = new List<int>(3);
      int i = 0;
      foreach (var seriesIndex in listSeriesIndexes)
      {
        LogDataFile logData;

        switch (seriesIndex)
        {
          case 1:
            logData = LogDataFile1;
            break;
          case 2:
            logData = LogDataFile2;
            break;
          case 3:
            logData = LogDataFile3;
            break;
          // A number outside 1 to 3 abandons the whole update.
          default:
            return;
        }

        // The slot is the file number plus i. In the same-file case i advances per entry, so {1,
        // 1, 1} becomes slots 1, 2, 3; with several files i stays 0 and {1, 2, 3} keeps slots 1,
        // 2, 3.
        if (logData.NrOfLogEntries > 0)
        {
          listLogData.Add(logData);
          addIndex.Add(seriesIndex + i);
        }

        if (sameFileCase)
          i++;
      }

      if (listLogData.Count == 0)
      {
        return;
      }

      // After a global change the computation runs through BeginInvoke with
      // OnUpdateShownDataCompleted as callback; otherwise it runs inline, so values such as
      // NrOfRangesStatistic are current when this method returns, which CheckWantedRanges relies
      // on.
      if (_somethingGlobalChanged)
      {
        _updateShownDataDelegate.BeginInvoke(listLogData, addIndex, listLogCategorySelected, OnUpdateShownDataCompleted, null);
      }
      else
      {
        UpdateShownDataAsync(listLogData, addIndex, listLogCategorySelected);

      }

      _somethingGlobalChanged = false;
    }

    /// <summary>
    /// Runs under _lock whether called inline or through BeginInvoke, fills fresh series containers
    /// slot by slot and publishes them for the current ChartMode at the end; titles are cleared
    /// first so slots without data show none.
    /// </summary>
    private void UpdateShownDataAsync(List<LogDataFile> listLogData, List<int> listSeriesIndex, List<int> listLogCategorySelected)
    {
      lock (_lock)
      {
        var timelineSeries = new TimelineSeries();
        var statisticLogSeries = new StatisticLogSeries();
        var tripleSeries = new TripleSeries();

        TitleLogCategory1 = "";
        TitleLogCategory2 = "";
        TitleLogCategory3 = "";
        var titleDiagram = "";

        // Seeds for the running totals; the first series replaces them unless its minimum is above
        // 1e9 or its maximum below -1e6.
        var arithmeticMinimumTotal = 1e9;
        var arithmeticMaximumTotal = -1e6;

        for (var n = 0; n < listLogData.Count; n++)
        {
          var logData = listLogData[n];
          var seriesIndex = listSeriesIndex[n];
          int logCategorySelected = listLogCategorySelected[n];

          if (logCategorySelected < 0) // No log data values were found for this log category in the current file
          {
            continue;
          }

          // The selection indexes the shared category list; its name is looked up again in this
          // file's own list, because LogDataStatistic, LogDataTimeline and the titles are indexed
          // by that list.
          var logCategorySelectedInFile = logData.LogCategories.FindIndex(a => a == LogCategories[logCategorySelected]);

          // With one category per file the title is overwritten per file, leaving the last file's
          // name (every file shows the same category); with several, names build up as "A  -  B  -
          // " and the trailing separator is cut after the loop.
          if (NrOfLogCategoriesSameFile == 1)
            titleDiagram = logData.LogCategories[logCategorySelectedInFile] + "  -  ";
          else
            titleDiagram += logData.LogCategories[logCategorySelectedInFile] + "  -  ";

          // seriesIndex here is the chart slot from addIndex, 1 to 3, not the file number.
          switch (seriesIndex)
          {
            case 1:
              TitleLogCategory1 = logData.LogCategories[logCategorySelectedInFile];
              break;
            case 2:
              TitleLogCategory2 = logData.LogCategories[logCategorySelectedInFile];
              break;
            case 3:
              TitleLogCategory3 = logData.LogCategories[logCategorySelectedInFile];
              break;
          }

          // Data values for Triple and Timeline
          var arithmeticAverage = Convert.ToDecimal(logData.LogDataStatistic[logCategorySelectedInFile].Sum(entry => entry.Key * entry.Value) / logData.NrOfLogEntries);
          // The average above weights each Key by its Value and divides by the file's entry count:
          // keys 10 (Value 2) and 20 (Value 3) with 5 entries give (20 + 60) / 5 = 16. Minimum and
          // maximum are the smallest and largest Key.
          var arithmeticMinimum = logData.LogDataStatistic[logCategorySelectedInFile].Min(entry => entry.Key);
          var arithmeticMaximum = logData.LogDataStatistic[logCategorySelectedInFile].Max(entry => entry.Key);

          // Totals span all series of this run and later size the timeline marker line.
          if (arithmeticMinimumTotal > arithmeticMinimum)
            arithmeticMinimumTotal = arithmeticMinimum;
          if (arithmeticMaximumTotal < arithmeticMaximum)
            arithmeticMaximumTotal = arithmeticMaximum;

          var arMinDecimal = Convert.ToDecimal(arithmeticMinimum);
          var arMaxDecimal = Convert.ToDecimal(arithmeticMaximum);

          // The figures above are computed before the mode checks; a slot skipped with continue
          // keeps its Minimum, Average and Maximum properties from the previous run.
          if (ChartMode == ChartModeType.Timeline)
          {
            if (logData.LogDataTimeline.Count == 0)
            {
              continue;
            }

            // The timeline model also receives the parent's column layout setting.
            var series = _timelineModel.CalculateShowData(logData, logCategorySelectedInFile, ((MainViewModel) ParentViewModel).IsTwoColumns);

            switch (seriesIndex)
            {
              case 1:
                timelineSeries.TimelineSeries1 = series;
                ArithmeticMinimumFile1 = arMinDecimal;
                ArithmeticAverageFile1 = arithmeticAverage;
                ArithmeticMaximumFile1 = arMaxDecimal;
                break;
              case 2:
                timelineSeries.TimelineSeries2 = series;
                ArithmeticMinimumFile2 = arMinDecimal;
                ArithmeticAverageFile2 = arithmeticAverage;
                ArithmeticMaximumFile2 = arMaxDecimal;
                break;
              case 3:
                timelineSeries.TimelineSeries3 = series;
                ArithmeticMinimumFile3 = arMinDecimal;
                ArithmeticAverageFile3 = arithmeticAverage;
                ArithmeticMaximumFile3 = arMaxDecimal;
                break;
            }
          }
          else if (ChartMode == ChartModeType.Statistic)
          {
            if (logData.LogDataStatistic.Count == 0)
            {
              continue;
            }

            // Statistic data is only collected per slot here; the statistic model turns all three
            // slots into chart data in one call after the loop.
            switch (seriesIndex)
            {
              case 1:
                statisticLogSeries.StatisticLogSeries1.LogData = logData;
                statisticLogSeries.StatisticLogSeries1.LogCategorySelectedInFile = logCategorySelectedInFile;
                ArithmeticMinimumFile1 = arMinDecimal;
                ArithmeticAverageFile1 = arithmeticAverage;
                ArithmeticMaximumFile1 = arMaxDecimal;
                break;
              case 2:
                statisticLogSeries.StatisticLogSeries2.LogData = logData;
                statisticLogSeries.StatisticLogSeries2.LogCategorySelectedInFile = logCategorySelectedInFile;
                ArithmeticMinimumFile2 = arMinDecimal;
                ArithmeticAverageFile2 = arithmeticAverage;
                ArithmeticMaximumFile2 = arMaxDecimal;
                break;
              case 3:
                statisticLogSeries.StatisticLogSeries3.LogData = logData;
                statisticLogSeries.StatisticLogSeries3.LogCategorySelectedInFile = logCategorySelectedInFile;
                ArithmeticMinimumFile3 = arMinDecimal;
                ArithmeticAverageFile3 = arithmeticAverage;
                ArithmeticMaximumFile3 = arMaxDecimal;
                break;
            }
          }
          else if (ChartMode == ChartModeType.Triple)
          {
            if (logData.LogDataStatistic.Count == 0)
            {
              continue;
            }

            // Each enabled measure becomes one labelled point rounded by RoundTripleValues;
            // disabled measures are left out, so the collection can be empty.
            var cc = new ChartingCollection<string, double>();

            switch (seriesIndex)
            {
              case 1:
                if (TripleMinimumIsEnabled)
                  cc.Add(new ChartSet<string, double>("  ↓ ", RoundTripleValues(Convert.ToDouble(arMinDecimal))));
                if (TripleAverageIsEnabled)
                  cc.Add(new ChartSet<string, double>(" Ø ", RoundTripleValues(Convert.ToDouble(arithmeticAverage))));
                if (TripleMaximumIsEnabled)
                  cc.Add(new ChartSet<string, double>("↑ ", RoundTripleValues(Convert.ToDouble(arMaxDecimal))));
                tripleSeries.TripleSeries1 = cc;
                ArithmeticMinimumFile1 = arMinDecimal;
                ArithmeticAverageFile1 = arithmeticAverage;
                ArithmeticMaximumFile1 = arMaxDecimal;
                break;

              case 2:
                if (TripleMinimumIsEnabled)
                  cc.Add(new ChartSet<string, double>("  ↓ ", RoundTripleValues(Convert.ToDouble(arMinDecimal))));
                if (TripleAverageIsEnabled)
                  cc.Add(new ChartSet<string, double>(" Ø ", RoundTripleValues(Convert.ToDouble(arithmeticAverage))));
                if (TripleMaximumIsEnabled)
                  cc.Add(new ChartSet<string, double>("↑ ", RoundTripleValues(Convert.ToDouble(arMaxDecimal))));
                tripleSeries.TripleSeries2 = cc;
                ArithmeticMinimumFile2 = arMinDecimal;
                ArithmeticAverageFile2 = arithmeticAverage;
                ArithmeticMaximumFile2 = arMaxDecimal;
                break;

              case 3:
                if (TripleMinimumIsEnabled)
                  cc.Add(new ChartSet<string, double>("  ↓ ", RoundTripleValues(Convert.ToDouble(arMinDecimal))));
                if (TripleAverageIsEnabled)
                  cc.Add(new ChartSet<string, double>(" Ø ", RoundTripleValues(Convert.ToDouble(arithmeticAverage))));
                if (TripleMaximumIsEnabled)
                  cc.Add(new ChartSet<string, double>("↑ ", RoundTripleValues(Convert.ToDouble(arMaxDecimal))));
                tripleSeries.TripleSeries3 = cc;
                ArithmeticMinimumFile3 = arMinDecimal;
                ArithmeticAverageFile3 = arithmeticAverage;
                ArithmeticMaximumFile3 = arMaxDecimal;
                break;
            }
          }
        }

        // Removes the final "  -  " separator, which is exactly five characters.
        if (titleDiagram.Length > 5)
          TitleDiagram = titleDiagram.Substring(0, titleDiagram.Length - 5);
        else
          TitleDiagram = "";

        if (ChartMode == ChartModeType.Timeline)
        {
          if (TripleChartVisibility == Visibility.Visible)
            TripleChartVisibility = Visibility.Collapsed;
          if (StatisticChartVisibility == Visibility.Visible)
            StatisticChartVisibility = Visibility.Collapsed;

          if (TimelineChartVisibility == Visibility.Collapsed)
            TimelineChartVisibility = Visibility.Visible;

          // The series must be assigned before UpdateTimelineMarkerValues reads
          // ItemsSourceTimelineSeries, and the totals before CreateMarkerLine reads them.
          ItemsSourceTimelineSeries = timelineSeries;

          ArithmeticMinimumTotal = arithmeticMinimumTotal;
          ArithmeticMaximumTotal = arithmeticMaximumTotal;

          // With a marker time set, the marker line and per-file values are rebuilt for the new
          // series; without one, both are removed.
          if (TimelineMarkerTime != null)
          {
            TimelineMarkerLine = CreateMarkerLine();
            UpdateTimelineMarkerValues();

            TimelineMarkerValueTime = TimelineMarkerTime.Value;
            TimelineMarkerValuesVisibility = Visibility.Visible;
          }
          else
          {
            TimelineMarkerLine = null;
            TimelineMarkerValuesVisibility = Visibility.Collapsed;
          }
        }
        else if (ChartMode == ChartModeType.Statistic)
        {
          // The chart is computed first, then the model's quantization state is copied into the
          // bound controls, so the buttons reflect the ranges just drawn.
          var itemsSourceStatistic = _statisticModel.CalculateShowData(statisticLogSeries);

          QuantizationControlVisibility = _statisticModel.QuantizationIsProposed ? Visibility.Visible : Visibility.Collapsed;
          QuantizationIsEnabled = _statisticModel.QuantizationIsEnabled;
          QuantizationDecreaseEnabled = _statisticModel.QuantizationDecreaseEnabled;
          QuantizationIncreaseEnabled = _statisticModel.QuantizationIncreaseEnabled;
          NrOfRangesStatistic = _statisticModel.NrOfRangesQuantization;

          if (TripleChartVisibility == Visibility.Visible)
            TripleChartVisibility = Visibility.Collapsed;
          if (TimelineChartVisibility == Visibility.Visible)
            TimelineChartVisibility = Visibility.Collapsed;

          if (StatisticChartVisibility == Visibility.Collapsed)
            StatisticChartVisibility = Visibility.Visible;

          TimelineMarkerValuesVisibility = Visibility.Collapsed;
          ItemsSourceStatisticSeries = itemsSourceStatistic;
        }
        else if (ChartMode == ChartModeType.Triple)
        {
          if (TimelineChartVisibility == Visibility.Visible)
            TimelineChartVisibility = Visibility.Collapsed;
          if (StatisticChartVisibility == Visibility.Visible)
            StatisticChartVisibility = Visibility.Collapsed;

          if (TripleChartVisibility == Visibility.Collapsed)
            TripleChartVisibility = Visibility.Visible;

          TimelineMarkerValuesVisibility = Visibility.Collapsed;
          ItemsSourceTripleSeries = tripleSeries;
        }
      }
    }

    /// <summary>
    /// Builds a vertical line at the marker time as two points sharing that time, spanning the
    /// value range of the last timeline run; returns null without a marker.
    /// </summary>
    public IEnumerable CreateMarkerLine()
    {
      if (TimelineMarkerTime == null)
        return null;

      var dtMouse = (DateTime) TimelineMarkerTime;
      var cc = new ChartingCollection<DateTime, double>();

      // Equal totals would give a zero-height line: near zero it spans -1 to 1, otherwise 90 % of
      // the minimum to 110 % of the maximum, so 50 and 50 give 45 to 55.
      if (Math.Abs(ArithmeticMinimumTotal - ArithmeticMaximumTotal) < 0.001)
      {
        if (Math.Abs(ArithmeticMinimumTotal) < 0.001)
        {
          cc.Add(new ChartSet<DateTime, double>(dtMouse, -1));
          cc.Add(new ChartSet<DateTime, double>(dtMouse, 1));
        }
        else
        {
          cc.Add(new ChartSet<DateTime, double>(dtMouse, ArithmeticMinimumTotal * 0.9));
          cc.Add(new ChartSet<DateTime, double>(dtMouse, ArithmeticMaximumTotal * 1.1));
        }
      }
      else
      {
        cc.Add(new ChartSet<DateTime, double>(dtMouse, ArithmeticMinimumTotal));
        cc.Add(new ChartSet<DateTime, double>(dtMouse, ArithmeticMaximumTotal));
      }

      return cc;
    }

    /// <summary>
    /// Reads the sample at each file's marker index from the series currently shown; slots without
    /// a series keep their previous value.
    /// </summary>
    public void UpdateTimelineMarkerValues()
    {
      if (ItemsSourceTimelineSeries == null)
        return;

      if (ItemsSourceTimelineSeries.TimelineSeries1 != null)
      {
        var value1 = GetTimelineMarkerValue(ItemsSourceTimelineSeries.TimelineSeries1, TimelineMarkerIndexFile1);
        TimelineMarkerValueFile1 = Convert.ToDecimal(value1);
      }
      if (ItemsSourceTimelineSeries.TimelineSeries2 != null)
      {
        var value2 = GetTimelineMarkerValue(ItemsSourceTimelineSeries.TimelineSeries2, TimelineMarkerIndexFile2);
        TimelineMarkerValueFile2 = Convert.ToDecimal(value2);
      }
      if (ItemsSourceTimelineSeries.TimelineSeries3 != null)
      {
        var value3 = GetTimelineMarkerValue(ItemsSourceTimelineSeries.TimelineSeries3, TimelineMarkerIndexFile3);
        TimelineMarkerValueFile3 = Convert.ToDecimal(value3);
      }
    }

    /// <summary>
    /// int.MaxValue marks a file that ends before the marker and returns the fixed value 1.1E18; a
    /// negative index returns 0.
    /// </summary>
    public double GetTimelineMarkerValue(IEnumerable timelineValues, int index)
    {
      if (index == Int32.MaxValue) // Log data is shorter than TimelineMarkerTime line
        return 1.1E18;
      else if (index < 0) // Log data is longer than TimelineMarkerTime line
        return 0;

      // An object[] is used as it is; any other sequence is materialized as ChartSet entries, and
      // an index past its end yields 0.
      var aVals = timelineValues as object[] ?? timelineValues.Cast<ChartSet<DateTime, double>>().ToArray();
      if (index < aVals.Length)
        return ((ChartSet<DateTime, double>)aVals[index]).DependentValue;
      else
        return 0;
    }

    /// <summary>
    /// Snaps the marker to a sample time and fills the per-file marker indices; only indices that
    /// are still negative are computed, so a non-negative index stays until something sets it below
    /// zero again.
    /// </summary>
    public void UpdateTimelineMarkerData(DateTime dtMouse)
    {
      if (ItemsSourceTimelineSeries == null)
        return;

      var parentViewModel = (MainViewModel) ParentViewModel;

      // Nothing to do when every loaded file already has a resolved index.
      switch (parentViewModel.NrOfFiles)
      {
        case 1:
          if (TimelineMarkerIndexFile1 >= 0)
            return;

          break;

        case 2:
          if (TimelineMarkerIndexFile1 >= 0 && TimelineMarkerIndexFile2 >= 0)
            return;

          break;

        case 3:
          if (TimelineMarkerIndexFile1 >= 0 && TimelineMarkerIndexFile2 >= 0 && TimelineMarkerIndexFile3 >= 0)
            return;

          break;
      }

      // A new mouse time, or an unresolved File1, snaps the marker to a sample of the loaded file
      // with the largest SetDuration.
      if (dtMouse != TimelineMarkerTime || TimelineMarkerIndexFile1 < 0)
      {
        var longestLogDataFile = LogDataFile1; // First look for the longest

        if (parentViewModel.NrOfFiles > 1 && LogDataFile2.FileInfo.SetDuration > longestLogDataFile.FileInfo.SetDuration)
          longestLogDataFile = LogDataFile2;
        if (parentViewModel.NrOfFiles > 2 && LogDataFile3.FileInfo.SetDuration > longestLogDataFile.FileInfo.SetDuration)
          longestLogDataFile = LogDataFile3;

        var logDataTimestamps = longestLogDataFile.LogDataTimestamp;

        // Assumes ascending timestamps and keeps the last one not after dtMouse: for t0 < t1 <
        // dtMouse < t2 the marker is t1 with index 1, dtMouse equal to t2 gives t2 and index 2,
        // and dtMouse before t0 leaves t0 with index -1. The list must not be empty.
        var newTimelineMarkerTime = logDataTimestamps[0];
        var newTimelineMarkerIndex = -1;

        foreach (var dtTimestamp in logDataTimestamps)
        {
          if (dtTimestamp >= dtMouse)
          {
            if (dtTimestamp == dtMouse)
            {
              newTimelineMarkerTime = dtTimestamp;
              newTimelineMarkerIndex++;
            }

            break;
          }
          else // dtTimestamp < dtMouse
          {
            newTimelineMarkerTime = dtTimestamp;
            newTimelineMarkerIndex++;
          }
        }

        TimelineMarkerTime = newTimelineMarkerTime;

        // With one file the same index serves all three slots.
        if (parentViewModel.NrOfFiles == 1)
        {
          TimelineMarkerIndexFile1 = newTimelineMarkerIndex;
          TimelineMarkerIndexFile2 = newTimelineMarkerIndex;
          TimelineMarkerIndexFile3 = newTimelineMarkerIndex;
          return;
        }
      }

      // Resolves each remaining file against the snapped marker time.
      List<DateTime> listTimestamps = null;

      for (int i = 1; i <= parentViewModel.NrOfFiles; i++)
      {
        switch (i)
        {
          case 1:
            if (TimelineMarkerIndexFile1 >= 0)
              continue;

            // A file whose last sample is before the marker gets int.MaxValue, which
            // GetTimelineMarkerValue turns into its fixed value.
            if (LogDataFile1.LogDataTimestamp.Count > 0 && LogDataFile1.LogDataTimestamp[LogDataFile1.LogDataTimestamp.Count - 1] < TimelineMarkerTime)
            {
              TimelineMarkerIndexFile1 = int.MaxValue;
              continue;
            }

            listTimestamps = LogDataFile1.LogDataTimestamp;
            break;

          case 2:
            if (TimelineMarkerIndexFile2 >= 0)
              continue;

            if (LogDataFile2.LogDataTimestamp.Count > 0 && LogDataFile2.LogDataTimestamp[LogDataFile2.LogDataTimestamp.Count - 1] < TimelineMarkerTime)
            {
              TimelineMarkerIndexFile2 = int.MaxValue;
              continue;
            }

            listTimestamps = LogDataFile2.LogDataTimestamp;
            break;

          case 3:
            if (TimelineMarkerIndexFile3 >= 0)
              continue;

            if (LogDataFile3.LogDataTimestamp.Count > 0 && LogDataFile3.LogDataTimestamp[LogDataFile3.LogDataTimestamp.Count - 1] < TimelineMarkerTime)
            {
              TimelineMarkerIndexFile3 = int.MaxValue;
              continue;
            }

            listTimestamps = LogDataFile3.LogDataTimestamp;
            break;
        }

        // Same counting as above: index of the last timestamp not after the marker, or -1 when the
        // marker lies before the file's first sample or the list is empty.
        int index = -1;
        foreach (var timestamp in listTimestamps)
        {
          if (timestamp >= TimelineMarkerTime)
          {
            if (timestamp == TimelineMarkerTime)
              index++;

            break;
          }
          else // timestamp < TimelineMarkerTime
            index++;
        }

        switch (i)
        {
          case 1:
            TimelineMarkerIndexFile1 = index;
            break;
          case 2:
            TimelineMarkerIndexFile2 = index;
            break;
          case 3:
            TimelineMarkerIndexFile3 = index;
            break;
        }
      }
    }

    /// <summary>
    /// Draws a horizontal line at the hover Y, rounded to two decimals, from DateTimeReference to
    /// LogDataDurationMax, so it spans the whole time axis.
    /// </summary>
    private void UpdateHorizontalLine()
    {
      ItemsSourceTimelineHorizontalLine = new ChartingCollection<DateTime, double>
      {
        new ChartSet<DateTime, double>(DateTimeReference, Math.Round(ToolTipHoverPoint.Position.Y, 2)),
        new ChartSet<DateTime, double>(LogDataDurationMax, Math.Round(ToolTipHoverPoint.Position.Y, 2))
      };
    }

    /// <summary>
    /// Fewer decimals as the value grows: 3.14159 gives 3.142, 12.3456 gives 12.35, 123.45 gives
    /// 123.5 and 1234.6 gives 1235; negative values take the first branch.
    /// </summary>
    private double RoundTripleValues(double value)
    {
      if (value < 10)
        return Math.Round(value, 3);
      else if (10 <= value && value < 100)
        return Math.Round(value, 2);
      else if (100 <= value && value < 1000)
        return Math.Round(value, 1);
      else if (1000 <= value)
        return Math.Round(value, 0);

      // Reached only when every comparison fails, which happens for NaN, so NaN is returned
      // unchanged.
      return value;
    }

    /// <summary>
    /// Finds the setup line for configType and applies its value to the matching property; a
    /// missing or blank value leaves everything unchanged.
    /// </summary>
    private void SetConfigValue(string configType, List<string> lines)
    {
      string configValue = null;
      var lineString = "";

      foreach (var line in lines)
      {
        lineString = line.Trim();

        // Lines starting with # are skipped; the first line starting with the key wins, and its
        // value is everything after the first colon, trimmed.
        if (!lineString.StartsWith("#") && lineString.StartsWith(configType))
        {
          var idx = lineString.IndexOf(':');
          if (idx >= 0)
          {
            configValue = lineString.Substring(idx + 1).Trim();
            break;
          }
        }
      }

      if (string.IsNullOrWhiteSpace(configValue))
        return;

      try
      {
        switch (configType)
        {
          // "locked" anywhere in the value disables and hides the arrow keys and reports the lock
          // for this position; the mode is taken from the text, with Timeline for anything that
          // names neither Statistic nor Triple.
          case "Diagram type:":
            if (configValue.Contains("locked"))
            {
              ArrowKeysAreEnabled = false;
              ArrowKeysAreVisible = Visibility.Collapsed;
              LockedKeysAreVisible = Visibility.Visible;

              SetWhichDiagramIsLocked(ControlPosition, true);
            }
            else
            {
              ArrowKeysAreEnabled = true;
              ArrowKeysAreVisible = Visibility.Visible;
              LockedKeysAreVisible = Visibility.Collapsed;

              SetWhichDiagramIsLocked(ControlPosition, false);
            }

            if (configValue.Contains("Statistic"))
              ChartMode = ChartModeType.Statistic;
            else if (configValue.Contains("Triple"))
              ChartMode = ChartModeType.Triple;
            else
              ChartMode = ChartModeType.Timeline;
            break;

          case "Number of categories same file:":
            NrOfLogCategoriesSameFile = Convert.ToInt32(configValue);
            break;

          case "Log category:":
          case "Log category 1:":
            // N/A, as written for an unset category, and names missing from the current category
            // list both map to -1, which UnknownCategoryIsSelected then reports.
            if (configValue.Equals("N/A"))
            {
              LogCategorySelected = -1;
              break;
            }
            var idxLogCategory = LogCategories.FindIndex(a => a == configValue);
            if (idxLogCategory >= LogCategories.Count)
            {
              LogCategorySelected = -1;
              break;
            }
            if (idxLogCategory < 0)
            {
              LogCategorySelected = -1;
              break;
            }

            LogCategorySelected = idxLogCategory;

            break;

          case "Log category 2:":
            if (configValue.Equals("N/A"))
            {
              LogCategorySelected2 = -1;
              break;
            }
            var idxLogCategory2 = LogCategories.FindIndex(a => a == configValue);
            if (idxLogCategory2 >= LogCategories.Count)
            {
              LogCategorySelected2 = -1;
              break;
            }
            if (idxLogCategory2 < 0)
            {
              LogCategorySelected2 = -1;
              break;
            }

            LogCategorySelected2 = idxLogCategory2;

            break;

          case "Log category 3:":
            if (configValue.Equals("N/A"))
            {
              LogCategorySelected3 = -1;
              break;
            }
            var idxLogCategory3 = LogCategories.FindIndex(a => a == configValue);
            if (idxLogCategory3 >= LogCategories.Count)
            {
              LogCategorySelected3 = -1;
              break;
            }
            if (idxLogCategory3 < 0)
            {
              LogCategorySelected3 = -1;
              break;
            }

            LogCategorySelected3 = idxLogCategory3;

            break;

          // With an unresolved category the diagram falls back to the timeline and the
          // quantization setting is ignored.
          case "Quantization is used:":
            if (UnknownCategoryIsSelected())
            {
              ChartMode = ChartModeType.Timeline;
              break;
            }

            // Clearing the flag makes this UpdateAll run inline, so the statistic model has
            // processed the current data before the saved flag is applied and redrawn by the
            // command.
            _somethingGlobalChanged = false;
            UpdateAll();

            QuantizationIsEnabled = Convert.ToBoolean(configValue);
            UseQuantizationChangedCommand.Execute(null);
            break;

          // Steps quantization to the saved range count, unless a category could not be resolved.
          case "Number of ranges:":
            if (UnknownCategoryIsSelected())
            {
              break;
            }

            CheckWantedRanges(Convert.ToInt32(configValue));
            break;

          case "Triple minimum is shown:":
            TripleMinimumIsEnabled = Convert.ToBoolean(configValue);
            break;

          case "Triple average is shown:":
            TripleAverageIsEnabled = Convert.ToBoolean(configValue);
            break;

          case "Triple maximum is shown:":
            TripleMaximumIsEnabled = Convert.ToBoolean(configValue);
            break;
        }
      }
      catch (Exception ex)
      {
        // Conversion errors, such as a non-numeric count or a boolean other than True or False,
        // are rethrown with the line text, which is the matched line whenever a value was found.
        throw new Exception($"Invalid line in Setup-File:\n{lineString}\n\nError:\n{ex.Message}");
      }
    }

    /// <summary>
    /// Reports whether any category slot that the current layout uses holds a negative index; with
    /// several files only the first slot is used, and a same-file count outside 1 to 3 reports
    /// false.
    /// </summary>
    public bool UnknownCategoryIsSelected()
    {
      if (((MainViewModel) ParentViewModel).NrOfFiles == 1)
      {
        switch (NrOfLogCategoriesSameFile)
        {
          case 1:
            if (LogCategorySelected < 0)
              return true;
            break;
          case 2:
            if (LogCategorySelected < 0)
              return true;
            if (LogCategorySelected2 < 0)
              return true;
            break;
          case 3:
            if (LogCategorySelected < 0)
              return true;
            if (LogCategorySelected2 < 0)
              return true;
            if (LogCategorySelected3 < 0)
              return true;
            break;
        }
      }
      else
      {
        if (LogCategorySelected < 0)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Steps quantization one click at a time until the shown range count matches or the needed
    /// button is disabled: actual 2 and wanted 4 increases until the text reads 4 Ranges or
    /// increasing is no longer enabled.
    /// </summary>
    private void CheckWantedRanges(int wantedNrOfRanges)
    {
      var actualNrOfRanges = GetActualNrOfRanges();

      if (actualNrOfRanges == wantedNrOfRanges)
      {
        // Do nothing
      }
      else if (actualNrOfRanges < wantedNrOfRanges)
      {
        while (QuantizationIncreaseEnabled && actualNrOfRanges < wantedNrOfRanges)
        {
          IncreaseQuantizationCommand.Execute(null);
          actualNrOfRanges = GetActualNrOfRanges();
        };
      }
      else // actualNrOfRanges > wantedNrOfRanges
      {
        while (QuantizationDecreaseEnabled && actualNrOfRanges > wantedNrOfRanges)
        {
          DecreaseQuantizationCommand.Execute(null);
          actualNrOfRanges = GetActualNrOfRanges();
        };
      }
    }

    /// <summary>
    /// Parses the number before the first space of the range text; an empty text, which stands for
    /// 0 or 1 ranges, counts as 2.
    /// </summary>
    private int GetActualNrOfRanges()
    {
      if (string.IsNullOrEmpty(NrOfRangesStatistic))
        return 2;

      var idx = NrOfRangesStatistic.IndexOf(' ');
      return Convert.ToInt32(NrOfRangesStatistic.Substring(0, idx));
    }

    #region Statistic Classes, StatisticSeries, TimelineSeries and TripleSeries have to be public
    /// <summary>
    /// One statistic slot: the file to chart and the category index in that file's own list; null
    /// and -1 mean the slot received no data.
    /// </summary>
    public class StatisticLogDataSeries
    {
      public LogDataFile LogData;
      public int LogCategorySelectedInFile;

      public StatisticLogDataSeries()
      {
        LogData = null;
        LogCategorySelectedInFile = -1;
      }
    }

    /// <summary>
    /// All three slots are created up front so UpdateShownDataAsync can assign their fields without
    /// null checks.
    /// </summary>
    public class StatisticLogSeries
    {
      public StatisticLogDataSeries StatisticLogSeries1;
      public StatisticLogDataSeries StatisticLogSeries2;
      public StatisticLogDataSeries StatisticLogSeries3;

      public StatisticLogSeries()
      {
        StatisticLogSeries1 = new StatisticLogDataSeries();
        StatisticLogSeries2 = new StatisticLogDataSeries();
        StatisticLogSeries3 = new StatisticLogDataSeries();
      }
    }

    /// <summary>
    /// One chart series per slot; a slot stays null when its file has no timeline data, which
    /// UpdateTimelineMarkerValues checks for.
    /// </summary>
    public class TimelineSeries
    {
      public IEnumerable TimelineSeries1 { get; set; }
      public IEnumerable TimelineSeries2 { get; set; }
      public IEnumerable TimelineSeries3 { get; set; }

      public TimelineSeries()
      {
        TimelineSeries1 = null;
        TimelineSeries2 = null;
        TimelineSeries3 = null;
      }
    }

    /// <summary>
    /// Chart data per slot produced by the statistic model; unfilled slots stay null.
    /// </summary>
    public class StatisticSeries
    {
      public IEnumerable StatisticSeries1 { get; set; }
      public IEnumerable StatisticSeries2 { get; set; }
      public IEnumerable StatisticSeries3 { get; set; }

      public StatisticSeries()
      {
        StatisticSeries1 = null;
        StatisticSeries2 = null;
        StatisticSeries3 = null;
      }
    }

    /// <summary>
    /// Per-slot collections of the enabled minimum, average and maximum points; unfilled slots stay
    /// null.
    /// </summary>
    public class TripleSeries
    {
      public IEnumerable TripleSeries1 { get; set; }
      public IEnumerable TripleSeries2 { get; set; }
      public IEnumerable TripleSeries3 { get; set; }

      public TripleSeries()
      {
        TripleSeries1 = null;
        TripleSeries2 = null;
        TripleSeries3 = null;
      }
    }
    #endregion Statistic Classes, StatisticSeries, TimelineSeries and TripleSeries have to be public
  }
}
