/*
 * Maps an index and a product code to a range label, returning "--" for anything it has no label
 * for or cannot read.
 */
using System;
using System.Windows.Data;

namespace NorroVia.Converters
{
    class ClusterSizeIndexConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // values[0] must be a boxed Int32 and values[1] a boxed UInt16; a wrong type or
                // too few values throws inside the try and yields "--".
                if (values[0] != null)
                {
                    Int32 index = (Int32)values[0];
                    UInt16 product = (UInt16)values[1];
                    switch (product)
                    {
                        // Only these four product codes have labels; product 1 uses its own table
                        // and the other three share one. Example: index 2 gives "7-9" for product
                        // 9 but "10-12" for product 1.
                        case 1:
                        case 9:
                        case 10:
                        case 19:
                            switch (index)
                            {
                                case 0:
                                    return (product == 1) ? "4-6" : "2-3";
                                case 1:
                                    return (product == 1) ? "7-9" : "4-6";
                                case 2:
                                    return (product == 1) ? "10-12" : "7-9";
                                case 3:
                                    return (product == 1) ? "13-24" : "10-16";
                                // An index outside 0 to 3 also gives "--".
                                default:
                                    return "--";
                            }
                        default:
                            return "--";
                    }

                }
                else
                    return "--";
            }
            catch
            {
                return "--";
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }

        #endregion
    }
}
