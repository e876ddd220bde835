namespace NorroVia.Converters
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using NorroVia.Models;
    using NorroVia.Utils;
    using NorroVia.ViewModels;

    /// <summary>
    /// Overload converter to adapt data for a custom contextmenu
    /// </summary>
    internal class KindAlgoListNameConverter : IValueConverter
    {
        /// <summary>
        /// Convert method
        /// </summary>
        /// <param name="value">Input value, algorithm VM list</param>
        /// <param name="targetType">Useless argument</param>
        /// <param name="parameter">Identified kind of function and ContextMenu infos</param>
        /// <param name="culture">Useless argument</param>
        /// <returns>Matching collection of menuitems</returns>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // The parameter must be an object array: kind at 0, command at 1, target at 2. A
            // missing array throws on indexing.
            object[] argsObjectParameter = parameter as object[];
            ObservableCollection<AlgorithmViewModel> algoVMList = value as ObservableCollection<AlgorithmViewModel>;
            // The kind must be a boxed EAlgoKind, so a string from XAML fails this cast.
            AlgorithmDataSource.EAlgoKind algoKind = (AlgorithmDataSource.EAlgoKind)argsObjectParameter[0];
            RoutedUICommand cmd = (RoutedUICommand)argsObjectParameter[1];
            IInputElement cmdTarget = argsObjectParameter[2] as IInputElement; 
            
            ObservableCollection<MenuItem> listmi = new ObservableCollection<MenuItem>();
            MenuItem mi = null;

            // Only functions of the requested kind are listed, in source order.
            foreach (AlgorithmViewModel algoVM in algoVMList.Where(x => x.Kind == algoKind))
            {
                mi = new MenuItem();
                mi.Header = MenuManagement.FormatGroupsFuncsMenuItemHeader(algoVM.Name, algoVM.Count);
                mi.Command = cmd;
                // The command receives the specific function view model of the clicked item.
                mi.CommandParameter = algoVM;
                mi.CommandTarget = cmdTarget;
                
                listmi.Add(mi);
            }

            return listmi;
        }

        /// <summary>
        /// Cannot convert back
        /// </summary>
        /// <param name="value">Dummy param</param>
        /// <param name="targetType">Dummy param</param>
        /// <param name="parameter">Dummy param</param>
        /// <param name="culture">Dummy param</param>
        /// <returns>Nothing</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
