/*
 * Filters algorithm view models against a list of selected object view models for a multi-binding.
 * It returns the algorithms that a chosen action applies to, decided by whether each algorithm
 * contains every selected object.
 */
using System.Collections.Generic;
using System.Windows.Data;
using NorroVia.Models;
using NorroVia.ViewModels;
using System;

namespace NorroVia.Converters
{
    class AlgoCustomListMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// values[0] is passed through KindAlgoListConverter with pars[1] to get the candidate
        /// algorithms. values[1] must be a List of object view models, and parameter an object
        /// array whose first entry is the action string.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            List<AlgorithmViewModel> ret = new List<AlgorithmViewModel>();
            bool existsAlgoWithTG = false;
            Object[] pars = ((Object[])parameter);

            KindAlgoListConverter kalc = new KindAlgoListConverter();
            List<AlgorithmViewModel> algos = (List<AlgorithmViewModel>)(kalc.Convert(values[0], targetType, pars[1], culture));
            List<SynopticObjectViewModel> sobjs = (List<SynopticObjectViewModel>)(values[1]);
            string action = (string)(pars[0]);

            foreach (AlgorithmViewModel algoVM in algos)
            {
                // The flag starts at what it should be if the algorithm contains every object; any
                // action other than these three leaves it false, so an unknown action returns an
                // empty list.
                switch (action)
                {
                    case "addto": existsAlgoWithTG = false; break;
                    case "removefrom": existsAlgoWithTG = true; break;
                    case "view": existsAlgoWithTG = true; break;
                }

                foreach (SynopticObjectViewModel objVM in sobjs)
                {
                    // At the first object the algorithm lacks, the flag flips and the scan stops.
                    // Example with objects A and B and an algorithm holding only A: addto keeps
                    // it, while removefrom and view drop it. With no selected objects, addto keeps
                    // nothing and the other two keep every candidate.
                    if (!algoVM.Contains(objVM.UniqueId))
                    {
                        switch (action)
                        {
                            case "addto": existsAlgoWithTG = true; break;
                            case "removefrom": existsAlgoWithTG = false; break;
                            case "view": existsAlgoWithTG = false; break;
                        }
                        break;
                    }
                }
                if (existsAlgoWithTG)
                    ret.Add(algoVM);
            }

            return ret;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
