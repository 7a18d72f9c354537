/*
 * Formats a logged timestamp relative to CoreViewModel.DateTimeReference and puts a day count in
 * front once at least one full day has passed; input that is not a DateTime gives an empty string.
 */
namespace LogViewer.Converters
{
	using System;
	using System.Globalization;
	using System.Windows.Data;
	using LogViewer.ViewModels;

	/// <summary>
	/// Converts a DateTime to right elapsed time string.
	/// </summary>
	[ValueConversion(typeof(DateTime), typeof(string))]
	public class DurationToStringConverter : System.Windows.Markup.MarkupExtension, IValueConverter
	{
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return this;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string durationText = string.Empty;
			if (value is DateTime)
			{
				DateTime dateTimeValue = (DateTime)value;
				TimeSpan timeSpan = dateTimeValue.Subtract(CoreViewModel.DateTimeReference);
				// The day count comes from the span, but the HH:mm:ss part is the timestamp's own
				// clock time. For example, a value one day after the reference at 14:30 gives "1
				// day 14:30:00".
				if (timeSpan.Days == 1)
				{
					durationText = string.Format("{0} day {1:HH:mm:ss}", timeSpan.Days, dateTimeValue); // English only...
				}
				else if (timeSpan.Days > 1)
				{
					durationText = string.Format("{0} days {1:HH:mm:ss}", timeSpan.Days, dateTimeValue); // English only...
				}
				else
				{
					// A span under one day, or a negative one, shows only the clock time.
					durationText = string.Format("{0:HH:mm:ss}", dateTimeValue);
				}
			}

			return durationText;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
