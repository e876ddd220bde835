namespace NorroVia.Models
{
    /// <summary>
	/// Classe della scheda spettro. Contiene i max e i mini dei relativi grafici
	/// </summary>
    public class SpectrumModel
    {
        /// <summary>
        /// Frequency limits are fixed constants shared by every instance; only the gain and phase
        /// ranges can be changed.
        /// </summary>
        public const double freqMin = 20;//Frequenza minima osservabile nello spettro
        public const double freqMax = 20000;//Frequenza massima osservabile nello spettro

        #region Get - Set
        /// <summary>
        /// Gain massimo osservabile nello spettro
        /// </summary>
        public int GainMax { get; set; }
        /// <summary>
        /// Gain minimo osservabile nello spettro
        /// </summary>
        public int GainMin { get; set; }
        /// <summary>
        /// Fase massima osservabile nello spettro
        /// </summary>
        public int PhaseMax { get; set; }
        /// <summary>
        /// Fase minima osservabile nello spettro
        /// </summary>
        public int PhaseMin { get; set; }
        /// <summary>
        /// Frequenza minima osservabile nello spettro
        /// </summary>
        public double FreqMin
        {
            // Read-only wrappers so bindings can reach the constants through an instance.
            get {return freqMin;}
        }
        /// <summary>
        /// Frequenza massima osservabile nello spettro
        /// </summary>
        public double FreqMax
        {
            get {return freqMax;}
        }
        #endregion

        /// <summary>
        /// Inizializza la struttura dati
        /// </summary>
        public SpectrumModel()
        {
            // Default gain axis from -30 to 12, a span of 42; callers setting these should keep
            // GainMin below GainMax.
            GainMax = 12;
            GainMin = -30;
            // Default phase axis covers one full turn, -180 to 180 degrees.
            PhaseMax = 180; ;
            PhaseMin = -180; ;          
        }
    }
}
