/*
 * Presents one amplifier device with four metered channels (Signal, XoverOut, Subwoofer1,
 * Subwoofer2) and a three-way cardioid preset. The constructor attaches a smoothing function for
 * each channel's RMS and DBR values. It also re-raises channel property changes under the names
 * the view binds to. The preset is kept as one byte on the model and shown as three mutually
 * exclusive bools: in online mode a bool setter queues a device command, and otherwise it writes
 * the model directly. DemoStep fills every channel from fixed ten-entry tables, advancing one row
 * per call and wrapping.
 */
using System;
using System.Windows;
using System.Windows.Media;
using DBModels.Models;
using NorroVia.Models;
using NorroVia.ViewModels;

namespace DBModels.ViewModels
{
	class DVAS2585ViewModel : DBSubSynopticObjectViewModel
    {
        /// <summary>
        /// Byte values of PresetCardioid; each one makes exactly one of the three status bools
        /// true.
        /// </summary>
        const byte SUPER_CARDIOID_STATUS = 0;
        const byte CARDIOID_STATUS = 1;
        const byte HYPER_CARDIOID_STATUS = 2;

        #region rms and dbr anim demo values
        /// <summary>
        /// All demo tables hold ten entries, so the single demoIndex shared by DemoStep is valid
        /// for each of them.
        /// </summary>
        System.UInt16[] demoVal_rms_INPUT = new ushort[] { 180, 100, 0, 80, 110, 50, 90, 0, 110, 120};    // signal (amp input)
        System.UInt16[] demoVal_rms_WOOFER = new ushort[] { 180, 220, 0, 110, 140, 170, 320, 0, 110, 130 };  // sub1 (amp output woofer)
        System.UInt16[] demoVal_rms_MID = new ushort[] { 300, 100, 8, 100, 110, 120, 90, 10, 160, 370 };    // sub2 (amp output mid)
        System.UInt16[] demoVal_rms_DRIVER = new ushort[] { 0, 100, 240, 80, 120, 50, 160, 40, 110, 120 }; // xover (amp output driver)
        System.UInt16[] demoVal_dbr_WOOFER = new ushort[] { 0, 0, 60, 40, 10, 0, 0, 70, 40, 10 };
        /// <summary>
        /// Every entry is zero, so in demo mode Subwoofer2 never shows a DBR level.
        /// </summary>
        System.UInt16[] demoVal_dbr_MID = new ushort[10]; // useless (0 since no dbr in amp)
        System.UInt16[] demoVal_dbr_DRIVER = new ushort[] { 50, 30, 10, 0, 0, 0, 0, 0, 0, 0 };
        #endregion

        #region power demo values
        /// <summary>
        /// Some entries are products such as 209 * 3 = 627 and 157 * 4 = 628; consecutive pairs
        /// repeat, so each power value is held for two demo steps.
        /// </summary>
        System.UInt16[] demoVal_power_WOOFER = new ushort[] { 120, 120, 209 * 3, 209 * 3, 120 * 4, 120 * 4, 157 * 4, 157 * 4, 350, 350 };
        System.UInt16[] demoVal_power_MID = new ushort[] { 115, 150, 150, 127, 127, 90, 90, 282, 282, 115 };
        System.UInt16[] demoVal_power_DRIVER = new ushort[] { 312, 312, 212, 212, 127, 127, 165, 165, 196, 196 };
        #endregion

        #region status demo values
        /// <summary>
        /// Values 1 and 4 appear; through the LED brush rules, 1 gives black and 4 gives red.
        /// </summary>
        System.Byte[] demoVal_SUB1_STATUS = new byte[] { 1, 1, 4, 1, 1, 1, 1, 4, 1, 1 };
        System.Byte[] demoVal_SUB2_STATUS = new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        System.Byte[] demoVal_XOVER_STATUS = new byte[] { 4, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        #endregion

        #region temperature demo values
        /// <summary>
        /// DemoStep subtracts 40 before showing these, so 91 is shown as 51.
        /// </summary>
        short demoVal_PSU_Temp = 91;
        short demoVal_SUB1_Temp = 115;
        short demoVal_SUB2_Temp = 107;
        short demoVal_XOVER_Temp = 100;
        #endregion

        #region Constructors
        public DVAS2585ViewModel() : base() { }

        /// <summary>
        /// Wiring happens before init() runs, so later RMS and DBR values go through the smoothing
        /// functions and the view hears about channel changes.
        /// </summary>
        public DVAS2585ViewModel(DVAS2585Model mdl) : base(mdl) 
        {
			// assigns the appropriate dealegate
            XoverOut.MyRmsDelegate = XoverOutRMSAssign;
            XoverOut.MyDbrDelegate = XoverOutDBRAssign;

			Subwoofer1.MyRmsDelegate = Subwoofer1RMSAssign;
            Subwoofer1.MyDbrDelegate = Subwoofer1DBRAssign;

			Subwoofer2.MyRmsDelegate = Subwoofer2RMSAssign;
            Subwoofer2.MyDbrDelegate = Subwoofer2DBRAssign;

			Signal.MyRmsDelegate = SignalRMSAssign;
            Signal.MyDbrDelegate = SignalDBRAssign;

			Subwoofer1.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Subwoofer1_PropertyChanged);
            XoverOut.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(XoverOut_PropertyChanged);
            Subwoofer2.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Subwoofer2_PropertyChanged);
			
			// detailMode is set to the base class's ALL value for this device.
			detailMode = NorroVia.ViewModels.SynopticObjectViewModel.EDetailMode.ALL;

            // Set one second before construction.
            ignorePresetCardioidTime = System.DateTime.Now.Subtract(new System.TimeSpan(0, 0, 1));

            // Setting each step time to now means the first limited step of each meter can happen
            // as soon as the clock moves past construction.
            XoverRmsSmoothTime = System.DateTime.Now;
            SignalRmsSmoothTime = System.DateTime.Now;
            Subwoofer1RmsSmoothTime = System.DateTime.Now;
            Subwoofer2RmsSmoothTime = System.DateTime.Now;
            SignalDbrSmoothTime = System.DateTime.Now;
            XoverDbrSmoothTime = System.DateTime.Now;
            Subwoofer1DbrSmoothTime = System.DateTime.Now;
            Subwoofer2DbrSmoothTime = System.DateTime.Now;

			// Runs last, after every delegate, handler and timestamp is in place.
			init();
        }
        #endregion

        /// <summary>
        /// Turns a channel's property names into this view model's bound names; a Mute change
        /// refreshes both the mute flag and the amplifier status brush.
        /// </summary>
        void Subwoofer1_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Status") OnPropertyChanged("SUB1LedBrush");
            if (e.PropertyName == "Mute") OnPropertyChanged("Subwoofer1Mute");
			if (e.PropertyName == "Mute") OnPropertyChanged("AmpStatusWFBrush");
			if (e.PropertyName == "RMS") OnPropertyChanged("Subwoofer1RMS");
			if (e.PropertyName == "DBR") OnPropertyChanged("Subwoofer1DBR");
		}

		/// <summary>
		/// property changed on subwoofer 2.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Subwoofer2_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
			if (e.PropertyName == "Status") OnPropertyChanged("SUB2LedBrush");
			if (e.PropertyName == "Mute") OnPropertyChanged("SubwoofersMute");
			if (e.PropertyName == "Mute") OnPropertyChanged("AmpStatusSUB2Brush");
			if (e.PropertyName == "RMS") OnPropertyChanged("Subwoofer2RMS");
			if (e.PropertyName == "DBR") OnPropertyChanged("Subwoofer2DBR");
		}

		/// <summary>
		/// property changed on crossover output.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void XoverOut_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
			if (e.PropertyName == "Status") OnPropertyChanged("XOVERLedBrush");
			if (e.PropertyName == "Mute") OnPropertyChanged("XoverOutMute");
			if (e.PropertyName == "Mute") OnPropertyChanged("AmpStatusTWBrush");
			if (e.PropertyName == "RMS") OnPropertyChanged("XoverOutRMS");
			if (e.PropertyName == "DBR") OnPropertyChanged("XoverOutDBR");
		}

        #region rms and dbr mappings
        /// <summary>
        /// Offsets the level downward from the channel's Zero by a tenth of RMS; for example, with
        /// Zero 200 and RMS 300 the result is 200 - 30 = 170. The double result is truncated toward
        /// zero by the short cast.
        /// </summary>
        public short SignalRMS
        {
            get { return (short)(Signal.Zero - Signal.RMS * 0.1); }
        }

        /// <summary>
        /// Returns raw RMS, unlike SignalRMS and XoverOutRMS, which are offset from Zero.
        /// </summary>
        public UInt16 Subwoofer1RMS
        {
            get { return (Subwoofer1.RMS); }
        }

        public System.Int16 XoverOutRMS
        {
            get { return (short)(XoverOut.Zero - XoverOut.RMS * 0.1); }
        }

        public UInt16 Subwoofer1DBR
        {
            get { return (Subwoofer1.DBR); }
        }

        public UInt16 XoverOutDBR
        {
            get { return XoverOut.DBR; }
        }
		#endregion

		#region status led brush
		/// <summary>
		/// Status 0 or 1 gives black, 2 gives green, and any higher value gives red. The same
		/// thresholds are used for all three LED brushes.
		/// </summary>
		public System.Windows.Media.Brush XOVERLedBrush
        {
            get
            {
                if (XoverOut.Status < 2) return DBSynopticObjectViewModel.blackBrush;
                else if (XoverOut.Status == 2) return DBSynopticObjectViewModel.greenBrush;
                else return DBSynopticObjectViewModel.redBrush;
            }
        }
        public Brush SUB2LedBrush
        {
            get
            {
                if (Subwoofer2.Status < 2) return DBSynopticObjectViewModel.blackBrush;
                else if (Subwoofer2.Status == 2) return DBSynopticObjectViewModel.greenBrush;
                else return DBSynopticObjectViewModel.redBrush;
            }
        }
        public Brush SUB1LedBrush
        {
            get
            {
                if (Subwoofer1.Status < 2) return DBSynopticObjectViewModel.blackBrush;
                else if (Subwoofer1.Status == 2) return DBSynopticObjectViewModel.greenBrush;
                else return DBSynopticObjectViewModel.redBrush;
            }
        }
        #endregion

        bool bypass;
        public Boolean Bypass
        {
            get { return bypass; }
        }

        #region PresetCardioid Property
        /// <summary>
        /// The getter and setter cast mdl to DVAS2585Model, so mdl must be of that type. The setter
        /// raises only the three derived status names, and only when the byte actually changes.
        /// </summary>
        public byte PresetCardioid
        {
            get
            {
                return (mdl as DVAS2585Model).PresetCardioid;
            }
            set
            {
                if (PresetCardioid != value)
                {
                    (mdl as DVAS2585Model).PresetCardioid = value;
                    OnPropertyChanged("CardioidStatus");
                    OnPropertyChanged("SuperCardioidStatus");
                    OnPropertyChanged("HyperCardioidStatus");
                }
            }
        }

        System.DateTime ignorePresetCardioidTime;
        /// <summary>
        /// A setter acts only when the requested bool differs from the current one. In online mode
        /// it queues the command and leaves PresetCardioid untouched; the flag then changes only
        /// when setPresetCardioid delivers the device's value.
        /// </summary>
        public bool SuperCardioidStatus
        {
            get { return (PresetCardioid == SUPER_CARDIOID_STATUS); }
            set
            {
                if (SuperCardioidStatus != value)
                {
                    if (IsOnlineMode) SetCardioidPreset(SUPER_CARDIOID_STATUS, "set super cardioid preset");
                    else PresetCardioid = SUPER_CARDIOID_STATUS;
                }
            }
        }

        public bool CardioidStatus
        {
            get { return (PresetCardioid == CARDIOID_STATUS); }
            set
            {
                if (CardioidStatus != value)
                {
                    if (IsOnlineMode) SetCardioidPreset(CARDIOID_STATUS, "set cardioid preset");
                    else PresetCardioid = CARDIOID_STATUS;
                }
            }
        }

        public bool HyperCardioidStatus
        {
            get { return (PresetCardioid == HYPER_CARDIOID_STATUS); }
            set
            {
                if (HyperCardioidStatus != value)
                {
                    if (IsOnlineMode) SetCardioidPreset(HYPER_CARDIOID_STATUS, "set hyper cardioid preset");
                    else PresetCardioid = HYPER_CARDIOID_STATUS;
                }
            }
        }

        /// <summary>
        /// Builds one command addressed by the model's slave line and ID; its payload is the byte 4
        /// followed by the preset. The command is appended to the controller's queue instead of
        /// being sent here, and the description may be null.
        /// </summary>
        void SetCardioidPreset(byte preset, string description = null)
        {
            CommandModel c = new CommandModel();
            c.Embed(mdl.SlaveLine, mdl.SlaveID, 2, 39, new byte[] {4, preset}, 20, 0, 3, 1600, true, description, null, mdl.Identity.Description);
            GetController().CommandQueue.Enqueue(c, false, false);
        }
        #endregion

		#region demo mode method
		/// <summary>
		/// perform demo.
		/// </summary>
		public override void DemoStep()
		{
			// The field is set directly, so PsuOn is raised by hand on the next line.
			psuOn = true;
			OnPropertyChanged("PsuOn");
			PsuTemperature = (short)(demoVal_PSU_Temp - 40);
			SUB1Temperature = (short)(demoVal_SUB1_Temp - 40);
			SUB2Temperature = (short)(demoVal_SUB2_Temp - 40);
			XOVERTemperature = (short)(demoVal_XOVER_Temp - 40);

			// Each step reads the same demoIndex across every table, so all channels move together
			// row by row.
			Signal.RMS = demoVal_rms_INPUT[demoIndex];
			XoverOut.RMS = demoVal_rms_DRIVER[demoIndex];
			Subwoofer2.RMS = demoVal_rms_MID[demoIndex];
			Subwoofer1.RMS = demoVal_rms_WOOFER[demoIndex];

			Subwoofer1.DBR = demoVal_dbr_WOOFER[demoIndex];
			XoverOut.DBR = demoVal_dbr_DRIVER[demoIndex];
			Subwoofer2.DBR = demoVal_dbr_MID[demoIndex];

			Subwoofer1.Status = demoVal_SUB1_STATUS[demoIndex];
			XoverOut.Status = demoVal_XOVER_STATUS[demoIndex];
			Subwoofer2.Status = demoVal_SUB2_STATUS[demoIndex];

			XOVERPower = demoVal_power_DRIVER[demoIndex];
			SUB1Power = demoVal_power_WOOFER[demoIndex];
			SUB2Power = demoVal_power_MID[demoIndex];
			// The wrap uses the length of the input RMS table, ten, which every other table
			// shares.
			demoIndex++;
			if (demoIndex == demoVal_rms_INPUT.Length)
				demoIndex = 0;
		}
		#endregion

        // XOVER drive
        UInt16 XoverRmsSmooth = 0;
        /// <summary>
        /// Each channel keeps its last shown RMS and DBR and the earliest time its next limited
        /// step may happen; the four channels repeat the same pattern.
        /// </summary>
        UInt16 XoverDbrSmooth = 0;
        System.DateTime XoverRmsSmoothTime;
        System.DateTime XoverDbrSmoothTime;

        /// <summary>
        /// rms assignment on output crossover with smoothening.
        /// </summary>
        /// <param name="rms"></param>
        /// <returns></returns>
        UInt16 XoverOutRMSAssign(UInt16 rms)
        {
            System.DateTime now = System.DateTime.Now;
            // A value no more than 20 above the shown level is taken at once, so falls and small
            // rises are immediate. The int arithmetic in smooth + 20 cannot overflow the ushort.
            if (rms <= XoverRmsSmooth + 20) XoverRmsSmooth = rms;
            else if (now > XoverRmsSmoothTime)
            {
                // A larger rise climbs 20 per step, with at most one step per 20 ms. For example,
                // at 100 with input 300, the level goes 120, 140 and so on, and calls between
                // steps return the held value. The guard keeps the sum below 65535.
                if (XoverRmsSmooth < 65535 - 20) XoverRmsSmooth += 20;
                XoverRmsSmoothTime = System.DateTime.Now.AddMilliseconds(20);
            }

            return XoverRmsSmooth;
        }

        /// <summary>
        /// DBR assign to output crossover with smoothening.
        /// </summary>
        /// <param name="dbr"></param>
        /// <returns></returns>
        UInt16 XoverOutDBRAssign(UInt16 dbr)
        {
            System.DateTime now = System.DateTime.Now;
            // DBR works the other way from RMS: rises and drops of up to 5 are taken at once.
            // Smooth - 5 is computed as an int, so when the held level is 5 or less, any input
            // passes this test.
            if (dbr >= XoverDbrSmooth - 5) XoverDbrSmooth = dbr;
            else if (now > XoverDbrSmoothTime)
            {
                // A larger drop falls 5 per 20 ms; for example, from 60 with input 0 the level
                // goes 55, then 50, and so on.
                if (XoverDbrSmooth > 5) XoverDbrSmooth -= 5;
                else XoverDbrSmooth = 0;
                XoverDbrSmoothTime = System.DateTime.Now.AddMilliseconds(20);
            }

            return XoverDbrSmooth;
        }

		// Sub1
        UInt16 Subwoofer1RmsSmooth = 0;
        UInt16 Subwoofer1DbrSmooth = 0;
        System.DateTime Subwoofer1RmsSmoothTime;
        System.DateTime Subwoofer1DbrSmoothTime;

        /// <summary>
        /// rms assignment on subwoofer 1 with smoothening.
        /// </summary>
        /// <param name="rms"></param>
        /// <returns></returns>
        UInt16 Subwoofer1RMSAssign(UInt16 rms)
        {
            // Same rise limiting as XoverOutRMSAssign: at most 20 upward per 20 ms, and immediate
            // for anything else.
            System.DateTime now = System.DateTime.Now;
            if (rms <= Subwoofer1RmsSmooth + 20) Subwoofer1RmsSmooth = rms;
            else if (now > Subwoofer1RmsSmoothTime)
            {
                if (Subwoofer1RmsSmooth < 65535 - 20) Subwoofer1RmsSmooth += 20;
                Subwoofer1RmsSmoothTime = System.DateTime.Now.AddMilliseconds(20);
            }

            return Subwoofer1RmsSmooth;
        }

        /// <summary>
        /// DBR assign to subwoofer 1 with smoothening.
        /// </summary>
        /// <param name="dbr"></param>
        /// <returns></returns>
        UInt16 Subwoofer1DBRAssign(UInt16 dbr)
        {
            // Same fall limiting as XoverOutDBRAssign: at most 5 downward per 20 ms, and immediate
            // for anything else.
            System.DateTime now = System.DateTime.Now;
            if (dbr >= Subwoofer1DbrSmooth - 5) Subwoofer1DbrSmooth = dbr;
            else if (now > Subwoofer1DbrSmoothTime)
            {
                if (Subwoofer1DbrSmooth > 5) Subwoofer1DbrSmooth -= 5;
                else Subwoofer1DbrSmooth = 0;
                Subwoofer1DbrSmoothTime = System.DateTime.Now.AddMilliseconds(20);
            }

            return Subwoofer1DbrSmooth;
        }

		// Sub2
        UInt16 Subwoofer2RmsSmooth = 0;
        UInt16 Subwoofer2DbrSmooth = 0;
        System.DateTime Subwoofer2RmsSmoothTime;
        System.DateTime Subwoofer2DbrSmoothTime;

        /// <summary>
        /// rms assignment on subwoofer 2 with smoothening.
        /// </summary>
        /// <param name="rms"></param>
        /// <returns></returns>
        UInt16 Subwoofer2RMSAssign(UInt16 rms)
        {
            // Identical rise limiting, using Subwoofer2's own held level and timestamp.
            System.DateTime now = System.DateTime.Now;
            if (rms <= Subwoofer2RmsSmooth + 20) Subwoofer2RmsSmooth = rms;
            else if (now > Subwoofer2RmsSmoothTime)
            {
                if (Subwoofer2RmsSmooth < 65535 - 20) Subwoofer2RmsSmooth += 20;
                Subwoofer2RmsSmoothTime = System.DateTime.Now.AddMilliseconds(20);
            }

            return Subwoofer2RmsSmooth;
        }

        /// <summary>
        /// DBR assign to subwoofer 2 with smoothening.
        /// </summary>
        /// <param name="dbr"></param>
        /// <returns></returns>
        UInt16 Subwoofer2DBRAssign(UInt16 dbr)
        {
            // Identical fall limiting, using Subwoofer2's own held level and timestamp.
            System.DateTime now = System.DateTime.Now;
            if (dbr >= Subwoofer2DbrSmooth - 5) Subwoofer2DbrSmooth = dbr;
            else if (now > Subwoofer2DbrSmoothTime)
            {
                if (Subwoofer2DbrSmooth > 5) Subwoofer2DbrSmooth -= 5;
                else Subwoofer2DbrSmooth = 0;
                Subwoofer2DbrSmoothTime = System.DateTime.Now.AddMilliseconds(20);
            }

            return Subwoofer2DbrSmooth;
        }

		// Signal
        UInt16 SignalRmsSmooth = 0;
        UInt16 SignalDbrSmooth = 0;
        System.DateTime SignalRmsSmoothTime;
        System.DateTime SignalDbrSmoothTime;

        /// <summary>
        /// rms assignment on signal input with smoothening.
        /// </summary>
        /// <param name="rms"></param>
        /// <returns></returns>
        UInt16 SignalRMSAssign(UInt16 rms)
        {
            // Identical rise limiting for the input signal meter.
            System.DateTime now = System.DateTime.Now;
            if (rms <= SignalRmsSmooth + 20) SignalRmsSmooth = rms;
            else if (now > SignalRmsSmoothTime)
            {
                if (SignalRmsSmooth < 65535 - 20) SignalRmsSmooth += 20;
                SignalRmsSmoothTime = System.DateTime.Now.AddMilliseconds(20);
            }

            return SignalRmsSmooth;
        }

        /// <summary>
		/// DBR assign to input signal with smoothening.
		/// </summary>
		/// <param name="dbr"></param>
		/// <returns></returns>
		UInt16 SignalDBRAssign(UInt16 dbr)
        {
            System.DateTime now = System.DateTime.Now;

            // Identical fall limiting for the input signal DBR, with a held level that starts at
            // 0.
            if (dbr >= SignalDbrSmooth - 5) SignalDbrSmooth = dbr;
            else if (now > SignalDbrSmoothTime)
            {
                if (SignalDbrSmooth > 5) SignalDbrSmooth -= 5;
                else SignalDbrSmooth = 0;
                SignalDbrSmoothTime = System.DateTime.Now.AddMilliseconds(20);
            }

            return SignalDbrSmooth;
        }

        /// <summary>
        /// Starts at 0 and cycles 0 to 9 through DemoStep.
        /// </summary>
        private int demoIndex;

        /// <summary>
        /// The cardioid preset read from the amplifier status frame.
        /// </summary>
        protected override void setPresetCardioid(byte preset)
        {
            // Goes through the property setter, so the three status bools are re-raised whenever
            // the device reports a different preset.
            PresetCardioid = preset;
        }

		public override void CopyFrom(NorroVia.Models.SynopticObjectModel _src)
		{
			// The base copy runs first; the preset is copied only when the source is the same
			// device model, and otherwise only base state changes.
			base.CopyFrom(_src);

			if (_src is DVAS2585Model src)
			{
				// The setter raises the status notifications here, but no command is queued.
				PresetCardioid = src.PresetCardioid;
			}
		}

		public override void MatchWrite(NorroVia.Models.SynopticObjectModel _src)
		{
			// Base state is matched before the preset is compared.
			base.MatchWrite(_src);

			{
				// When the values differ, this object's own preset is queued to the device, not the
				// source's. A preset outside 0-2 is still sent, with no description.
				if (_src is DVAS2585Model src)
				{
					// Preset Cardioid
					if (PresetCardioid != src.PresetCardioid)
					{
						string desc = null;
						switch (PresetCardioid)
						{
							case SUPER_CARDIOID_STATUS: desc = "set super cardioid preset"; break;
							case CARDIOID_STATUS: desc = "set cardioid preset"; break;
							case HYPER_CARDIOID_STATUS: desc = "set hyper cardioid preset"; break;
						}
						// Sent only on a mismatch, so matching an identical source queues nothing.
						SetCardioidPreset(PresetCardioid, desc);
					}
				}
			}
		}

		/// <summary>
		/// The three status bools are raised explicitly because the base call cannot know these
		/// names.
		/// </summary>
		public override void FireAllProperties()
		{
			base.FireAllProperties();
			OnPropertyChanged("CardioidStatus");
			OnPropertyChanged("SuperCardioidStatus");
			OnPropertyChanged("HyperCardioidStatus");
		}
	}
}
