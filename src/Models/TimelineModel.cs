/*
 * Builds a time series for one log category by pairing each logged timestamp with that category's
 * value at the same position, rounded to three decimals.
 */
namespace LogViewer.Models
{
	using System;
	using System.Collections;
	using Contracts;
	using Helpers;
	using ViewModels;

	internal class TimelineModel : ITimelineModel
	{
		public IEnumerable CalculateShowData(CoreViewModel.LogDataFile logData, int logCategorySelectedInFile, bool isTwoColumns)
		{
			ChartingCollection<DateTime, double> timelineSeries = new ChartingCollection<DateTime, double>();
			// Missing or empty categories, timestamps or timeline data, or a category index
			// outside the category list, give an empty series instead of an index exception.
			if (logData == null || logData.LogCategories == null || logData.LogCategories.Count == 0 || logData.LogDataTimestamp == null || logData.LogDataTimestamp.Count == 0 || logData.LogDataTimeline == null || logData.LogDataTimeline.Count == 0)
			{
				return timelineSeries;
			}

			if (logCategorySelectedInFile < 0 || logCategorySelectedInFile >= logData.LogCategories.Count)
			{
				return timelineSeries;
			}

			int fillStep = 1;
			int actLogEntry = 0;

			// With a step of one every timestamp is taken; the category's timeline row is indexed
			// by the same position as the timestamp.
			while (actLogEntry < logData.LogDataTimestamp.Count)
			{
				timelineSeries.Add(new ChartSet<DateTime, double>(logData.LogDataTimestamp[actLogEntry], Math.Round(logData.LogDataTimeline[logCategorySelectedInFile][actLogEntry], 3)));
				actLogEntry += fillStep;
			}

			return timelineSeries;
		}
	}
}
