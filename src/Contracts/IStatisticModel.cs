/*
 * Declares a statistic model contract: read-only quantization flags and a range count as text,
 * plus calls that build a display series from a log series and reset, toggle or step quantization.
 */
using LogViewer.ViewModels;
using static LogViewer.ViewModels.DiagramViewModel;

namespace LogViewer.Contracts
{
  public interface IStatisticModel
  {
    bool QuantizationIsProposed { get; }
    bool QuantizationIsEnabled { get; }
    bool QuantizationDecreaseEnabled { get; }
    bool QuantizationIncreaseEnabled { get; }
    string NrOfRangesQuantization { get; }
    StatisticSeries CalculateShowData(StatisticLogSeries orgStatisticLogSeries);
    void ResetQuantization();
    void SetQuantizationIsEnabled(bool isEnabled);
    /// <summary>
    /// Takes the currently shown series alongside the direction of the step.
    /// </summary>
    void ChangeQuantization(QuantizationChangeDirection direction, StatisticSeries itemsSourceStatisticSeries);
  }
}
