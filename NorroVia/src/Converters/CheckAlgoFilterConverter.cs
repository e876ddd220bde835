/*
 * Decides whether an algorithm of the kind given as the converter parameter may be applied to the
 * selected objects. It returns true only when the list is non-empty and every object passes the
 * checks for that kind.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using NorroVia.ViewModels;
using NorroVia.Models;

namespace NorroVia.Converters
{
    class CheckAlgoFilterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            List<SynopticObjectViewModel> vms = (List<SynopticObjectViewModel>)value;
            if (vms.Count == 0)
                return false;

            // The parameter must be a boxed EAlgoKind and value a List of object view models;
            // other types make these casts throw.
            AlgorithmDataSource.EAlgoKind kind = (AlgorithmDataSource.EAlgoKind)parameter;
            switch (kind)
            {
                case AlgorithmDataSource.EAlgoKind.TILT:
                case AlgorithmDataSource.EAlgoKind.CURVE:
                    foreach (SynopticObjectViewModel vm in vms)
                    {
                        // TILT and CURVE additionally require every object to have IsSub set.
                        if (!vm.FuncEnable || !vm.IsSub || !vm.RWflag)
                            return false;
                    }
                    break;
                case AlgorithmDataSource.EAlgoKind.EQ:
                    foreach (SynopticObjectViewModel vm in vms)
                    {
                        // By precedence this reads !FuncEnable || (connected && !CustomEq) ||
                        // !RWflag, so CustomEq is required only while the application's svm
                        // reports a connection.
                        if (!vm.FuncEnable || ((App.Current as App).svm.IsConnected && !vm.ObjectModel.Identity.CustomEq || !vm.RWflag))
                            return false;
                    }
                    break;
                // SUBCURVE and any other kind need only FuncEnable and RWflag.
                case AlgorithmDataSource.EAlgoKind.SUBCURVE:
                default:
                    foreach (SynopticObjectViewModel vm in vms)
                    {
                        if (!vm.FuncEnable || !vm.RWflag)
                            return false;
                    }
                    break;
            }
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
