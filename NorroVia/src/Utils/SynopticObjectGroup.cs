/*
 * Pairs a synoptic object view model with an integer group number.
 */
using NorroVia.ViewModels;

namespace NorroVia.Utils
{
    class SynopticObjectGroup
    {
        public SynopticObjectViewModel Mdl { get; set; }
        public int Group { get; set; }

        public SynopticObjectGroup(SynopticObjectViewModel _mdl, int _group)
        {
            Mdl = _mdl;
            Group = _group;
        }
    }
}
