namespace NorroVia.Converters
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using NorroVia.Models;
    using NorroVia.Utils;
    using NorroVia.ViewModels;

    /// <summary>
    /// Converter to get a list of the adapted functions to a selection, with a parameter to display it in a ContextMenu object
    /// </summary>
    public class AlgoCustomListNameMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Convert method with multivalues
        /// </summary>
        /// <param name="values">Data inputs</param>
        /// <param name="targetType">Useless argument</param>
        /// <param name="parameter">Object array with kind of algorithm and RoutedUICommand/IInputElement</param>
        /// <param name="culture">Useless argument</param>
        /// <returns>Matching list of algorithms adapted to ContextMenu</returns>
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            AlgoCustomListMultiConverter algoCustomListMultiConverter = new AlgoCustomListMultiConverter();

            // The whole parameter array is passed on to the filtering converter. Indices 2 and 3
            // are read here as the command and its target.
            List<AlgorithmViewModel> matchInSelection = (List<AlgorithmViewModel>)algoCustomListMultiConverter.Convert(values, targetType, parameter, culture);

            object[] commands = (object[])parameter;
            RoutedUICommand cmd = (RoutedUICommand)commands[2];
            // This is a hard cast, so the element at index 3 must implement IInputElement or be
            // null.
            IInputElement cmdTarget = (IInputElement)commands[3];
            
            List<MenuItem> listmi = new List<MenuItem>();
            MenuItem mi = null;

            // Menu items keep the order of the filtered list.
            foreach (AlgorithmViewModel algoVM in matchInSelection)
            {
                mi = new MenuItem();
                mi.Header = MenuManagement.FormatGroupsFuncsMenuItemHeader(algoVM.Name, algoVM.Count);
                mi.Command = cmd;
                // Each item carries its own function view model, so the command receives the
                // function that was chosen.
                mi.CommandParameter = algoVM;
                mi.CommandTarget = cmdTarget;

                listmi.Add(mi);
            }

            return listmi;
        }
        
        /// <summary>
        /// Cannot Convert Back
        /// </summary>
        /// <param name="value">Dummy value</param>
        /// <param name="targetTypes">Dummy value</param>
        /// <param name="parameter">Dummy value</param>
        /// <param name="culture">Dummy value</param>
        /// <returns>Nothing</returns>
        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException("Cannot convert back");
        }
    }
}
