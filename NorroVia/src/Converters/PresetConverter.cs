/*
 * Turns a raw setting index into a display label for a multi-binding, where values[0] is the
 * index, values[1] is the product id and the parameter names which setting table applies. The
 * parameter picks one of four tables, the product id then picks a set of labels, and the index
 * picks the label. Every failure, from a missing parameter to a wrong boxed type, is caught and
 * shown as "--", so Convert itself never throws; converting back is not supported.
 */
namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Holds no state and depends only on its arguments, so one instance can serve many bindings.
    /// </summary>
    public class PresetConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Every branch below assigns result, the catch included, so the single return at the
            // end always has a label.
            object result;

            try
            {
                // A null, empty or non-string parameter throws here, but the throw lands in the
                // catch below, so the binding sees "--" rather than an exception.
                if (string.IsNullOrEmpty(parameter as string))
                {
                    throw new ArgumentException("Invalid arguments specified for the converter.");
                }

                // A null index returns before values[1] is read, so a missing product id does not
                // matter in that case.
                if (values[0] == null)
                {
                    result = "--";
                    return result;
                }

                int value;
                // Unboxing needs a boxed ushort exactly; a boxed int or any other type throws
                // InvalidCastException, which the catch turns into "--", and a values array with
                // fewer than two items fails the same way.
                var productId = (ushort)values[1];

                // The parameter text is matched case-sensitively, and any name other than the four
                // handled here falls to the default and gives "--".
                switch (parameter.ToString())
                {
                    case "HFCorrection":
                        // HFCorrection and ClusterSizeIndex read the index as a boxed int, while
                        // Preset and BandLimit below read a boxed byte; handing one the other's
                        // type throws and ends in the catch.
                        value = (int)values[0];
                        // Product 1 has four labels and products 9, 10 and 19 share a three-label
                        // table, so index 2 gives "MID FAR" on product 1 but "FAR" on product 9.
                        switch (productId)
                        {
                            case 1:
                                switch (value)
                                {
                                    case 0:
                                        result = "NEAR";
                                        break;
                                    case 1:
                                        result = "MID NEAR";
                                        break;
                                    case 2:
                                        result = "MID FAR";
                                        break;
                                    case 3:
                                        result = "FAR";
                                        break;
                                    // Indexes outside the table, negative ones included, show
                                    // "--".
                                    default:
                                        result = "--";
                                        break;
                                }
                                break;
                            case 9:
                            case 10:
                            case 19:
                                switch (value)
                                {
                                    case 0:
                                        result = "NEAR";
                                        break;
                                    case 1:
                                        result = "MID";
                                        break;
                                    case 2:
                                        result = "FAR";
                                        break;
                                    default:
                                        result = "--";
                                        break;
                                }
                                break;
                            // A product without a table for this setting shows "--" whatever the
                            // index.
                            default:
                                result = "--";
                                break;
                        }
                        break;
                    case "ClusterSizeIndex":
                        value = (int)values[0];
                        // Uses the same product grouping as HFCorrection; for example index 2
                        // gives "10-12" on product 1 and "7-9" on product 9, 10 or 19.
                        switch (productId)
                        {
                            case 1:
                                switch (value)
                                {
                                    case 0:
                                        result = "4-6";
                                        break;
                                    case 1:
                                        result = "7-9";
                                        break;
                                    case 2:
                                        result = "10-12";
                                        break;
                                    case 3:
                                        result = "13-24";
                                        break;
                                    default:
                                        result = "--";
                                        break;
                                }
                                break;
                            case 9:
                            case 10:
                            case 19:
                                switch (value)
                                {
                                    case 0:
                                        result = "2-3";
                                        break;
                                    case 1:
                                        result = "4-6";
                                        break;
                                    case 2:
                                        result = "7-9";
                                        break;
                                    case 3:
                                        result = "10-16";
                                        break;
                                    default:
                                        result = "--";
                                        break;
                                }
                                break;
                            default:
                                result = "--";
                                break;
                        }
                        break;
                    case "Preset":
                        // The byte is unboxed first and then widened, so the index here always
                        // lies between 0 and 255.
                        value = (int)(byte)values[0];
                        // Preset labels exist only for products 15 to 18: products 15, 16 and 17
                        // share one table and product 18 has its own.
                        switch (productId)
                        {
                            case 15:
                            case 16:
                            case 17:
                                switch (value)
                                {
                                    case 0:
                                        result = "L1";
                                        break;
                                    case 1:
                                        result = "L2";
                                        break;
                                    case 2:
                                        result = "L3";
                                        break;
                                    case 3:
                                        result = "L4";
                                        break;
                                    case 4:
                                        result = "C1";
                                        break;
                                    case 5:
                                        result = "C2";
                                        break;
                                    case 6:
                                        result = "F1";
                                        break;
                                    case 7:
                                        result = "F2";
                                        break;
                                    // Unlike the other tables, an out-of-range index here shows
                                    // "XX" instead of "--", so index 8 on product 16 gives "XX".
                                    default:
                                        result = "XX";
                                        break;
                                }
                                break;
                            case 18:
                                switch (value)
                                {
                                    case 0:
                                        result = "1 Flown";
                                        break;
                                    case 1:
                                        result = "1 Stacking";
                                        break;
                                    case 2:
                                        result = "2 Flown";
                                        break;
                                    case 3:
                                        result = "2 Stacking";
                                        break;
                                    case 4:
                                        result = "3/4 Flown";
                                        break;
                                    case 5:
                                        result = "3/4 Stacking";
                                        break;
                                    case 6:
                                        result = "5/6 Flown";
                                        break;
                                    case 7:
                                        result = "5/6 Stacking";
                                        break;
                                    // Product 18 marks out-of-range indexes as "Not Valid", while
                                    // a product missing from this switch still shows "--".
                                    default:
                                        result = "Not Valid";
                                        break;
                                }
                                break;
                            default:
                                result = "--";
                                break;
                        }
                        break;
                    case "BandLimit":
                        value = (int)(byte)values[0];
                        // BandLimit has three tables: products 2 and 11 share one, and products 5
                        // and 12 each have their own.
                        switch (productId)
                        {
                            case 2:
                            case 11:
                                switch (value)
                                {
                                    case 0:
                                        result = "30-60";
                                        break;
                                    case 1:
                                        result = "45-60";
                                        break;
                                    case 2:
                                        result = "30-90";
                                        break;
                                    case 3:
                                        result = "45-90";
                                        break;
                                    default:
                                        result = "--";
                                        break;
                                }
                                break;
                            case 5:
                                switch (value)
                                {
                                    case 0:
                                        result = "30-90";
                                        break;
                                    case 1:
                                        result = "45-90";
                                        break;
                                    case 2:
                                        result = "30-160";
                                        break;
                                    case 3:
                                        result = "45-160";
                                        break;
                                    default:
                                        result = "--";
                                        break;
                                }
                                break;
                            // The last two ranges are listed in a different order from the product
                            // 5 table, so index 2 gives "45-140" here but "30-160" on product 5.
                            case 12:
                                switch (value)
                                {
                                    case 0:
                                        result = "30-90";
                                        break;
                                    case 1:
                                        result = "45-90";
                                        break;
                                    case 2:
                                        result = "45-140";
                                        break;
                                    case 3:
                                        result = "30-140";
                                        break;
                                    default:
                                        result = "--";
                                        break;
                                }
                                break;
                            default:
                                result = "--";
                                break;

                        }
                        break;
                    // Reached for a non-empty parameter string that names none of the four
                    // settings.
                    default:
                        result = "--";
                        break;
                }
            }
            catch
            {
                // Catches every exception raised above, including the deliberate
                // ArgumentException, failed casts and short values arrays, and shows the same "--"
                // used for unknown input, so on screen an error looks the same as a missing value.
                result = "--";
            }

            return result;
        }

        /// <summary>
        /// Bindings that use this converter must be one-way, because pushing a value back throws.
        /// </summary>
        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
