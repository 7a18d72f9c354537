/*
 * Formats a number for display with fewer decimals as it grows, using
 * CoreViewModel.UsedCultureInfo; ProvideValue returns the instance itself so it can be used
 * directly in XAML.
 */
namespace LogViewer.Converters
{
	using System;
	using System.Globalization;
	using System.Windows.Data;
	using LogViewer.ViewModels;

	[ValueConversion(typeof(double), typeof(string))]
	public class AverageToStringConverter : System.Windows.Markup.MarkupExtension, IValueConverter
	{
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return this;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			decimal decValue;
			try
			{
				decValue = System.Convert.ToDecimal(value);
			}
			catch (Exception)
			{
				// Values that cannot be converted to decimal are shown as 0.
				return "0";
			}

			// Values above 10^18 are shown as a dash.
			if (decValue > 1000000000000000000)
			{
				return "-";
			}

			// Example: 3.14159 becomes 3.142, 45.678 becomes 45.68, 456.78 becomes 456.8 and
			// 4567.8 becomes 4568; negative values fall into this first branch.
			if (decValue < 10)
			{
				decValue = Math.Round(decValue, 3);
			}
			else if (10 <= decValue && decValue < 100)
			{
				decValue = Math.Round(decValue, 2);
			}
			else if (100 <= decValue && decValue < 1000)
			{
				decValue = Math.Round(decValue, 1);
			}
			else if (decValue >= 1000)
			{
				decValue = Math.Round(decValue, 0);
			}

			return decValue.ToString(CoreViewModel.UsedCultureInfo);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
