/*
 * Answers whether a collection of algorithm view models holds any entry whose Kind equals the kind
 * given as the binding parameter.
 */
namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;

    class KindAlgoInListConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Both casts throw unless the value is this exact collection type and the parameter a
            // boxed EAlgoKind, and a null value makes Count throw.
            var algos = (System.Collections.ObjectModel.ObservableCollection<NorroVia.ViewModels.AlgorithmViewModel>)value;
            var algoKind = (NorroVia.Models.AlgorithmDataSource.EAlgoKind)parameter;

            int count = algos.Count(x => x.Kind == algoKind);

            // An empty collection or one with no match gives false.
            return (count > 0);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
