using System.Collections.ObjectModel;
namespace NorroVia.Models
{
    /// <summary>
    /// Per-object summary row; AlgoList is not created here, so it stays null until assigned.
    /// </summary>
    class SummaryObjectModel
    {
        /// <summary>
        /// Gruppo a cui è associato l'oggetto per la sezione external delay
        /// </summary>
        public int Group { get; set; }
        #region Get Set

        /// <summary>
        /// Indice dell'oggetto
        /// </summary>
        public byte ID { get; set; }

        /// <summary>
        /// Guadagno totale applicato all'oggetto in un determinato istante temporale
        /// </summary>
        public double TotGain { get; set; }

        /// <summary>
        /// Delay totale applicato all'oggetto in un determinato istante temporale
        /// </summary>
        public double TotDelay { get; set; }

        /// <summary>
        /// Lista degli algoritmi applicati all'oggetto
        /// </summary>
        public ObservableCollection<string> AlgoList { get; set; }

        #endregion
      
      
    }
}
