/*
 * Defines a generic chart point holding an independent and a dependent value, and an observable
 * collection of such points that chart series bind to; the extra Add overload builds the point
 * from its two values.
 */
namespace LogViewer.Helpers
{
	using System.Collections.ObjectModel;

	public class ChartSet<TIndepend, TDepend>
	{
		public ChartSet(TIndepend independentValue, TDepend dependentValue)
		{
			this.DependentValue = dependentValue;
			this.IndependentValue = independentValue;
		}

		public TDepend DependentValue { get; set; }

		public TIndepend IndependentValue { get; set; }
	}

	public class ChartingCollection<TIndepend, TDepend> : ObservableCollection<ChartSet<TIndepend, TDepend>>
	{
		public void Add(TIndepend independentValue, TDepend dependentValue) 
		{
			base.Add(new ChartSet<TIndepend, TDepend>(independentValue, dependentValue));
		}
	}
}
