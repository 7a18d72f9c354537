/*
 * Declares how a timeline model builds untyped display items from a log file.
 */
using LogViewer.ViewModels;
using System.Collections;

namespace LogViewer.Contracts
{
  public interface ITimelineModel
  {
    IEnumerable CalculateShowData(CoreViewModel.LogDataFile logData, int logCategorySelectedInFile, bool isTwoColumns);
  }
}
