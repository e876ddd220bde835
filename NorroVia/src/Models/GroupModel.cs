/*
 * Pairs a group ID with its own EqualizerModel, built as EqualizerModel(8,8) and filled from the
 * given equalizer.
 */
namespace NorroVia.Models
{
    public class GroupModel
    {
        public EqualizerModel Equalizer { 
            get { return eq; }
        }

        private EqualizerModel eq;

        public int GroupID { get; set; }

        public GroupModel (EqualizerModel _eq)
        {
            eq = new EqualizerModel(8,8);
            eq.CopyFrom(_eq);
        }
    }
}
