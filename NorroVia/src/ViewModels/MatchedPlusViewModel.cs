using System.Collections.Generic;
using NorroVia.Models;

namespace NorroVia.ViewModels
{
    class MatchedPlusViewModel : ViewModelBase
    {
        /// <summary>
        /// Obj1  and  Obj2  of matched plus
        /// </summary>
        public IEnumerable<SynopticObjectModel> MatchedPlusObjects { get; set; }

        public MatchedPlusViewModel()
        { 
        }	
	}
}
