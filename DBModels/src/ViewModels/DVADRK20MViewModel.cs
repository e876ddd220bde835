/*
 * View model for a motorized loudspeaker unit. It decodes status packets into engine state, fault
 * bits, angle and firmware number, shows blinking up and down labels while the engine moves, and
 * exposes power, temperature and smoothed signal values. SetStatus reads a kind byte, then status0
 * and, for one kind, status1 read onward through one shared index. Changing EngineStatus starts
 * the one blink timer that matches the direction, and its ticks flip the label opacity held on the
 * model. A shape demo reads shapes.txt once at construction and, while StartStopDemo is on, sends
 * one go-to move per tick whenever the engine is halted, with a pause after each pass through the
 * list.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;
using NorroVia.ViewModels;

using DBModels.Models;


namespace DBModels.ViewModels
{
    /// <summary>
    /// Most display state lives on the DVADRK20MModel given to the constructor and is reached
    /// through Mdl; power, PSU temperature, smoothing values and the demo and timer state are
    /// fields of this class.
    /// </summary>
    internal class DVADRK20MViewModel : DBMSynopticObjectViewModel
    {
        #region Dati membro

        // COSTANTI
        const double _MIN_OPACITY = 0.25;
        /// <summary>
        /// The blink flips exactly between these two opacities; the tick handlers compare with ==,
        /// so any other opacity goes to the minimum on the next tick.
        /// </summary>
        const double _MAX_OPACITY = 1.0;
        /// <summary>
        /// Half-second blink step, so a full dim-bright cycle takes one second.
        /// </summary>
        const int _MILLISECONDS_TIMER = 500;

        // ENGINE STATUS
        private const byte _ENGINE_STATUS_HALT = 0x00;
        /// <summary>
        /// These codes match the three-bit field that status0 takes from bits 1 to 3 of the first
        /// byte, so decoded values run from 0 to 7. Codes 5 and 6 have no name here and leave both
        /// labels hidden in the EngineStatus setter.
        /// </summary>
        private const byte _ENGINE_STATUS_UP = 0x01;
        private const byte _ENGINE_STATUS_DOWN = 0x02;
        private const byte _ENGINE_STATUS_GOTO_UP = 0x03;
        private const byte _ENGINE_STATUS_GOTO_DOWN = 0x04;
        private const byte _ENGINE_STATUS_EMERGENCY = 0x07;

         // TIMER
        private DispatcherTimer movingUpTimer = new DispatcherTimer();
        /// <summary>
        /// At most one of these runs at a time, because the EngineStatus setter stops both before
        /// it starts either one.
        /// </summary>
        private DispatcherTimer movingDownTimer = new DispatcherTimer();

        // DEMO
        private DispatcherTimer demoTimer = new DispatcherTimer();
        /// <summary>
        /// While this is enabled, demoTimer ticks do nothing. Its own tick stops it, so it acts as
        /// a single pause between passes through the shape list.
        /// </summary>
        private DispatcherTimer interDemosTimer = new DispatcherTimer();
        /// <summary>
        /// Row read by DemoStep in the ten-entry demo tables; it wraps back to 0 after the last
        /// row.
        /// </summary>
        private int demoIndex;
        /// <summary>
        /// Every table has ten entries, which matches the wrap DemoStep does on the length of
        /// demoVal_rms_INPUT.
        /// </summary>
        private ushort[] demoVal_rms_INPUT = new ushort[10] { 180, 100, 0, 80, 110, 50, 90, 0, 110, 120 };
        private ushort[] demoVal_rms_WOOFER = new ushort[10] { 180, 220, 0, 110, 140, 170, 320, 0, 110, 130 };	//volt * 20
        private ushort[] demoVal_rms_MID = new ushort[10] { 300, 100, 8, 100, 110, 120, 90, 10, 160, 370 };		//volt * 20
        private ushort[] demoVal_rms_DRIVER = new ushort[10] { 000, 100, 240, 80, 120, 50, 160, 40, 110, 120 };	//volt * 20
        private ushort[] demoVal_dbr_WOOFER = new ushort[10] { 000, 000, 60, 40, 10, 000, 000, 70, 40, 10 };
        private ushort[] demoVal_dbr_MID = new ushort[10];
        private ushort[] demoVal_dbr_DRIVER = new ushort[10] { 50, 30, 10, 000, 000, 000, 000, 000, 000, 000 };
        private ushort[] demoVal_power_WOOFER = new ushort[10] { 120, 120, 627, 627, 480, 480, 628, 628, 350, 350 };
        private ushort[] demoVal_power_MID = new ushort[10] { 115, 150, 150, 127, 127, 090, 090, 282, 282, 115 };
        private ushort[] demoVal_power_DRIVER = new ushort[10] { 312, 312, 212, 212, 127, 127, 165, 165, 196, 196 };
        /// <summary>
        /// Per-row engine status codes, written with the constants above.
        /// </summary>
        private byte[] demoVal_LF_STATUS = new byte[10] { _ENGINE_STATUS_UP, _ENGINE_STATUS_UP, _ENGINE_STATUS_GOTO_DOWN, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP, _ENGINE_STATUS_GOTO_DOWN, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP };
        private byte[] demoVal_MF_STATUS = new byte[10] { _ENGINE_STATUS_UP, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP };
        private byte[] demoVal_HF_STATUS = new byte[10] { _ENGINE_STATUS_GOTO_DOWN, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP, _ENGINE_STATUS_UP };
        /// <summary>
        /// Temperatures are kept with a +40 offset that DemoStep removes, so 91 shows as 51.
        /// </summary>
        private short demoVal_PSU_Temp = 91;
        private short demoVal_LF_Temp = 115;
        private short demoVal_MF_Temp = 107;
        private short demoVal_HF_Temp = 100;

        // SHAPES
        private double[][] _shapes;
        /// <summary>
        /// Next row of _shapes to perform. It returns to 0 when the list runs out or the demo is
        /// switched off.
        /// </summary>
        private int shapesIndex;

        #endregion


        #region Proprietà

        public override bool SummaryMeterVisible
        {
            get { return false; }
        }
        public override bool SummarySyncButtonVisible
        {
            get { return false; }
        }

        /// <summary>
        /// These overrides give the base class this device's engine codes to compare against.
        /// </summary>
        public override byte GoToUpEngineStatus { get { return _ENGINE_STATUS_GOTO_UP; } }
        public override byte GoToDownEngineStatus { get { return _ENGINE_STATUS_GOTO_DOWN; } }
        public override byte HaltEngineStatus { get { return _ENGINE_STATUS_HALT; } }
        public override byte DownEngineStatus { get { return _ENGINE_STATUS_DOWN; } }
        public override byte UpEngineStatus { get { return _ENGINE_STATUS_UP; } }
        public override byte EmergencyEngineStatus { get { return _ENGINE_STATUS_EMERGENCY; } }

        public string InterDemosTime { get; set; }
        public string DemoTime { get; set; }
        private bool startStopDemo;
        /// <summary>
        /// Acts only on a real change and raises no change notification. Because switching off
        /// resets shapesIndex, each start begins again from the first shape.
        /// </summary>
        public bool StartStopDemo
        {
            get { return startStopDemo; }
            set
            {
                if (StartStopDemo != value)
                {
                    startStopDemo = value;

                    if (startStopDemo == true)
                    {
                        // Minutes become milliseconds here; the result is cast to int, so any
                        // fraction of a millisecond is dropped.
                        interDemosTimer.Interval = new TimeSpan(0, 0, 0, 0, (int)(Convert.ToDouble(InterDemosTime) * 1000 * 60));
                        demoTimer.Interval = new TimeSpan(0, 0, 0, 0, (int)(Convert.ToDouble(DemoTime) * 1000));

                        // Any pause left from a previous run is cancelled, so after one DemoTime
                        // interval the first tick can send a move if the engine is halted.
                        interDemosTimer.Stop();
                        demoTimer.Start();
                    }
                    else
                    {
                        demoTimer.Stop();
                        interDemosTimer.Stop();

                        // Resetting here makes the next start begin from the first shape.
                        shapesIndex = 0;
                    }
                }
            }
        }

        // ALIAS
        public short SignalRMS { 
            get
            {
                // Subtracts a tenth of Signal.RMS from Signal.Zero, then casts to short, which
                // drops any fraction. For example, Zero 200 and RMS 185 give 181.5, which becomes
                // 181.
                return (short)(Signal.Zero - Signal.RMS * 0.1);
                
            }
        }
        /// <summary>
        /// Inside this class the power values are written only by DemoStep; each setter notifies
        /// only when the value changes.
        /// </summary>
        private ushort lfPower;
        public ushort LFPower
        {
            get { return lfPower; }
            set
            {
                if (lfPower != value)
                {
                    lfPower = value;
                    OnPropertyChanged("LFPower");
                }
            }
        }

        private ushort mfPower;
        public ushort MFPower
        {
            get { return mfPower; }
            set
            {
                if (mfPower != value)
                {
                    mfPower = value;
                    OnPropertyChanged("MFPower");
                }
            }
        }

        private ushort hfPower;
        public ushort HFPower
        {
            get { return hfPower; }
            set
            {
                if (hfPower != value)
                {
                    hfPower = value;
                    OnPropertyChanged("HFPower");
                }
            }
        }
        /// <summary>
        /// LF, MF and HF temperatures are stored on the model, while the PSU temperature is a field
        /// of this class.
        /// </summary>
        public short LFTemperature
        {
            get { return Mdl.LFTemperature; }
            set
            {
                if (value != Mdl.LFTemperature)
                {
                    Mdl.LFTemperature = value;
                    OnPropertyChanged("LFTemperature");
                }
            }
        }
        public short MFTemperature
        {
            get { return Mdl.MFTemperature; }
            set
            {
                if (value != Mdl.MFTemperature)
                {
                    Mdl.MFTemperature = value;
                    OnPropertyChanged("MFTemperature");
                }
            }
        }
        public short HFTemperature
        {
            get { return Mdl.HFTemperature; }
            set
            {
                if (value != Mdl.HFTemperature)
                {
                    Mdl.HFTemperature = value;
                    OnPropertyChanged("HFTemperature");
                }
            }
        }

        private short psuTemperature;
        public short PsuTemperature
        {
            get { return psuTemperature; }
            set
            {
                if (value != psuTemperature)
                {
                    psuTemperature = value;
                    OnPropertyChanged("PsuTemperature");
                }
            }
        }

        private bool bypass;
        public bool Bypass
        {
            get { return bypass; }
        }

        /// <summary>
        /// Casts synopticObject on every access; the cast throws InvalidCastException if it holds
        /// any other type.
        /// </summary>
        private DVADRK20MModel Mdl { get { return (DVADRK20MModel)synopticObject; } }
        /// <summary>
        /// The setter acts only on a change. It stops both blink timers and hides both labels, then
        /// brings back only the side that matches the new code. For example, going from UP to
        /// GOTO_DOWN stops the up blink and shows the down label. HALT, EMERGENCY and unnamed codes
        /// leave both labels hidden. Opacity is not reset, so a label restarts its blink from
        /// whatever opacity it last had.
        /// </summary>
        public override byte EngineStatus
        {
            get
            {
                return Mdl.EngineStatus;
            }
            set
            {
                if (value != Mdl.EngineStatus)
                {
                    Mdl.EngineStatus = value;

                    // Bindings on these names are told to read them again after every status
                    // change.
                    OnPropertyChanged("EngineUp");
                    OnPropertyChanged("EngineDown");
                    OnPropertyChanged("EngineGoTo");
                    OnPropertyChanged("EngineEmergency");

                    movingUpTimer.Stop();
                    movingDownTimer.Stop();

                    LblUpVisibility = Visibility.Hidden;
                    LblDownVisibility = Visibility.Hidden;

                    switch (value)
                    {
                        case _ENGINE_STATUS_UP:
                        case _ENGINE_STATUS_GOTO_UP:
                            movingUpTimer.Start();
                            LblUpVisibility = Visibility.Visible;
                            break;
                        case _ENGINE_STATUS_DOWN:
                        case _ENGINE_STATUS_GOTO_DOWN:
                            movingDownTimer.Start();
                            LblDownVisibility = Visibility.Visible;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Declared nullable, but this getter only ever returns true or false: true just for the
        /// two go-to codes.
        /// </summary>
        public override bool? EngineStatusGoTo
        {
            get
            {
                return EngineStatus == _ENGINE_STATUS_GOTO_UP || EngineStatus == _ENGINE_STATUS_GOTO_DOWN;
            }
        }
        /// <summary>
        /// Any descriptor other than no-error hides both labels, but the blink timers keep running.
        /// The next EngineStatus change shows a label again.
        /// </summary>
        public override byte EngineFaultDescriptor
        {
            get
            {
                return Mdl.EngineFaultDescriptor;
            }
            set
            {
                if (value != Mdl.EngineFaultDescriptor)
                {
                    Mdl.EngineFaultDescriptor = value;

                    OnPropertyChanged("EngineWarning_LimitSwitchUp");
                    OnPropertyChanged("EngineWarning_LimitSwitchDown");
                    OnPropertyChanged("EngineWarning_Locked");
                    OnPropertyChanged("EngineError");

                    if (value != ENGINE_FAULT_DESCRIPTOR_NO_ERROR)
                    {
                        LblUpVisibility = Visibility.Hidden;
                        LblDownVisibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// The base class handles the emergency first, then both labels are hidden; the blink
        /// timers are not stopped here.
        /// </summary>
        public override void ManageEngineEmergency()
        {
            base.ManageEngineEmergency();

            LblUpVisibility = Visibility.Hidden;
            LblDownVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Label state is kept on the model. Setters notify only on a real change, and since each
        /// blink tick moves opacity to the other value, every tick raises a notification.
        /// </summary>
        public double LblUpOpacity
        {
            get { return Mdl.LblUpOpacity; }
            set
            {
                if (value != Mdl.LblUpOpacity)
                {
                    Mdl.LblUpOpacity = value;
                    OnPropertyChanged("LblUpOpacity");
                }
            }
        }

        public Visibility LblUpVisibility
        {
            get { return Mdl.LblUpVisibility; }
            set
            {
                if (value != Mdl.LblUpVisibility)
                {
                    Mdl.LblUpVisibility = value;
                    OnPropertyChanged("LblUpVisibility");
                }
            }
        }

        public double LblDownOpacity
        {
            get { return Mdl.LblDownOpacity; }
            set
            {
                if (value != Mdl.LblDownOpacity)
                {
                    Mdl.LblDownOpacity = value;
                    OnPropertyChanged("LblDownOpacity");
                }
            }
        }

        public Visibility LblDownVisibility
        {
            get { return Mdl.LblDownVisibility; }
            set
            {
                if (value != Mdl.LblDownVisibility)
                {
                    Mdl.LblDownVisibility = value;
                    OnPropertyChanged("LblDownVisibility");
                }
            }
        }
        #endregion


        #region Costruttori

        /// <summary>
        /// Labels start hidden and dim, so nothing shows until EngineStatus first changes to a
        /// moving code.
        /// </summary>
        public DVADRK20MViewModel(DVADRK20MModel mdl)
            : base(mdl)
        {
            LblUpVisibility = Visibility.Hidden;
            LblDownVisibility = Visibility.Hidden;
            LblUpOpacity = _MIN_OPACITY;
            LblDownOpacity = _MIN_OPACITY;

            movingUpTimer.Tick += new EventHandler(movingUpTimer_Tick);
            movingUpTimer.Interval = new TimeSpan(0, 0, 0, 0, _MILLISECONDS_TIMER);

            movingDownTimer.Tick += new EventHandler(movingDownTimer_Tick);
            movingDownTimer.Interval = new TimeSpan(0, 0, 0, 0, _MILLISECONDS_TIMER);

            // Each brush is built only while it is still null, so a brush that already exists is
            // kept. The gradient is white at the centre, turning to full colour at half the
            // radius, with its origin set above the centre.
            if (greenBrush == null)
            {
                GradientStopCollection greenColl = new GradientStopCollection();
                greenBrush = new RadialGradientBrush(greenColl);
                greenColl.Add(new GradientStop(Colors.White, 0.0));
                greenColl.Add(new GradientStop(Colors.Lime, 0.5));
                greenBrush.GradientOrigin = new Point(0.5, 0.3);
                greenBrush.RadiusX = 0.7;
                greenBrush.RadiusY = 0.7;
            }
            if (redBrush == null)
            {
                GradientStopCollection redColl = new GradientStopCollection();
                redBrush = new RadialGradientBrush(redColl);
                redColl.Add(new GradientStop(Colors.White, 0.0));
                redColl.Add(new GradientStop(Colors.Red, 0.5));
                redBrush.GradientOrigin = new Point(0.5, 0.3);
                redBrush.RadiusX = 0.7;
                redBrush.RadiusY = 0.7;
            }
            // The black brush is taken only when the resource exists; the cast throws if the
            // resource has some other type.
            if (Application.Current.Resources.Contains("MainLedBlack"))
                blackBrush = (RadialGradientBrush)Application.Current.FindResource("MainLedBlack");

            // Subscription to signal events
            Signal.MyRmsDelegate = SignalRMSAssign;
            // Setting these replaces any delegate Signal held before.
            Signal.MyDbrDelegate = SignalDBRAssign;

            // Set Detail Mode
            detailMode = EDetailMode.Dimmer;

            ignorePresetTime = DateTime.Now;

            // Starting the smoothing times at construction lets the first rate-limited step happen
            // on the first call after construction.
            SignalRmsSmoothTime = DateTime.Now;
            WooferRmsSmoothTime = DateTime.Now;
            MidrangeRmsSmoothTime = DateTime.Now;
            DriverRmsSmoothTime = DateTime.Now;

            SignalDbrSmoothTime = DateTime.Now;
            WooferDbrSmoothTime = DateTime.Now;
            MidrangeDbrSmoothTime = DateTime.Now;
            DriverDbrSmoothTime = DateTime.Now;

            // Null when shapes.txt is missing, in which case the shape demo never moves the
            // engine.
            _shapes = readShapesFromFile();

            // DEMO TIMER
            demoTimer.Tick += new EventHandler(demoTimer_Tick);

            // Tick handlers are attached here, but the intervals are set only when StartStopDemo
            // turns on.
            interDemosTimer.Tick += new EventHandler(interDemosTimer_Tick);

            init();
        }

        public override void Offline()
        {
            // Offline repeats the same init() call that ends construction.
            init();
        }
        #endregion

        #region Metodi

        private double[][] readShapesFromFile()
        {
            string path = Assembly.GetExecutingAssembly().Location;
            string directoryName = Path.GetDirectoryName(path);
            string shapesFilePath = directoryName + Path.DirectorySeparatorChar + "shapes.txt";
            if (!File.Exists(shapesFilePath))
                return null;
            string[] lines = File.ReadAllLines(shapesFilePath);
            double[][] doubles = new double[lines.Length][];
            for (int index = 0; index < lines.Length; ++index)
            {
                string[] strings = lines[index].Split('-');
                double[] doubles1 = new double[strings.Length];
                for (int subindex = 0; subindex < strings.Length; ++subindex)
                {
                    doubles1[subindex] = Convert.ToDouble(strings[subindex]);
                }
                doubles[index] = doubles1;
            }
            return doubles;
        }

        /// <summary>
        /// Performing a shape is one go-to move of the engine to the shape's angle in degrees, its
        /// first number. The demo timer hands the next shape only once the engine is halted again,
        /// so one move is all that a shape can send, and no stop is needed before it.
        /// </summary>
        private void performShape(double[] shape)
        {
            GoToAngle = shape[0];
            manageEngineGoTo();
        }

        #endregion

        #region timer handlers

        /// <summary>
        /// Sends a move only when the engine is halted and no pause is running, so each shape waits
        /// for the previous move to end. With three shapes, halted ticks send shapes 0, 1 and 2.
        /// The next halted tick finds index 3, resets to 0 and starts the pause, and after the
        /// pause shape 0 is sent again. An empty list starts a pause on every eligible tick.
        /// </summary>
        private void demoTimer_Tick(object sender, EventArgs e)
        {
            if (EngineStatus != _ENGINE_STATUS_HALT ||
                                interDemosTimer.IsEnabled)
            {
                return;
            }
            if (_shapes == null)
                return;
            if (shapesIndex > _shapes.Count() - 1)
            {
                shapesIndex = 0;
                interDemosTimer.Start();
                return;
            }
            performShape(_shapes[shapesIndex]);
            ++shapesIndex;
        }

        /// <summary>
        /// Stopping here turns the pause into a single interval; after it, demoTimer ticks can act
        /// again.
        /// </summary>
        private void interDemosTimer_Tick(object sender, EventArgs e)
        {
            interDemosTimer.Stop();
        }
        #endregion

        #region eventi

        /// <summary>
        /// Converts a channel's change names into this view model's names. Status refreshes the LED
        /// brush, Mute refreshes the mute flag and the amplifier brush, and RMS and DBR refresh
        /// their matching values.
        /// </summary>
        private void Woofer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Status")
                OnPropertyChanged("LFLedBrush");

            if (e.PropertyName == "Mute")
            {
                OnPropertyChanged("WooferMute");
                OnPropertyChanged("AmpStatusWFBrush");
            }

            if (e.PropertyName == "RMS")
                OnPropertyChanged("WooferRMS");
            if (e.PropertyName == "DBR")
                OnPropertyChanged("WooferDBR");
        }

        private void Midrange_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Status")
                OnPropertyChanged("MFLedBrush");

            if (e.PropertyName == "Mute")
            {
                OnPropertyChanged("MidrangeMute");
                OnPropertyChanged("AmpStatusMFBrush");
            }

            if (e.PropertyName == "RMS")
                OnPropertyChanged("MidrangeRMS");
            if (e.PropertyName == "DBR")
                OnPropertyChanged("MidrangeDBR");
        }

        /// <summary>
        /// The driver channel reports under Tweeter names rather than Driver names.
        /// </summary>
        private void Driver_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Status")
                OnPropertyChanged("HFLedBrush");

            if (e.PropertyName == "Mute")
            {
                OnPropertyChanged("TweeterMute");
                OnPropertyChanged("AmpStatusTWBrush");
            }

            if (e.PropertyName == "RMS")
                OnPropertyChanged("TweeterRMS");
            if (e.PropertyName == "DBR")
                OnPropertyChanged("TweeterDBR");
        }

        #endregion

        #region Dummy data

        /// <summary>
        /// Each smoothed value is paired with a time field that holds the earliest moment its next
        /// limited step may happen.
        /// </summary>
        private ushort SignalRmsSmooth;
        private ushort WooferRmsSmooth;
        private ushort MidrangeRmsSmooth;
        private ushort DriverRmsSmooth;

        private ushort SignalDbrSmooth;
        private ushort WooferDbrSmooth;
        private ushort MidrangeDbrSmooth;
        private ushort DriverDbrSmooth;

        DateTime SignalRmsSmoothTime;
        DateTime WooferRmsSmoothTime;
        DateTime MidrangeRmsSmoothTime;
        DateTime DriverRmsSmoothTime;

        DateTime SignalDbrSmoothTime;
        DateTime WooferDbrSmoothTime;
        DateTime MidrangeDbrSmoothTime;
        DateTime DriverDbrSmoothTime;
        
       

        /// <summary>
        /// Rises of more than 20 above the smoothed value are limited to +20 per 20 ms; smaller
        /// rises and any fall are taken at once. For example, smooth 100 and input 200 step to 120,
        /// then to 140 after at least 20 ms, while an input of 110 sets the value to 110 straight
        /// away. The sum is computed as int, so it cannot wrap, and the guard stops stepping above
        /// 65515.
        /// </summary>
        private ushort SignalRMSAssign(ushort rms)
        {
            DateTime now = DateTime.Now;
            if (rms > (SignalRmsSmooth + 20))
            {
                if (now > SignalRmsSmoothTime)
                {
                    if (SignalRmsSmooth < 65535 - 20)
                    {
                        SignalRmsSmooth += 20;
                    }
                    SignalRmsSmoothTime = DateTime.Now.AddMilliseconds(20);
                }
            }
            else
            {
                SignalRmsSmooth = rms;
            }
            return SignalRmsSmooth;
        }

        /// <summary>
        /// Works as the mirror of RMS: falls of more than 5 are limited to -5 per 20 ms, with a
        /// floor of 0, while rises are taken at once. For example, smooth 60 and input 10 go 55,
        /// 50, and so on. When the smoothed value is below 5, the int difference is negative, so
        /// the input is copied directly.
        /// </summary>
        private ushort SignalDBRAssign(ushort dbr)
        {
            DateTime now = DateTime.Now;
            if (dbr < (SignalDbrSmooth - 5))
            {
                if (now > SignalDbrSmoothTime)
                {
                    if (SignalDbrSmooth > 5)
                    {
                        SignalDbrSmooth -= 5;
                    }
                    else
                    {
                        SignalDbrSmooth = 0;
                    }
                    SignalDbrSmoothTime = DateTime.Now.AddMilliseconds(20);
                }
            }
            else
            {
                SignalDbrSmooth = dbr;
            }
            return SignalDbrSmooth;
        }
		
		/// <summary>
		/// Applies the same rule as SignalRMSAssign, using the woofer's own value and time fields.
		/// </summary>
		private ushort WooferRMSAssign(ushort rms)
        {
            DateTime now = DateTime.Now;
            if (rms > (WooferRmsSmooth + 20))
            {
                if (now > WooferRmsSmoothTime)
                {
                    if (WooferRmsSmooth < 65535 - 20)
                    {
                        WooferRmsSmooth += 20;
                    }
                    WooferRmsSmoothTime = DateTime.Now.AddMilliseconds(20);
                }
            }
            else
            {
                WooferRmsSmooth = rms;
            }
            return WooferRmsSmooth;
        }

        /// <summary>
        /// Applies the same rule as SignalDBRAssign, using the woofer's own fields.
        /// </summary>
        private ushort WooferDBRAssign(ushort dbr)
        {
            DateTime now = DateTime.Now;
            if (dbr < (WooferDbrSmooth - 5))
            {
                if (now > WooferDbrSmoothTime)
                {
                    if (WooferDbrSmooth > 5)
                    {
                        WooferDbrSmooth -= 5;
                    }
                    else
                    {
                        WooferDbrSmooth = 0;
                    }
                    WooferDbrSmoothTime = DateTime.Now.AddMilliseconds(20);
                }
            }
            else
            {
                WooferDbrSmooth = dbr;
            }
            return WooferDbrSmooth;
        }
        
        /// <summary>
        /// Applies the same rule as SignalRMSAssign, using the midrange's own fields.
        /// </summary>
        private ushort MidrangeRMSAssign(ushort rms)
        {
            DateTime now = DateTime.Now;
            if (rms > (MidrangeRmsSmooth + 20))
            {
                if (now > MidrangeRmsSmoothTime)
                {
                    if (MidrangeRmsSmooth < 65535 - 20)
                    {
                        MidrangeRmsSmooth += 20;
                    }
                    MidrangeRmsSmoothTime = DateTime.Now.AddMilliseconds(20);
                }
            }
            else
            {
                MidrangeRmsSmooth = rms;
            }
            return MidrangeRmsSmooth;
        }

        /// <summary>
        /// Applies the same rule as SignalDBRAssign, using the midrange's own fields.
        /// </summary>
        private ushort MidrangeDBRAssign(ushort dbr)
        {
            DateTime now = DateTime.Now;
            if (dbr < (MidrangeDbrSmooth - 5))
            {
                if (now > MidrangeDbrSmoothTime)
                {
                    if (MidrangeDbrSmooth > 5)
                    {
                        MidrangeDbrSmooth -= 5;
                    }
                    else
                    {
                        MidrangeDbrSmooth = 0;
                    }
                    MidrangeDbrSmoothTime = DateTime.Now.AddMilliseconds(20);
                }
            }
            else
            {
                MidrangeDbrSmooth = dbr;
            }
            return MidrangeDbrSmooth;
        }

        /// <summary>
        /// Applies the same rule as SignalRMSAssign, using the driver's own fields.
        /// </summary>
        private ushort DriverRMSAssign(ushort rms)
        {
            DateTime now = DateTime.Now;
            if (rms > (DriverRmsSmooth + 20))
            {
                if (now > DriverRmsSmoothTime)
                {
                    if (DriverRmsSmooth < 65535 - 20)
                    {
                        DriverRmsSmooth += 20;
                    }
                    DriverRmsSmoothTime = DateTime.Now.AddMilliseconds(20);
                }
            }
            else
            {
                DriverRmsSmooth = rms;
            }
            return DriverRmsSmooth;
        }


        /// <summary>
        /// Applies the same rule as SignalDBRAssign, using the driver's own fields.
        /// </summary>
        private ushort DriverDBRAssign(ushort dbr)
        {
            DateTime now = DateTime.Now;
            if (dbr < (DriverDbrSmooth - 5))
            {
                if (now > DriverDbrSmoothTime)
                {
                    if (DriverDbrSmooth > 5)
                    {
                        DriverDbrSmooth -= 5;
                    }
                    else
                    {
                        DriverDbrSmooth = 0;
                    }
                    DriverDbrSmoothTime = DateTime.Now.AddMilliseconds(20);
                }
            }
            else
            {
                DriverDbrSmooth = dbr;
            }
            return DriverDbrSmooth;
        }

        #endregion

        #region Comunicazione dati

        /// <summary>
        /// Reads two bytes and moves i forward by 2. First byte: bit 0 is the enable flag, bits 1
        /// to 3 the engine status, bits 4 and 5 the fault status, and bits 6 and 7 the low two bits
        /// of the angle. The second byte supplies angle bits 2 to 9. For example, 0xC3 then 0x05
        /// gives status 1 and angle 3 | 0x14 = 23.
        /// </summary>
        private void status0(ref int i, byte[] data)
        {
            byte temp;
            temp = data[i++];

            EngineEnable = (temp & 0x01) == 0x01;
            EngineStatus = (byte)((temp & 0x0e) >> 1);
            EngineFaultStatus = (byte)((temp & 0x30) >> 4);
            EngineFault = EngineFaultStatus != ENGINE_FAULT_STATUS_OK;
            EngineWarning = EngineFaultStatus == ENGINE_FAULT_STATUS_WARNING;
            short new_angle = (short)((temp & 0xc0) >> 6);
            temp = data[i++];
            // The top bit of the second byte is bit 9 of the 10-bit angle. OR-ing with -1024
            // sign-extends it, so 0xC3 then 0xFF gives 0x3FF, which becomes -1. The angle range is
            // -512 to 511.
            if ((temp & 0x80) == 0x80)
            {
                new_angle |= (short)((temp & 0xff) << 2);
                new_angle |= -1024;//0xfc00;
            }
            else
            {
                new_angle |= (short)((temp & 0xff) << 2);
            }
            Angle = new_angle;
        }

        /// <summary>
        /// Reads four bytes and moves i forward by 4: the fault descriptor, then three bytes OR-ed
        /// at shifts 0, 4 and 8, where overlapping bits merge. For example, 0x02, 0x01, 0x01 gives
        /// 0x112. FwRev is written only when the value differs.
        /// </summary>
        private void status1(ref int i, byte[] data)
        {
            byte temp;

            temp = data[i++];
            EngineFaultDescriptor = temp;

            ushort fw_rev = 0;
            temp = data[i++];
            fw_rev |= temp;
            temp = data[i++];
            fw_rev |= (ushort)(temp << 4);
            temp = data[i++];
            fw_rev |= (ushort)(temp << 8);
            if (fw_rev != FwRev)
                FwRev = fw_rev;
        }

        /// <summary>
        /// Kind 0x00 reads 3 bytes in all, and kind 0x01 reads 7. Any other kind is ignored. An
        /// array shorter than its kind needs, or an empty one, throws IndexOutOfRangeException.
        /// </summary>
        public override void SetStatus(byte[] data)
        {
            byte input;
            int i = 0;
            input = data[i++];
            switch (input)
            {
                case 0x00:
                    status0(ref i, data);
                    break;
                case 0x01:
                    status0(ref i, data);
                    status1(ref i, data);
                    break;
            }
        }

        /// <summary>
        /// Each call writes the fixed temperatures with the offset removed, plus one table row. For
        /// example, row 2 sets Signal.RMS to 0, HFPower to 212, LFPower to 627 and MFPower to 150.
        /// After row 9 the index wraps to 0.
        /// </summary>
        public override void DemoStep()
        {
            PsuTemperature = (short)(demoVal_PSU_Temp - 40);
            LFTemperature = (short)(demoVal_LF_Temp - 40);
            MFTemperature = (short)(demoVal_MF_Temp - 40);
            HFTemperature = (short)(demoVal_HF_Temp - 40);

            Signal.RMS = demoVal_rms_INPUT[demoIndex];

            HFPower = demoVal_power_DRIVER[demoIndex];
            LFPower = demoVal_power_WOOFER[demoIndex];
            MFPower = demoVal_power_MID[demoIndex];

            demoIndex++;

            if (demoIndex == demoVal_rms_INPUT.Length)
            {
                demoIndex = 0;
            }
        }

        #endregion

        #region Timer

        /// <summary>
        /// Each tick flips the up label between the two opacities while the engine moves up or goes
        /// up.
        /// </summary>
        void movingUpTimer_Tick(object sender, EventArgs e)
        {
            if (LblUpOpacity == _MIN_OPACITY)
                LblUpOpacity = _MAX_OPACITY;
            else
                LblUpOpacity = _MIN_OPACITY;
        }

        /// <summary>
        /// Does the same for the down label while the engine moves down or goes down.
        /// </summary>
        void movingDownTimer_Tick(object sender, EventArgs e)
        {
            if (LblDownOpacity == _MIN_OPACITY)
                LblDownOpacity = _MAX_OPACITY;
            else
                LblDownOpacity = _MIN_OPACITY;
        }

        #endregion


        public override bool AddMatchIconToImagesPanel
        {
            get { return false; }
        }
    }
}
