namespace NorroVia.Converters
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Data;
    using NorroVia.Models;
    using NorroVia.ViewModels;

    /// <summary>
    /// Converter to determine if the selection is concerned by the kind of selection
    /// </summary>
    internal class KindAlgoOnSelectionConverter : IValueConverter
    {
        /// <summary>
        /// Convert method
        /// </summary>
        /// <param name="value">Input value, list of situations</param>
        /// <param name="targetType">Useless argument</param>
        /// <param name="parameter">Kind of algorithm</param>
        /// <param name="culture">Useless argument</param>
        /// <returns>Boolean indicating status</returns>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a List of SynopticObjectViewModel; any other type leaves this null
            // and Count throws.
            List<SynopticObjectViewModel> soVMList = value as List<SynopticObjectViewModel>;
            // The parameter must be a boxed EAlgoKind, otherwise the cast throws before the
            // selection is examined.
            AlgorithmDataSource.EAlgoKind algoKind = (AlgorithmDataSource.EAlgoKind)parameter;
            // An empty selection always gives false.
            if (soVMList.Count() > 0)
            {
                foreach (SynopticObjectViewModel soVM in soVMList)
                {
                    if (soVM.AlgoViewModelList.Count > 0)
                    {
                        // The search stops at the first match: true as soon as any selected object
                        // has one function of the requested kind.
                        foreach (AlgorithmViewModel algoVM in soVM.AlgoViewModelList)
                        {
                            if (algoVM.Kind == algoKind)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Cannot Convert Back
        /// </summary>
        /// <param name="value">Dummy value</param>
        /// <param name="targetType">Dummy value</param>
        /// <param name="parameter">Dummy value</param>
        /// <param name="culture">Dummy value</param>
        /// <returns>Nothing</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException("Cannot convert back");
        }
    }
}
