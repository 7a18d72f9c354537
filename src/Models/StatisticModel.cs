/*
 * Turns per-value occurrence counts of up to three selected log categories into percentage series
 * for a distribution chart. It can also merge the values into a chosen number of evenly spaced
 * ranges. CalculateShowData first calls QuantizationIsNeeded, which builds a key from the three
 * selected category names, caches the range state for that key in four dictionaries and publishes
 * it through the public flags. QuantizeStatisticValues and FillUpStatisticSeries then reshape each
 * series. ChangeQuantization and SetQuantizationIsEnabled edit the cached state for the key set by
 * the last CalculateShowData call, so that call must come first. ResetQuantization drops all
 * cached state.
 */
namespace LogViewer.Models
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Contracts;
	using Helpers;
	using ViewModels;

	internal class StatisticModel : IStatisticModel
	{
		/// <summary>
		/// Serializes the public entry points; the internal helpers take no lock themselves and
		/// share _keyQuantization and the dictionaries with them.
		/// </summary>
		private readonly object _lock;
		private readonly DiagramViewModel _hostViewModel;

		private int _nrOfFiles;
		private int _controlHeight;

		/// <summary>
		/// Key of the current category selection, written by QuantizationIsNeeded; every dictionary
		/// lookup below indexes with it, so a missing entry for it throws KeyNotFoundException.
		/// </summary>
		private string _keyQuantization;
		/// <summary>
		/// The four dictionaries are filled together per key: proposed means at least two distinct
		/// values exist, enabled means values are merged, actual-number is the current range count
		/// and the border holds min, max and the distinct-value count.
		/// </summary>
		private Dictionary<string, bool> _quantizationIsProposed;
		private Dictionary<string, bool> _quantizationIsEnabled;
		private Dictionary<string, int> _quantizationActualNrOfRanges;
		private Dictionary<string, QuantizationBorder> _quantizationBorders;

		private const int SPartOfControlExceptDiagram = 120;
		private const int SQuantizationChangeStep = 10;
		/// <summary>
		/// Decreasing stays offered only while the range count is above this value.
		/// </summary>
		private const int SQuantizationMinimum = 2;

		public StatisticModel(DiagramViewModel hostViewModel)
		{
			this._lock = new object();
			this._hostViewModel = hostViewModel;
			this._nrOfFiles = 1;
			this._controlHeight = SPartOfControlExceptDiagram + SQuantizationChangeStep;
			this._quantizationIsProposed = new Dictionary<string, bool>();
			this._quantizationIsEnabled = new Dictionary<string, bool>();
			this._quantizationActualNrOfRanges = new Dictionary<string, int>();
			this._quantizationBorders = new Dictionary<string, QuantizationBorder>();
		}

		#region Public - Properties
		public bool QuantizationIsProposed { get; private set; }

		public bool QuantizationIsEnabled { get; private set; }

		public bool QuantizationDecreaseEnabled { get; private set; }

		public bool QuantizationIncreaseEnabled { get; private set; }

		public string NrOfRangesQuantization { get; private set; }

		#endregion

		#region Public - Methods
		/// <summary>
		/// Returns an empty StatisticSeries when no slot has a category selected, leaving the
		/// cached key untouched. Unselected slots stay null and become empty series.
		/// </summary>
		public DiagramViewModel.StatisticSeries CalculateShowData(DiagramViewModel.StatisticLogSeries orgStatisticLogSeries)
		{
			lock (this._lock)
			{
				this.NrOfRangesQuantization = string.Empty;
				DiagramViewModel.StatisticLogDataSeries statisticSeries1 = orgStatisticLogSeries.StatisticLogSeries1;
				DiagramViewModel.StatisticLogDataSeries statisticSeries2 = orgStatisticLogSeries.StatisticLogSeries2;
				DiagramViewModel.StatisticLogDataSeries statisticSeries3 = orgStatisticLogSeries.StatisticLogSeries3;

				bool isDataControlCategorySelected1 = statisticSeries1.LogCategorySelectedInFile >= 0;
				bool isDataControlCategorySelected2 = statisticSeries2.LogCategorySelectedInFile >= 0;
				bool isDataControlCategorySelected3 = statisticSeries3.LogCategorySelectedInFile >= 0;

				if (!isDataControlCategorySelected1 && !isDataControlCategorySelected2 && !isDataControlCategorySelected3)
				{
					return new DiagramViewModel.StatisticSeries();
				}

				SortedDictionary<double, int> actLogDataStatistic1 = isDataControlCategorySelected1 ? statisticSeries1.LogData.LogDataStatistic[statisticSeries1.LogCategorySelectedInFile] : null;
				SortedDictionary<double, int> actLogDataStatistic2 = isDataControlCategorySelected2 ? statisticSeries2.LogData.LogDataStatistic[statisticSeries2.LogCategorySelectedInFile] : null;
				SortedDictionary<double, int> actLogDataStatistic3 = isDataControlCategorySelected3 ? statisticSeries3.LogData.LogDataStatistic[statisticSeries3.LogCategorySelectedInFile] : null;

				// QuantizationIsNeeded must run before either branch because it sets
				// _keyQuantization and creates the entries both branches read.
				if (this.QuantizationIsNeeded(orgStatisticLogSeries))
				{
					actLogDataStatistic1 = this.QuantizeStatisticValues(actLogDataStatistic1);
					actLogDataStatistic2 = this.QuantizeStatisticValues(actLogDataStatistic2);
					actLogDataStatistic3 = this.QuantizeStatisticValues(actLogDataStatistic3);
					this.NrOfRangesQuantization = string.Format("{0} Ranges", this._quantizationActualNrOfRanges[this._keyQuantization]);
				}
				else
				{
					// Without merging every distinct value is its own bar, so the label shows the
					// distinct-value count, e.g. 5 Ranges for five distinct logged values.
					this.NrOfRangesQuantization = string.Format("{0} Ranges", this._quantizationBorders[this._keyQuantization].NrOfDiffValues);
				}

				return new DiagramViewModel.StatisticSeries
				{
					StatisticSeries1 = this.FillUpStatisticSeries(actLogDataStatistic1),
					StatisticSeries2 = this.FillUpStatisticSeries(actLogDataStatistic2),
					StatisticSeries3 = this.FillUpStatisticSeries(actLogDataStatistic3),
				};
			}
		}

		/// <summary>
		/// Converts counts to percentages of their total, rounded to two decimals, in ascending
		/// value order; null input or a zero total yields an empty collection.
		/// </summary>
		private IEnumerable FillUpStatisticSeries(SortedDictionary<double, int> actLogDataStatistic)
		{
			ChartingCollection<double, double> statisticSeries = new ChartingCollection<double, double>();
			if (actLogDataStatistic == null)
			{
				return statisticSeries;
			}

			int sum = actLogDataStatistic.Sum(entry => entry.Value);
			if (sum == 0)
			{
				return statisticSeries;
			}

			foreach (KeyValuePair<double, int> entry in actLogDataStatistic)
			{
				// Example: counts 1 and 3 sum to 4 and become 25 and 75.
				statisticSeries.Add(new ChartSet<double, double>(entry.Key, Math.Round((entry.Value * 100.0) / sum, 2)));
			}

			return statisticSeries;
		}

		/// <summary>
		/// Forgets every cached selection, so the next CalculateShowData recomputes borders and
		/// restarts at 8 ranges; the public flags keep their values until then.
		/// </summary>
		public void ResetQuantization()
		{
			lock (this._lock)
			{
				this._quantizationIsProposed.Clear();
				this._quantizationIsEnabled.Clear();
				this._quantizationBorders.Clear();
				this._quantizationActualNrOfRanges.Clear();
			}
		}

		/// <summary>
		/// Changes only an existing entry for the current key and otherwise does nothing; the
		/// public QuantizationIsEnabled flag is refreshed on the next CalculateShowData.
		/// </summary>
		public void SetQuantizationIsEnabled(bool isEnabled)
		{
			lock (this._lock)
			{
				if (this._quantizationIsEnabled.ContainsKey(this._keyQuantization))
				{
					this._quantizationIsEnabled[this._keyQuantization] = isEnabled;
				}
			}
		}

		public void ChangeQuantization(QuantizationChangeDirection direction, DiagramViewModel.StatisticSeries itemsSourceStatisticSeries)
		{
			lock (this._lock)
			{
				// The step is chosen from the count before the change, e.g. at 8 a decrease gives
				// 6 and an increase gives 10.
				int step = this.GetActualQuantizationChangeStep(this._quantizationActualNrOfRanges[this._keyQuantization], direction);
				if (direction == QuantizationChangeDirection.Decrease)
				{
					this._quantizationActualNrOfRanges[this._keyQuantization] -= step;
					this.QuantizationDecreaseEnabled = this._quantizationActualNrOfRanges[this._keyQuantization] > SQuantizationMinimum;
					this.QuantizationIncreaseEnabled = true;
				}
				else if (direction == QuantizationChangeDirection.Increase)
				{
					this._quantizationActualNrOfRanges[this._keyQuantization] += step;
					// Increasing stays offered while the count is below the number of distinct
					// values; the opposite direction is re-enabled unconditionally in both
					// branches.
					this.QuantizationIncreaseEnabled = this._quantizationActualNrOfRanges[this._keyQuantization] < this._quantizationBorders[this._keyQuantization].NrOfDiffValues;
					this.QuantizationDecreaseEnabled = true;
				}

				this.NrOfRangesQuantization = string.Format("{0} Ranges", this._quantizationActualNrOfRanges[this._keyQuantization]);
			}
		}

		/// <summary>
		/// Maps each value to the nearest of evenly spaced grid points from Min to Max and sums the
		/// counts per point. Every point is seeded with zero so that empty ranges still appear as
		/// bars. Null input gives an empty dictionary.
		/// </summary>
		internal SortedDictionary<double, int> QuantizeStatisticValues(SortedDictionary<double, int> actLogDataStatistic)
		{
			SortedDictionary<double, int> actNewQuantizationStatistic = new SortedDictionary<double, int>();
			if (actLogDataStatistic == null)
			{
				return actNewQuantizationStatistic;
			}

			QuantizationBorder quantizationBorder = this._quantizationBorders[this._keyQuantization];
			double min = quantizationBorder.Min;
			double max = quantizationBorder.Max;
			// The grid has one point more than it has gaps, so 8 ranges over Min 0 and Max 70 give
			// step 10 and points 0, 10, …, 70.
			int nrOfRanges = this._quantizationActualNrOfRanges[this._keyQuantization] - 1;

			double step = (max - min) / Convert.ToDouble(nrOfRanges);
			double offset = min;
			for (int rangeIndex = 0; rangeIndex <= nrOfRanges; rangeIndex++)
			{
				double actDependentValue = (rangeIndex * step) + offset;
				actDependentValue = this.RoundKey(actDependentValue);
				actNewQuantizationStatistic[actDependentValue] = 0;
			}

			foreach (KeyValuePair<double, int> entry in actLogDataStatistic)
			{
				// Adding 0.5 before truncating rounds to the nearest grid point with halves going
				// up: with step 10, value 14 gives 1.9, so point 10, and value 15 gives 2.0, so
				// point 20.
				double quantizedKey = ((entry.Key - offset) / step) + 0.5;
				quantizedKey = Math.Truncate(quantizedKey) * step + offset;
				// The key is rounded like the seeded points so equal points compare equal; a key
				// that still misses the grid is added as its own entry instead of being dropped.
				quantizedKey = this.RoundKey(quantizedKey);
				if (actNewQuantizationStatistic.ContainsKey(quantizedKey))
				{
					actNewQuantizationStatistic[quantizedKey] += entry.Value;
				}
				else
				{
					actNewQuantizationStatistic.Add(quantizedKey, entry.Value);
				}
			}

			return actNewQuantizationStatistic;
		}

		/// <summary>
		/// Uses fewer decimals the larger the value: whole numbers above 10000, one decimal above
		/// 100, two above 10, otherwise three; e.g. 1234.56 becomes 1234.6 and 3.14159 becomes
		/// 3.142.
		/// </summary>
		internal double RoundKey(double orgKey)
		{
			double ret;
			if (orgKey > 10000)
			{
				ret = Math.Round(orgKey, 0);
			}
			else if (orgKey > 1000)
			{
				ret = Math.Round(orgKey, 1);
			}
			else if (orgKey > 100)
			{
				ret = Math.Round(orgKey, 1);
			}
			else if (orgKey > 10)
			{
				ret = Math.Round(orgKey, 2);
			}
			else
			{
				ret = Math.Round(orgKey, 3);
			}

			return ret;
		}

		#endregion

		#region Internal - Methods

		/// <summary>
		/// Decides whether the current selection's values are merged into ranges and returns that
		/// decision. On the first visit of a selection it collects the distinct values, min and max
		/// across all selected series and caches them; later visits only republish the cached
		/// flags.
		/// </summary>
		internal bool QuantizationIsNeeded(DiagramViewModel.StatisticLogSeries statisticLogSeries)
		{
			DiagramViewModel.StatisticLogDataSeries statisticSeries1 = statisticLogSeries.StatisticLogSeries1;
			DiagramViewModel.StatisticLogDataSeries statisticSeries2 = statisticLogSeries.StatisticLogSeries2;
			DiagramViewModel.StatisticLogDataSeries statisticSeries3 = statisticLogSeries.StatisticLogSeries3;

			bool isDataControlCategorySelected1 = statisticSeries1.LogCategorySelectedInFile >= 0;
			bool isDataControlCategorySelected2 = statisticSeries2.LogCategorySelectedInFile >= 0;
			bool isDataControlCategorySelected3 = statisticSeries3.LogCategorySelectedInFile >= 0;
			if (!isDataControlCategorySelected1 && !isDataControlCategorySelected2 && !isDataControlCategorySelected3)
			{
				return false;
			}

			CoreViewModel.LogDataFile logData1 = statisticSeries1.LogData;
			CoreViewModel.LogDataFile logData2 = statisticSeries2.LogData;
			CoreViewModel.LogDataFile logData3 = statisticSeries3.LogData;

			string selectedLogCategory1 = isDataControlCategorySelected1 ? logData1.LogCategories[statisticSeries1.LogCategorySelectedInFile] : string.Empty;
			string selectedLogCategory2 = isDataControlCategorySelected2 ? logData2.LogCategories[statisticSeries2.LogCategorySelectedInFile] : string.Empty;
			string selectedLogCategory3 = isDataControlCategorySelected3 ? logData3.LogCategories[statisticSeries3.LogCategorySelectedInFile] : string.Empty;

			int quantizationMaxInit = this.GetMaxNrOfRangesInit();
			// Unselected slots contribute empty strings, so selecting only slots one and three
			// gives a key like A||C, and the same categories in other slots form a different key.
			string key = string.Format("{0}|{1}|{2}", selectedLogCategory1, selectedLogCategory2, selectedLogCategory3);
			this._keyQuantization = key;

			if (this._quantizationIsProposed.ContainsKey(key))
			{
				// if quantization already done for this log category, only set and return the values
				return this.HandleQuantizationControl();
			}

			SortedDictionary<double, int> actLogDataStatistic1 = isDataControlCategorySelected1 ? logData1.LogDataStatistic[statisticSeries1.LogCategorySelectedInFile] : null;
			SortedDictionary<double, int> actLogDataStatistic2 = isDataControlCategorySelected2 ? logData2.LogDataStatistic[statisticSeries2.LogCategorySelectedInFile] : null;
			SortedDictionary<double, int> actLogDataStatistic3 = isDataControlCategorySelected3 ? logData3.LogDataStatistic[statisticSeries3.LogCategorySelectedInFile] : null;
			List<double> keysDiff = new List<double>();
			if (actLogDataStatistic1 != null)
			{
				keysDiff.AddRange(actLogDataStatistic1.Select(entry => entry.Key));
			}

			if (actLogDataStatistic2 != null)
			{
				if (keysDiff.Count == 0)
				{
					keysDiff.AddRange(actLogDataStatistic2.Select(entry => entry.Key));
				}
				else
				{
					// Except skips values already collected, so keysDiff becomes the union of
					// distinct values; e.g. {1, 2} and {2, 3} give 1, 2, 3.
					keysDiff.AddRange(actLogDataStatistic2.Select(entry => entry.Key).Except(keysDiff));
				}
			}

			if (actLogDataStatistic3 != null)
			{
				if (keysDiff.Count == 0)
				{
					keysDiff.AddRange(actLogDataStatistic3.Select(entry => entry.Key));
				}
				else
				{
					keysDiff.AddRange(actLogDataStatistic3.Select(entry => entry.Key).Except(keysDiff));
				}
			}

			// A single distinct value is stored as not proposed with a range count of 0, so
			// HandleQuantizationControl returns false.
			if (keysDiff.Count == 1)
			{
				// if only one value is logged no need for quantization at all
				if (this._quantizationIsProposed.ContainsKey(key))
				{
					this._quantizationIsProposed[key] = false;
					this._quantizationIsEnabled[key] = false;
					this._quantizationBorders[key] = new QuantizationBorder { MaxNrOfRanges = quantizationMaxInit, NrOfDiffValues = keysDiff.Count };
					this._quantizationActualNrOfRanges[key] = 0;
				}
				else
				{
					this._quantizationIsProposed.Add(key, false);
					this._quantizationIsEnabled.Add(key, false);
					this._quantizationBorders.Add(key, new QuantizationBorder { MaxNrOfRanges = quantizationMaxInit, NrOfDiffValues = keysDiff.Count });
					this._quantizationActualNrOfRanges.Add(key, 0);
				}

				this.NrOfRangesQuantization = string.Empty;
				return this.HandleQuantizationControl();
			}

			// at least two different values are logged so we need some values for quantization (maybe)
			double min = Double.MaxValue;
			double max = Double.MinValue;
			// The dictionaries are sorted ascending, so First and Last give each series' smallest
			// and largest value, and min and max end up covering all selected series.
			if (actLogDataStatistic1 != null)
			{
				if (actLogDataStatistic1.First().Key < min)
				{
					min = actLogDataStatistic1.First().Key;
				}

				if (actLogDataStatistic1.Last().Key > max)
				{
					max = actLogDataStatistic1.Last().Key;
				}
			}

			if (actLogDataStatistic2 != null)
			{
				if (actLogDataStatistic2.First().Key < min)
				{
					min = actLogDataStatistic2.First().Key;
				}

				if (actLogDataStatistic2.Last().Key > max)
				{
					max = actLogDataStatistic2.Last().Key;
				}
			}

			if (actLogDataStatistic3 != null)
			{
				if (actLogDataStatistic3.First().Key < min)
				{
					min = actLogDataStatistic3.First().Key;
				}

				if (actLogDataStatistic3.Last().Key > max)
				{
					max = actLogDataStatistic3.Last().Key;
				}
			}

			// Merging starts on only with more distinct values than the initial 8 ranges: 12
			// distinct values start merged into 8 ranges, while 5 are proposed but shown unmerged
			// as 5 Ranges.
			bool isEnabled = quantizationMaxInit < keysDiff.Count;
			QuantizationBorder actQuantizationBorder = new QuantizationBorder { Min = min, Max = max, MaxNrOfRanges = quantizationMaxInit, NrOfDiffValues = keysDiff.Count };
			if (this._quantizationIsProposed.ContainsKey(key))
			{
				this._quantizationIsProposed[key] = true;
				this._quantizationIsEnabled[key] = isEnabled;
				this._quantizationBorders[key] = actQuantizationBorder;
				this._quantizationActualNrOfRanges[key] = quantizationMaxInit;
			}
			else
			{
				this._quantizationIsProposed.Add(key, true);
				this._quantizationIsEnabled.Add(key, isEnabled);
				this._quantizationBorders.Add(key, actQuantizationBorder);
				this._quantizationActualNrOfRanges.Add(key, quantizationMaxInit);
			}

			this.NrOfRangesQuantization = string.Format("{0} Ranges", isEnabled ? quantizationMaxInit : keysDiff.Count);
			return this.HandleQuantizationControl();
		}

		internal int GetMaxNrOfRangesInit()
		{
			return 8;
		}

		/// <summary>
		/// The step grows with the count: 1, 2, 4, 8, then 16 above 48 when decreasing or above 47
		/// when increasing. The decrease thresholds sit one higher, so at 12 a decrease takes 2 and
		/// an increase takes 4.
		/// </summary>
		internal int GetActualQuantizationChangeStep(int quantizationActualNrOfRanges, QuantizationChangeDirection direction)
		{
			if (direction == QuantizationChangeDirection.Decrease)
			{
				if (quantizationActualNrOfRanges <= 7)
				{
					return 1;
				}
				else if (quantizationActualNrOfRanges <= 12)
				{
					return 2;
				}
				else if (quantizationActualNrOfRanges <= 24)
				{
					return 4;
				}
				else if (quantizationActualNrOfRanges <= 48)
				{
					return 8;
				}
			}
			else
			{
				if (quantizationActualNrOfRanges <= 5)
				{
					return 1;
				}
				else if (quantizationActualNrOfRanges <= 11)
				{
					return 2;
				}
				else if (quantizationActualNrOfRanges <= 23)
				{
					return 4;
				}
				else if (quantizationActualNrOfRanges <= 47)
				{
					return 8;
				}
			}

			return 16;
		}

		/// <summary>
		/// Copies the current key's cached state into the public flags and returns whether merging
		/// is active. For a selection that is not proposed only QuantizationIsProposed changes.
		/// Both direction flags are off when merging is disabled.
		/// </summary>
		internal bool HandleQuantizationControl()
		{
			if (!this._quantizationIsProposed[this._keyQuantization])
			{
				this.QuantizationIsProposed = false;
				return false;
			}

			this.QuantizationIsProposed = true;
			this.QuantizationIsEnabled = this._quantizationIsEnabled[this._keyQuantization];
			if (this.QuantizationIsEnabled)
			{
				this.QuantizationDecreaseEnabled = this._quantizationActualNrOfRanges[this._keyQuantization] > SQuantizationMinimum;
				this.QuantizationIncreaseEnabled = this._quantizationActualNrOfRanges[this._keyQuantization] < this._quantizationBorders[this._keyQuantization].NrOfDiffValues;
			}
			else
			{
				this.QuantizationDecreaseEnabled = false;
				this.QuantizationIncreaseEnabled = false;
			}

			return this.QuantizationIsEnabled;
		}

		internal void SetControlHeight(int controlHeight, int nrOfFiles)
		{
			this._controlHeight = controlHeight;
			this._nrOfFiles = nrOfFiles;
		}

		// unit test needs some setup; see unit test...
		internal void QuantizationSetupForUnitTesting(string key, Dictionary<string, bool> quantizationIsProposed, Dictionary<string, bool> quantizationIsEnabled, Dictionary<string, int> quantizationActualNrOfRanges, Dictionary<string, QuantizationBorder> quantizationBorders)
		{
			// Replaces the key and all state dictionaries under the lock; a null argument becomes
			// an empty dictionary.
			lock (this._lock)
			{
				this._keyQuantization = key;

				this._quantizationIsProposed = quantizationIsProposed ?? new Dictionary<string, bool>();
				this._quantizationIsEnabled = quantizationIsEnabled ?? new Dictionary<string, bool>();
				this._quantizationActualNrOfRanges = quantizationActualNrOfRanges ?? new Dictionary<string, int>();
				this._quantizationBorders = quantizationBorders ?? new Dictionary<string, QuantizationBorder>();
			}
		}

		/// <summary>
		/// MaxNrOfRanges holds the initial range count and NrOfDiffValues the distinct values
		/// across the selected series; Min and Max stay 0 when only one distinct value exists.
		/// </summary>
		internal class QuantizationBorder
		{
			public int MaxNrOfRanges { get; set; }

			public int NrOfDiffValues { get; set; }

			public double Min { get; set; }

			public double Max { get; set; }
		}
		#endregion
	}
}
