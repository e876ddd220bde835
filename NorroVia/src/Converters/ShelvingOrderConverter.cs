/*
 * Maps a shelving order to a zero-based index and back: second order is 0 and fourth order is 1.
 */
namespace NorroVia.Converters
{
    using static NorroVia.Models.AlgorithmDataSource;
    using System;
    using System.Globalization;
    using System.Windows.Data;

    class ShelvingOrderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            EShelvingOrder order = (EShelvingOrder)value;
            switch (order)
            {
                case EShelvingOrder.e2ndOrder: return 0;
                case EShelvingOrder.e4thOrder: return 1;
                // Any other order value also maps to 0, so after a round trip it comes back as
                // e2ndOrder.
                default: return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int order = (int)value;
            switch (order)
            {
                case 0: return EShelvingOrder.e2ndOrder;
                case 1: return EShelvingOrder.e4thOrder;
                // Indexes other than 0 and 1, such as -1, fall back to e2ndOrder.
                default: return EShelvingOrder.e2ndOrder;
            }
        }
    }
}
