/*
 * Holds a settable list of ObjRefModel entries; the empty constructor leaves objList null until a
 * caller assigns it.
 */
namespace NorroVia.Models
{
    using System.Collections.Generic;
    using System.Windows;

    using NorroVia.ViewModels;
    using NorroVia.Utils;
    using System.Runtime.Serialization.Json;
    using Microsoft.Win32;

    class AlgoOperationModel
    {
        public List<ObjRefModel> objList { get; set; }

        public AlgoOperationModel()
        {



        }
    }
}
