namespace NorroVia.Converters
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Data;
    using NorroVia.Models;
    using NorroVia.ViewModels;

    /// <summary>
    /// Converter to filter list function by kind
    /// </summary>
    internal class KindAlgoListConverter : IValueConverter
    {
        /// <summary>
        /// Convert method
        /// </summary>
        /// <param name="value">Algoritm model list</param>
        /// <param name="targetType">Useless argument</param>
        /// <param name="parameter">Identified kind of function</param>
        /// <param name="culture">Useless argument</param>
        /// <returns>Converted list</returns>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be an ObservableCollection of AlgorithmViewModel; otherwise this is
            // null and ToList throws.
            ObservableCollection<AlgorithmViewModel> algoVMList = value as ObservableCollection<AlgorithmViewModel>;
            // A null parameter returns every function, whatever its kind.
            if (parameter == null)
            {
                // case all kind of algo
                return algoVMList.ToList();
            }
            else
            {
                // The parameter must be a boxed EAlgoKind, so a plain string from XAML fails the
                // cast. The result is a snapshot list, and later collection changes appear only
                // when the binding re-evaluates.
                AlgorithmDataSource.EAlgoKind algoKind = (AlgorithmDataSource.EAlgoKind)parameter;
                return algoVMList.Where(x => x.Kind == algoKind).ToList();
            }
        }

        /// <summary>
        /// Cannot convert back
        /// </summary>
        /// <param name="value">Dummy param</param>
        /// <param name="targetType">Dummy param</param>
        /// <param name="parameter">Dummy param</param>
        /// <param name="culture">Dummy param</param>
        /// <returns>Nothing</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException("Cannot convert back");
        }
    }
}
